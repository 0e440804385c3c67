using System.Globalization;
using System.Threading;
using NUnit.Framework;
using RENNOTIX.Apps.CreateResourcePackages;
using RENNOTIX.Apps.ResourceAnalyzer;
using RENNOTIX.Apps.ResourceAnalyzer.Converters;
using RENNOTIX.Tools.G2Utility;

namespace Tests.ResourceAnalyzer
{
	/// <summary>
	/// The Resource Analyzer's windows are WPF and do not run under Mono; these cover the parts
	/// they rest on: the reverse-reference graph and the size column.
	/// </summary>
	[TestFixture]
	public class ResourceAnalyzerTests
	{
		private static ResourceNode Node(string id, params ResourceNode[] references)
		{
			return new ResourceNode(new ResourceID(id), 0, references);
		}

		[Test]
		public void SetDataCountsEachDistinctReferencerOnce()
		{
			// root -> a, b; a -> c, b -> c: c is reached twice, through two different parents.
			ResourceNode c = Node("assembly:/c.tex");
			ResourceNode a = Node("assembly:/a.entity", c);
			ResourceNode b = Node("assembly:/b.entity", c);
			ResourceNode root = Node("Root", a, b);

			ResourceRoot resourceRoot = new ResourceRoot();
			resourceRoot.SetData(root);

			Assert.AreEqual(2, c.ReferencesTo);
			Assert.AreEqual(1, a.ReferencesTo);
			Assert.AreEqual(1, b.ReferencesTo);
			Assert.AreEqual(0, root.ReferencesTo);
			CollectionAssert.AreEquivalent(new[] { a, b }, resourceRoot.Graph.References[c]);
			Assert.IsFalse(resourceRoot.Graph.References.ContainsKey(root));
		}

		[Test]
		public void SizeDisplayConverterShowsMegabytesOrBytes()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			try
			{
				SizeDisplayConverter converter = new SizeDisplayConverter();
				Assert.AreEqual("0.0", converter.Convert(0L, typeof(string), null, null));
				Assert.AreEqual("5.0", converter.Convert(5L * 1024 * 1024, typeof(string), null, null));
				// Small non-zero sizes never read as zero.
				StringAssert.EndsWith("1", (string)converter.Convert(100L, typeof(string), null, null));

				converter.DisplaySizeAs = SizeDisplayConverter.FlipDisplayAs(converter.DisplaySizeAs);
				Assert.AreEqual(1234L, converter.Convert(1234L, typeof(string), null, null));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}
	}
}
