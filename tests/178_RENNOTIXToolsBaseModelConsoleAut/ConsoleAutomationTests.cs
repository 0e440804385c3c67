using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using NUnit.Framework;
using RENNOTIX.ToolsBase.Model.ConsoleAutomation;
using RENNOTIX.ToolsBase.Model.PS4ConsoleAutomation;
using RENNOTIX.ToolsBase.Model.XboxOneConsoleAutomation;

namespace Tests.ConsoleAutomation
{
	/// <summary>
	/// Runs against the devkit stand-in (stubs/ConsoleDevkit), which bin/devkits holds in the SDK
	/// folder layouts; its kits.txt lists one kit at 127.0.0.1.
	/// </summary>
	[TestFixture, NonParallelizable]
	public class ConsoleAutomationTests
	{
		/// <summary>
		/// Both keys are opened under Registry.LocalMachine.
		/// </summary>
		private const string XDK_KEY = "SOFTWARE\\Wow6432Node\\Microsoft\\Durango XDK";
		private const string PS4_KEY = "SOFTWARE\\Wow6432Node\\SCE\\ORBIS Target Manager";
		/// <summary>
		/// The devkits folder sits next to the test assembly.
		/// </summary>
		private static readonly string devkits = Path.Combine(TestContext.CurrentContext.TestDirectory, "devkits");

		[OneTimeSetUp]
		public void PointAtStandIns()
		{
			// Environment variables set here apply to the whole process for all tests in the
			// fixture.
			Environment.SetEnvironmentVariable("SCE_ROOT_DIR", Path.Combine(devkits, "sce"));
			Environment.SetEnvironmentVariable("DurangoXDK", Path.Combine(devkits, "xdk"));
		}

		/// <summary>
		/// With a null version the key tree is deleted, and passing false means no exception if it
		/// is missing. Otherwise InstallVersion is written. Only access, security and IO errors
		/// give false; any other exception propagates.
		/// </summary>
		private static bool SetVersion(string installKey, string version)
		{
			try
			{
				if (version == null)
				{
					Registry.LocalMachine.DeleteSubKeyTree(installKey, false);
				}
				else
				{
					using (var key = Registry.LocalMachine.CreateSubKey(installKey))
						key.SetValue("InstallVersion", version);
				}
				return true;
			}
			catch (Exception e) when (e is UnauthorizedAccessException || e is System.Security.SecurityException || e is IOException)
			{
				return false;
			}
		}

		[Test]
		public void TargetManagerSkipsPlugInsThatFailToLoad()
		{
			// The result is ignored: if the delete fails, the plug-in loads or fails on whatever
			// key is already there.
			SetVersion(XDK_KEY, null);
			SetVersion(PS4_KEY, null);
			using (var manager = new TargetManager())
			{
				// No XDK and no PS4 Target Manager installed: both are skipped.
				Assert.IsTrue(manager.GetLoadedTargetManager("RENNOTIX.ToolsBase.Model.XboxOneConsoleAutomation").HasFailed);
				Assert.IsTrue(manager.GetLoadedTargetManager("RENNOTIX.ToolsBase.Model.PS4ConsoleAutomation").HasFailed);
				Assert.That(manager.Targets, Is.Empty);
				// PS4 counts as supported even though its plug-in failed. PS3 and null do not.
				Assert.IsTrue(manager.IsTargetTypeSupported(TargetType.PS4));
				Assert.IsFalse(manager.IsTargetTypeSupported(TargetType.PS3));
				Assert.IsFalse(manager.IsTargetTypeSupported(null));
				Assert.AreEqual("<Unknown TargetManager>", manager.GetTargetManagerDescription(TargetType.Xbox360));
			}
		}

		[Test]
		public void StatusCheckerReportsEachPlugInThatIsNotLoaded()
		{
			SetVersion(XDK_KEY, null);
			SetVersion(PS4_KEY, null);
			// The manager is created first and stays alive for the whole using block, next to the
			// checker.
			using (new TargetManager())
			using (var checker = new TargetManagerStatusChecker())
			{
				// No thread polls a platform that did not load; its error is the only sign of it.
				var errors = checker.Errors.ToList();
				// One error per failed plug-in, each carrying a TargetManagerOrigin named after
				// its platform.
				Assert.AreEqual(2, errors.Count);
				Assert.IsTrue(errors.All(e => e.Subject is TargetManagerOrigin));
				CollectionAssert.AreEquivalent(new[] { "Xbox One Manager", "PS4 Manager" }, errors.Select(e => e.Subject.Name));
			}
		}

