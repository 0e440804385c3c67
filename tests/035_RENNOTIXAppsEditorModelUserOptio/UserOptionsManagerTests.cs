/*
 * Checks that options registered by an owner object are saved to and loaded from a settings store
 * under a prefix, and that they are edited through a property cache that writes back to the owner
 * only on Commit. The test subscribes a handler on UserOptionsManager.Instance that registers the
 * grid options under "Grid.". It then drives save, load and edit through the manager made in the
 * using block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Apps.Editor.Model.UserOptions;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.G2Utility;

namespace Tests.UserOptions
{
	[TestFixture]
	public class UserOptionsManagerTests
	{
		/// <summary>
		/// A sample owner with a plain property, an observable property, a property marked
		/// Browsable(false) and an indexer. The save assertion expects only the Size and Color
		/// keys, so the hidden property and the indexer produce no setting.
		/// </summary>
		public sealed class GridOptions
		{
			public GridOptions() { Size = 8; Color = new ObservableProperty<string>("gray"); }

			[System.ComponentModel.Description("Cell size")]
			public int Size { get; set; }
			public ObservableProperty<string> Color { get; private set; }
			[Browsable(false)]
			public int Hidden { get; set; }
			public int this[int i] { get { return i; } }
		}

		// User settings kept in memory.
		sealed class Settings : IUserSettings
		{
			/// <summary>
			/// All three scopes write to and read from this one dictionary, so the test can inspect
			/// and change saved settings directly.
			/// </summary>
			public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
			/// <summary>
			/// Casts the stored object directly, so a missing name throws KeyNotFoundException and
			/// a stored value of another type throws InvalidCastException; TryGetSetting is the
			/// path that does not throw.
			/// </summary>
			public T GetSetting<T>(string name) { return (T)Values[name]; }
			public T GetUserSetting<T>(string name) { return GetSetting<T>(name); }
			public T GetProjectSetting<T>(string name) { return GetSetting<T>(name); }
			public T GetSceneSetting<T>(string name) { return GetSetting<T>(name); }
			public bool TryGetSetting<T>(string name, out T value) { object v; bool found = Values.TryGetValue(name, out v); value = found ? (T)v : default(T); return found; }
			public bool TryGetSetting<T>(string name, SetValueCallback<T> setValue) { T v; if (!TryGetSetting(name, out v)) return false; setValue(v); return true; }
			public bool TryGetSetting<T>(string name, out T value, Type type) { return TryGetSetting(name, out value); }
			public void SetUserSetting(string name, object serializable) { Values[name] = serializable; }
			public void SetProjectSetting(string name, object serializable) { Values[name] = serializable; }
			public void SetSceneSetting(string name, object serializable) { Values[name] = serializable; }
		}

		[Test]
		public void OptionsAreSavedLoadedAndEditedThroughTheirOwners()
		{
			var grid = new GridOptions();
			using (var manager = new UserOptionsManager())
			{
				UserOptionsManager.Instance.ReadyForUserOptions += registry => registry.AddProperties("Grid.", grid);

				var settings = new Settings();
				manager.SaveSettings("UserOptions.", settings);
				// Each key is the save prefix, then the registration prefix, then the property
				// name: "UserOptions." + "Grid." + "Size".
				CollectionAssert.AreEquivalent(new[] { "UserOptions.Grid.Size", "UserOptions.Grid.Color" }, settings.Values.Keys);
				Assert.AreEqual(8, settings.Values["UserOptions.Grid.Size"]);
				Assert.AreEqual("gray", settings.Values["UserOptions.Grid.Color"], "an observable option is saved by its value");

				// Removing Size from the store while changing it on the owner checks that loading
				// leaves a property without a stored value untouched.
				settings.Values.Remove("UserOptions.Grid.Size");
				settings.Values["UserOptions.Grid.Color"] = "red";
				grid.Size = 16;
				manager.LoadSettings("UserOptions.", settings);
				Assert.AreEqual("red", grid.Color.Value);
				Assert.AreEqual(16, grid.Size, "a missing setting keeps the owner's value");

				// Names in the cache carry only the registration prefix, not the save prefix.
				IPropertyValueCache options = manager.GetOptionsAsProperties();
				// The observable Color reports the type it wraps, string, not its wrapper type.
				Assert.AreEqual(typeof(string), options.GetPropertyType("Grid.Color"));
				Assert.AreEqual("Cell size", options.GetPropertyAttributes("Grid.Size").OfType<System.ComponentModel.DescriptionAttribute>().Single().Description);
				options["Grid.Size"] = 4;
				options["Grid.Color"] = "blue";
				Assert.AreEqual(16, grid.Size, "edits wait for Commit");
				options.Commit();
				Assert.AreEqual(4, grid.Size);
				Assert.AreEqual("blue", grid.Color.Value);
			}
		}
	}
}
