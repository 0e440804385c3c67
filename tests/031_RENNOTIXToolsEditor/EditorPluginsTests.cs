using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NUnit.Framework;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.Editor.Services.EditorSettingsServices;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace Tests.ResourceLoading.EditorPlugins
{
	[TestFixture]
	public class EditorPluginsTests
	{
		static readonly string[] WpfPlugins =
		{
			"RENNOTIX.Editor.Addons.ContractBrowser", "RENNOTIX.Editor.Addons.ContractEditor", "RENNOTIX.Editor.Addons.EntitySmartView",
			"RENNOTIX.Editor.Addons.LoadoutEditor", "RENNOTIX.Editor.RepositoryMigration",
		};

		/// <summary>
		/// The plug-ins the editor's settings service hands its plug-in loader from the shipped
		/// editorsettings.xml: where WPF runs (MainForm.WpfAvailable, set as on Windows) they hold
		/// the WPF plug-ins; where it does not, as here, those are passed over and the others stay.
		/// </summary>
		[Test]
		public void WpfPluginsAreLoadedOnlyWhereWpfRuns()
		{
			CollectionAssert.IsSubsetOf(WpfPlugins, PluginNames(true));
			List<string> withoutWpf = PluginNames(false);
			CollectionAssert.Contains(withoutWpf, "RENNOTIX.Editor.SoundServices");
			CollectionAssert.IsEmpty(withoutWpf.Intersect(WpfPlugins));
		}

		/// <summary>
		/// In a domain of its own, as WpfAvailable is read once.
		/// </summary>
		static List<string> PluginNames(bool wpfRuns)
		{
			var domain = AppDomain.CreateDomain("plugins", null, new AppDomainSetup { ApplicationBase = TestContext.CurrentContext.TestDirectory });
			try
			{
				domain.SetData("wpf", wpfRuns);
				domain.DoCallBack(() =>
				{
					typeof(EditorSettingsService).Assembly.GetType("RENNOTIX.Tools.Editor.MainForm").GetField("WpfAvailable", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, AppDomain.CurrentDomain.GetData("wpf"));
					RemoteCallManager.SetMainDispatcher(new ThreadPoolDispatcher());
					ResourceDatabase.DefaultConnectBehavior = ResourceDatabase.ConnectBehavior.ConnectToExisting;
					new G2Application(new string[0], "Tests", false, false, false);
					AppDomain.CurrentDomain.SetData("names", new EditorSettingsService(null).GetPluginNames());
					ResourceDatabase.Shutdown();
				});
				return (List<string>)domain.GetData("names");
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}
	}
}
