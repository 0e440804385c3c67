/*
 * Tests ResourceID parsing and rewriting. A plain ID is protocol:/path.ext, optionally followed by
 * ?root parameters. A derived ID wraps a source ID in brackets, may add a parenthesised
 * comma-separated parameter list, and ends in .platform_extension. The tests take IDs apart,
 * replace and derive parts, compare and intern them ignoring case, walk to parents, validate
 * strictly and transitionally, find IDs in text with a regex, and map library items to runtime
 * IDs.
 */
using System.Linq;
using System.Text.RegularExpressions;
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility;

namespace Tests.G2Utility
{
	[TestFixture]
	public class ResourceIDTests
	{
		/// <summary>
		/// One of the parameters is itself a derived ID, and the source carries a '?' part. A
		/// parser therefore has to match brackets and parentheses rather than split at the first
		/// delimiter.
		/// </summary>
		const string NESTED = "[assembly:/a/b.texture?/c.tex](AsColorMap,[modules:/base.moduleinfo?zresourceid.class].pc_typeinfo).pc_tex";

		[Test]
		public void DerivedID_IsTakenApart()
		{
			var id = new ResourceID(NESTED);

			Assert.IsTrue(id.IsDerived);
			// The source keeps its own '?' part, while the outer ID has no root parameters
			// (RootParameters is "" below).
			Assert.AreEqual("assembly:/a/b.texture?/c.tex", id.SourceResourceID.ToString());
			// Parameters are split at top-level commas, and the nested bracketed ID stays in one
			// piece.
			Assert.AreEqual(new[] { "AsColorMap", "[modules:/base.moduleinfo?zresourceid.class].pc_typeinfo" }, id.Parameters.ToArray());
			Assert.AreEqual("pc_tex", id.Extension);
			// The extension "pc_tex" splits at its underscore into the platform "pc" and the
			// platform-neutral "tex".
			Assert.AreEqual("pc", id.PlatformFromExtension);
			Assert.AreEqual("tex", id.PlatformNeutralExtension);
			Assert.AreEqual("assembly", id.ProtocolName);
			// Both names come from "/c.tex" after the source's '?', not from "b.texture".
			Assert.AreEqual("c.tex", id.DisplayName);
			Assert.AreEqual("c.tex", id.CharacteristicName);
			Assert.AreEqual("", id.RootParameters);

			var inner = id.SourceResourceID;
			Assert.IsFalse(inner.IsDerived);
			Assert.IsNull(inner.SourceResourceID);
			// Root drops the '?' part. The extension comes from "/c.tex", and with no underscore
			// there is no platform.
			Assert.AreEqual("assembly:/a/b.texture", inner.Root.ToString());
			Assert.AreEqual("/c.tex", inner.RootParameters);
			Assert.AreEqual("tex", inner.Extension);
			Assert.AreEqual("", inner.PlatformFromExtension);
			// Wrapping NESTED once more still leads down to the same innermost source.
			Assert.AreEqual(inner, new ResourceID("[" + NESTED + "].pc_buildinfo").InnermostSourceResourceID);
		}

		/// <summary>
		/// The extension replaced is the one after the final name's last dot, after '?' when
		/// present. A dot that starts a folder name does not count, and a trailing dot counts as an
		/// empty extension. An empty replacement leaves a trailing dot. On a derived ID the whole
		/// platform_extension is replaced, so "pc_" is dropped.
		/// </summary>
		[TestCase("assembly:/foo/bar.ext", "kak", "assembly:/foo/bar.kak")]
		[TestCase("assembly:/foo/bar", "kak", "assembly:/foo/bar.kak")]
		[TestCase("assembly:/.foo/bar", "kak", "assembly:/.foo/bar.kak")]
		[TestCase("assembly:/.foo/bar.ext?abc.def", "kak", "assembly:/.foo/bar.ext?abc.kak")]
		[TestCase("assembly:/foo/bar.", "kak", "assembly:/foo/bar.kak")]
		[TestCase("assembly:/foo/bar.ext", "", "assembly:/foo/bar.")]
		[TestCase("assembly:/.foo/bar", "", "assembly:/.foo/bar.")]
		[TestCase("[assembly:/.foo/bar.abc](p).pc_def", "entitytype", "[assembly:/.foo/bar.abc](p).entitytype")]
		public void ReplaceExtension(string id, string extension, string expected)
		{
			Assert.AreEqual(expected, new ResourceID(id).ReplaceExtension(extension).ToString());
		}

