using System.Collections.Generic;
using NUnit.Framework;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.BudgetIcons;

namespace Tests.BudgetIcons
{
	[TestFixture]
	public class IconMapTests
	{
		[Test]
		public void IconMapHoldsOwnerAndPlatformPicturesAndRejectsUnmappedOwners()
		{
			var map = Singleton<IconMap>.Instance;

			Assert.IsNotNull(map.AllRuntimeResourceOwnersIcon);
			Assert.IsNotNull(map[RuntimeResourceOwnerID.CharacterArt3D]);
			Assert.IsNotNull(map[RuntimeResourceOwnerID.Other]);
			Assert.IsNotNull(map[TargetPlatformID.PC]);
			Assert.IsNotNull(map[TargetPlatformID.PS4]);
			Assert.IsNotNull(map[TargetPlatformID.Durango]);
			// Black and magenta are made transparent.
			var icon = (System.Drawing.Bitmap)map[RuntimeResourceOwnerID.CharacterArt3D];
			Assert.AreEqual(0, icon.GetPixel(0, 0).A);

			Assert.Throws<KeyNotFoundException>(() => { var unused = map[RuntimeResourceOwnerID.Core]; });
		}
	}
}
