/*
 * Checks that PropertiesUtil.EnumerateCSharp pairs each member name with a formatted value string,
 * for inherited members, enumerables, getters that throw and non-public fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Apps.Editor.View.Debug;

namespace Tests.DebugView
{
	[TestFixture]
	public class PropertiesUtilTests
	{
		class Base
		{
			public int Count { get { return 3; } }
		}

		class Sample : Base
		{
			private string hidden = "";
			public double Ratio { get { return 1.5; } }
			public List<string> Tags { get { return new List<string> { "b", "a" }; } }
			public string Broken { get { throw new InvalidOperationException("no value"); } }
		}

		[Test]
		public void EnumerateCSharp_FormatsMembersValuesAndErrors()
		{
			// As asserted below, a value is written followed by its type name in parentheses. An
			// inherited member is prefixed with its declaring class. An enumerable shows a count
			// and type header, then its items sorted one per line. A throwing getter gives text
			// starting with "!", and an empty string shows as <empty>.
			var pairs = PropertiesUtil.EnumerateCSharp(new Sample(), includeNonPublic: true, includeFields: true, sortEnumerables: true)
				.ToDictionary(t => t.Item1, t => t.Item2);

			Assert.AreEqual("1.5 (Double)", pairs["Ratio"]);
			Assert.AreEqual("3 (Int32)", pairs["Base.Count"]);
			Assert.AreEqual("{ 2 : System.Collections.Generic.List`1[System.String] }\na\nb", pairs["Tags"]);
			Assert.That(pairs["Broken"], Does.StartWith("!"));
			Assert.AreEqual("<empty> (String)", pairs["- <hidden>"]);
		}
	}
}