		[Test]
		public void Derivation_BuildsAndRewritesTheSuffix()
		{
			var source = new ResourceID("assembly:/a/b.template");

			Assert.AreEqual("[assembly:/a/b.template].entitytype", source.CreateDerivedResourceID("entitytype").ToString());
			// The parameter text goes inside the parentheses verbatim, so the leading comma stays.
			// The platform becomes a "pc_" prefix.
			Assert.AreEqual("[assembly:/a/b.template](,Pool).pc_entitytype", source.CreateDerivedResourceID("entitytype", ",Pool", "pc").ToString());

			var derived = source.CreateDerivedResourceID("entitytype", "x", "pc");
			// An empty platform drops the prefix together with its underscore.
			Assert.AreEqual("[assembly:/a/b.template](x).entitytype", derived.ReplacePlatform("").ToString());
			Assert.AreEqual("[assembly:/a/b.template](x).ps4_entitytype", derived.ReplacePlatform("ps4").ToString());
			Assert.AreEqual("[assembly:/a/b.template](x).pc_entityblueprint", derived.ReplacePlatformNeutralExtension("entityblueprint").ToString());
			Assert.AreEqual("[assembly:/a/b.template](x,y).pc_entitytype", derived.AddParameter("y").ToString());
			// On a derived ID the root parameters follow the whole suffix. On a plain ID (next
			// line) they follow the path.
			Assert.AreEqual("[assembly:/a/b.template](x).pc_entitytype?3", derived.ReplaceRootParameters("3").ToString());
			Assert.AreEqual("assembly:/a/b.template?/c.entitytemplate", source.ReplaceRootParameters("/c.entitytemplate").ToString());
			// DerivedSuffix is everything after the source's closing bracket.
			Assert.AreEqual("(x).pc_entitytype", derived.DerivedSuffix);
		}

		[Test]
		public void Equality_IgnoresCase()
		{
			var a = new ResourceID("Assembly:/Foo/Bar.EXT");
			var b = new ResourceID("assembly:/foo/bar.ext");

			Assert.IsTrue(a == b);
			Assert.IsTrue(a.Equals((object)b));
			Assert.AreEqual(a.GetHashCode(), b.GetHashCode());
			Assert.AreEqual(0, a.CompareTo(b));
			// The comparison ignores case as well. An ordinal comparison of the raw strings would
			// put "assembly:/a" after "ASSEMBLY:/b", because 'a' is above 'A'.
			Assert.Less(new ResourceID("assembly:/a").CompareTo(new ResourceID("ASSEMBLY:/b")), 0);
			Assert.IsFalse(a == null);
			// The cast makes the ResourceID operator apply, and two nulls compare equal.
			Assert.IsTrue((ResourceID)null == null);
			// CreateUniqueFromURI returns the very same instance for spellings that differ only in
			// case.
			Assert.AreSame(ResourceID.CreateUniqueFromURI("assembly:/foo/bar.ext"), ResourceID.CreateUniqueFromURI("ASSEMBLY:/FOO/BAR.EXT"));
		}

		[Test]
		public void GetParentResourceID_WalksUpToTheProtocolThenEmpty()
		{
			var id = new ResourceID("assembly:/a/b/c.xmd");

			// Each step removes one path segment. "assembly:/a/b/c.xmd" becomes "assembly:/a/b",
			// then "assembly:/a", then "assembly:", and the bare protocol's parent is empty.
			Assert.AreEqual("assembly:/a/b", id.GetParentResourceID().ToString());
			Assert.AreEqual("assembly:", id.GetParentResourceID().GetParentResourceID().GetParentResourceID().ToString());
			Assert.IsTrue(new ResourceID("assembly:").GetParentResourceID().IsEmpty);
			// The parent of an ID with a '?' part is the ID before '?', a derived ID's parent is
			// its source, and a library item's parent is its library.
			Assert.AreEqual("assembly:/a/b.lib", new ResourceID("assembly:/a/b.lib?/c.d").GetParentResourceID().ToString());
			Assert.AreEqual("assembly:/a/b.c", new ResourceID("[assembly:/a/b.c].pc_d").GetParentResourceID().ToString());
			Assert.AreEqual("[assembly:/a/b.c].pc_resourcelib", new ResourceID("[assembly:/a/b.c].pc_resourcelib?12").GetParentResourceID().ToString());
		}

