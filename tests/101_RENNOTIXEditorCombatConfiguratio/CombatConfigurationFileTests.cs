/*
 * Writes a combat configuration with G2XmlSerializer to an in-memory ASCII XML stream, loads it
 * back into a DOM and deserializes it. It then checks the comment, the fixed order of the six
 * weapon names, an edited range string and the bounds taken over one weapon's three data sets.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using NUnit.Framework;
using RENNOTIX.Editor.CombatConfigurationEditor;
using RENNOTIX.Tools.Exchange;

namespace Tests.CombatConfigurationEditor
{
	// Tests.CombatConfiguration (102's tests) would hide the class otherwise.
	using CombatConfiguration = RENNOTIX.Editor.CombatConfigurationEditor.CombatConfiguration;

	[TestFixture]
	public class CombatConfigurationFileTests
	{
		[Test]
		public void ASavedConfigurationLoadsBackWithItsSixWeapons()
		{
			var saved = new CombatConfiguration { comment = "close quarters" };
			// Index 3 is the SMG entry, as the loaded weapon names below show.
			saved.weaponConfigurations[3].weaponDataHigh.BurstBulletCount = "4 .. 9";
			saved.weaponConfigurations[3].weaponDataLow.ShootCooldown = "0.25,3";

			// Written and read the way the editor window saves and opens .aicc files.
			var stream = new MemoryStream();
			// Disposing the writer flushes it before ToArray, and ToArray still works on the
			// closed MemoryStream.
			using (XmlWriter writer = new XmlTextWriter(stream, Encoding.ASCII))
				G2XmlSerializer.DefaultInstance.SerializeWithName(typeof(CombatConfiguration), saved, "root", writer);

			var doc = new XmlDocument();
			// With XmlResolver set to null the reader resolves no external resources while
			// loading.
			using (XmlReader reader = new XmlTextReader(new MemoryStream(stream.ToArray())) { XmlResolver = null })
				doc.Load(reader);
			// Fields are written under their G2 names.
			Assert.AreEqual(6 * 3, doc.GetElementsByTagName("m_sWeapon").Count);
			var loaded = (CombatConfiguration)G2XmlSerializer.DefaultInstance.DeserializeWithName(typeof(CombatConfiguration), "root", doc);

			Assert.AreEqual("close quarters", loaded.comment);
			CollectionAssert.AreEqual(new[] { "HandGun", "SlowGun", "AssaultRifle", "SMG", "Sniper", "RPG" },
				loaded.weaponConfigurations.Select(w => w.weaponDataMedium.Weapon));
			WeaponConfiguration smg = loaded.weaponConfigurations[3];
			Assert.AreEqual("4 .. 9", smg.weaponDataHigh.BurstBulletCount);
			// The bounds span all three data sets: 0.25 comes from the low cooldown and 9 from the
			// high burst count.
			Assert.AreEqual(0.25f, smg.GetLowestValue());
			Assert.AreEqual(9f, smg.GetHighestValue());
		}
	}
}
