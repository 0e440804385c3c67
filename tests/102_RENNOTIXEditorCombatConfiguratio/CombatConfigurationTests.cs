/*
 * Checks the combat configuration UI types. The grid writes edits back into the WeaponData objects
 * it was given when a box loses focus. NRange and FRange parse range strings. WeaponData gives
 * bounds across its ranges and returns parameters by index. Its defaults must not depend on the
 * thread culture.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.Editor.CombatConfigurationEditorUI;

namespace Tests.CombatConfiguration
{
	[TestFixture]
	public class CombatConfigurationTests
	{
		static WeaponData Weapon(string burst)
		{
			// The fixed ranges put the lowest value, 0.25, in ShootCooldown, so the burst argument
			// decides only the highest.
			return new WeaponData { BurstBulletCount = burst, TimeBetweenBursts = "0.5 .. 1", ShootTime = "2", ShootCooldown = "0.25,3" };
		}

		[Test]
		public void Grid_CommitsEditedBoxIntoTheCallersWeaponData()
		{
			var low = Weapon("1"); var med = Weapon("2 .. 4"); var high = Weapon("6");
			using (var grid = new WeaponDataGrid())
			{
				int changed = 0;
				grid.DataChanged += sender => changed++;
				grid.SetWeaponData(low, med, high);
				var box = (TextBox)grid.Controls.Find("tbWeapon_00", true)[0];
				// A single number is shown as a range with equal ends.
				Assert.AreEqual("1 .. 1", box.Text);

				box.Text = "5";
				// The grid commits on leaving a box, so the protected OnLeave is invoked through
				// reflection.
				Leave(box);
				Assert.AreEqual("5 .. 5", low.BurstBulletCount);
				Assert.AreEqual("5 .. 5", box.Text);

				box.Text = "x";
				Leave(box);
				Assert.AreEqual("5 .. 5", box.Text, "a box that does not parse gets the old value back");
				// The handler was attached before SetWeaponData, so this total covers the load and
				// both leaves together.
				Assert.AreEqual(2, changed);
			}
		}

		static void Leave(Control control)
		{
			typeof(Control).GetMethod("OnLeave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
		}

		[Test]
		public void Ranges_ParseBothFormsAndRejectFractionsInWholeNumberRanges()
		{
			var range = NRange.ParseFromString("3..7");
			Assert.AreEqual(3, range.min);
			Assert.AreEqual(7, range.max);
			// A bare number parses to a range whose min and max are equal.
			Assert.AreEqual("2 .. 2", NRange.ParseFromString("2").ToString());
			// Whole-number ranges reject fractions, and an empty minimum before the comma is
			// rejected too.
			Assert.Throws<FormatException>(() => NRange.ParseFromString("2.5"));
			Assert.Throws<FormatException>(() => NRange.ParseFromString(",5"));
			Assert.AreEqual(0.25f, FRange.ParseFromString("0.25,3").min);
		}

		[Test]
		public void WeaponData_BoundsMixAllRangesAndIndexZeroIsACopy()
		{
			var data = Weapon("1 .. 9");
			Assert.AreEqual(0.25f, data.GetLowestValue());
			Assert.AreEqual(9f, data.GetHighestValue());

			// Index 0 returns a copy, so changing it leaves the burst string as it was.
			data.GetParameterByIndex(0).max = 100;
			Assert.AreEqual("1 .. 9", data.BurstBulletCount);
			// Index 2 returns the stored shootTime object itself, and an index past the parameters
			// yields a range with max 0.
			Assert.AreSame(data.shootTime, data.GetParameterByIndex(2));
			Assert.AreEqual(0f, data.GetParameterByIndex(7).max);
		}

		[Test]
		public void WeaponData_DefaultsAreTheSameUnderACommaDecimalCulture()
		{
			var culture = Thread.CurrentThread.CurrentCulture;
			// de-DE uses a comma as the decimal separator, so defaults parsed with the thread
			// culture would come out wrong. The old culture is restored in finally because later
			// tests run on the same thread.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				var data = new WeaponData();
				Assert.AreEqual(3f, data.shootTime.min);
				Assert.AreEqual(1f, data.shootCooldown.max);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}
	}
}