		/// <summary>
		/// Strict validation rejects a missing protocol, spaces and backslashes, which transitional
		/// validation accepts. Both reject an unclosed bracket, a bracketed ID with no suffix, an
		/// empty '?' part, '*', leading whitespace and empty text.
		/// </summary>
		[TestCase("assembly:/foo/bar.ext", true, true)]
		[TestCase(NESTED, true, true)]
		[TestCase("assembly:", true, true)]
		[TestCase("/scenes/town.entity", false, true)]
		[TestCase("assembly:/my scenes/town.entity", false, true)]
		[TestCase("assembly:\\scenes\\town.entity", false, true)]
		[TestCase("[assembly:/foo.bar", false, false)]
		[TestCase("[assembly:/foo.bar]", false, false)]
		[TestCase("assembly:/foo.bar?", false, false)]
		[TestCase("assembly:/foo*.bar", false, false)]
		[TestCase(" assembly:/foo.bar", false, false)]
		[TestCase("", false, false)]
		public void IsValidResourceID_StrictAndTransitional(string id, bool strict, bool transitional)
		{
			Assert.AreEqual(strict, ResourceID.IsValidResourceID(id));
			Assert.AreEqual(transitional, ResourceID.IsValidResourceID(id, transitional: true));
		}

		[Test]
		public void IsValidResourceID_StrictIdentifiersRejectSpaces()
		{
			// By default a space inside a root-parameter identifier is accepted. strictIdentifiers
			// rejects it, while underscores still pass.
			Assert.IsTrue(ResourceID.IsValidResourceID("[modules:/base.moduleinfo?tarray<zresourceid >.class].pc_typeinfo"));
			Assert.IsFalse(ResourceID.IsValidResourceID("[modules:/base.moduleinfo?tarray<zresourceid >.class].pc_typeinfo", strictIdentifiers: true));
			Assert.IsTrue(ResourceID.IsValidResourceID("[assembly:/a/b_c.d].pc_e", strictIdentifiers: true));
		}

		[Test]
		public void SearchPattern_FindsWholeDerivedIDsInText()
		{
			// The pattern is meant for IgnorePatternWhitespace. The expected matches show the
			// nested ID found whole, stopping before the ':' and ',' of the surrounding text.
			var regex = new Regex(ResourceID.GetValidResourceIDSearchPattern(true), RegexOptions.IgnorePatternWhitespace);
			var text = "Failed to pack " + NESTED + ": missing [assembly:/x.y].pc_z, see assembly:/log.txt";

			var found = regex.Matches(text).Cast<Match>().Select(m => m.Value).ToArray();

			Assert.AreEqual(new[] { NESTED, "[assembly:/x.y].pc_z", "assembly:/log.txt" }, found);
		}

		[Test]
		public void RuntimeResourceID_OfLibraryResourceKeepsIndexAndLibrary()
		{
			var library = new ResourceID("[assembly:/scenes/town.entity].pc_resourcelib");
			// Root parameter "12" on a library ID names item 12 in that library.
			var item = library.ReplaceRootParameters("12");

			Assert.IsTrue(library.IsLibrary);
			Assert.IsTrue(item.IsLibraryResource);
			Assert.AreEqual(12, item.IndexInLibrary);

			var runtime = RuntimeResourceID.FromResourceID(item);
			Assert.IsTrue(runtime.IsLibraryResource);
			Assert.AreEqual(12, runtime.IndexInLibrary);
			// The item's runtime ID leads back to the library's runtime ID, and runtime IDs ignore
			// case like ResourceID does.
			Assert.AreEqual(RuntimeResourceID.FromResourceID(library), runtime.GetLibraryRuntimeResourceID());
			Assert.AreEqual(RuntimeResourceID.FromResourceID(new ResourceID("ASSEMBLY:/A.B")), RuntimeResourceID.FromResourceID(new ResourceID("assembly:/a.b")));
		}
	}
}
