/*
 * Checks that ReplaceMacros substitutes "$(name)" from the dictionary and keeps a '$' that ends
 * the text, with no macro name after it, unchanged.
 */
using System.Collections.Generic;
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility;

namespace Tests.G2Utility
{
	[TestFixture]
	public class StringUtilTests
	{
		[Test]
		public void ReplaceMacros_KeepsTrailingDollar()
		{
			var macros = new Dictionary<string, string> { { "item", "Sword" } };
			Assert.That("$(item) costs 5$".ReplaceMacros(macros), Is.EqualTo("Sword costs 5$"));
		}
	}
}