		[Test]
		public void XboxOneManagerLoadsWithRequiredXdkAndRunsOnItsKits()
		{
			// Assert.Ignore throws, so the test ends here when the registry is read-only.
			if (!SetVersion(XDK_KEY, "2.5"))
				Assert.Ignore("The registry cannot be written here.");
			try
			{
				using (var manager = new TargetManager())
				{
					// Installed 2.5, project requires 1.0.
					Assert.IsTrue(manager.GetLoadedTargetManager("RENNOTIX.ToolsBase.Model.XboxOneConsoleAutomation").HasFailed);
				}

				// A new manager is needed so that the plug-in reads the rewritten version.
				SetVersion(XDK_KEY, "1.0");
				using (var manager = new TargetManager())
				{
					var xbox = manager.GetLoadedTargetManager("RENNOTIX.ToolsBase.Model.XboxOneConsoleAutomation");
					Assert.IsTrue(xbox.HasSucceeded);
					Assert.AreEqual("1.0", xbox.Payload.TargetManagerVersion);

					var refreshed = xbox.Payload.RefreshTargets();
					// Payload is the success flag. The descriptions in Information become the
					// failure message.
					Assert.IsTrue(refreshed.Payload, string.Join("; ", refreshed.Information.Select(e => e.Description)));
					var target = manager.Targets.Single();
					Assert.AreEqual("127.0.0.1", target.ID);
					Assert.AreEqual("devkit-1", target.CachedTargetInfo.Name);
					Assert.AreEqual(TargetType.XboxOne, target.CachedTargetInfo.Type);

					var run = target.Run("G:\\engine.exe", "-ao CON_PORT 16001", new string[0]);
					Assert.IsTrue(run.HasSucceeded, run.Information.ToString());
					Assert.IsTrue(target.Claim(ClaimMode.TRY).HasSucceeded);
				}
			}
			finally
			{
				// The key is removed even after a failure, so later tests start with no XDK
				// installed.
				SetVersion(XDK_KEY, null);
			}
		}

		[Test]
		public void PS4ManagerLoadsWithRequiredVersionAndListsItsKits()
		{
			if (!SetVersion(PS4_KEY, "1.0"))
				Assert.Ignore("The registry cannot be written here.");
			try
			{
				using (var manager = new TargetManager())
				{
					var ps4 = manager.GetLoadedTargetManager("RENNOTIX.ToolsBase.Model.PS4ConsoleAutomation");
					Assert.IsTrue(ps4.HasSucceeded);

					var refreshed = ps4.Payload.RefreshTargets();
					Assert.IsTrue(refreshed.Payload, string.Join("; ", refreshed.Information.Select(e => e.Description)));
					var target = manager.Targets.Single();
					Assert.AreEqual("127.0.0.1", target.ID);
					Assert.AreEqual("devkit-1", target.CachedTargetInfo.Name);
					Assert.AreEqual(TargetType.PS4, target.CachedTargetInfo.Type);
					Assert.IsTrue(target.IsRunable.HasSucceeded);
				}
			}
			finally
			{
				SetVersion(PS4_KEY, null);
			}
		}

		[Test]
		public void PS4UtilDrivesTheKitThroughTheTargetManagerTools()
		{
			// Single() depends on kits.txt listing exactly one kit.
			var device = PS4Util.EnumerateDevicesOnTargetManager().Single();
			Assert.AreEqual("devkit-1", device.DeviceName);
			Assert.AreEqual("127.0.0.1", device.IpAddress.ToString());
			PS4Util.Reboot(device.IpAddress);

			var settings = PS4Util.RetrieveNetworkSettings(device);
			Assert.IsTrue(settings.HasSucceeded, settings.Information.ToString());

			// The test assembly is used as the file to start, after the test directory has been
			// deployed.
			string elf = Path.Combine(TestContext.CurrentContext.TestDirectory, "Tests.dll");
			Assert.IsTrue(PS4Util.DeployBinaries(device.IpAddress, TestContext.CurrentContext.TestDirectory).HasSucceeded);
			var started = PS4Util.StartProcess(device.IpAddress, elf, "-ao CON_PORT 16001");
			Assert.IsTrue(started.HasSucceeded, started.Information.ToString());
			Assert.IsTrue(PS4Util.IsProcessRunning(device.IpAddress, started.Payload).Payload);

			Assert.IsTrue(PS4Util.TerminateProcess(device.IpAddress, started.Payload).HasSucceeded);
			Assert.IsFalse(PS4Util.IsProcessRunning(device.IpAddress, started.Payload).Payload);
			// Terminating a second time fails because the process is no longer running.
			Assert.IsTrue(PS4Util.TerminateProcess(device.IpAddress, started.Payload).HasFailed);

			// Starting a file that does not exist fails.
			Assert.IsTrue(PS4Util.StartProcess(device.IpAddress, elf + ".missing", "").HasFailed);
		}
	}
}
