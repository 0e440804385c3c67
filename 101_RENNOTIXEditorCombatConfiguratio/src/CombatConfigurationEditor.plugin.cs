/*
 * Registers a dock window for editing combat configurations and adds a menu action that brings the
 * window up. The constructor registers a lazy window factory under a dock key. Once the panel
 * service finishes initializing, the menu action is built, and its handler activates the window by
 * that same key, so both key strings must match. The data classes map to G2 type and field names.
 * A combat configuration starts with six weapon entries, each holding low, medium and high weapon
 * data, and both min/max helpers fold over those three tiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.Editor.CombatConfigurationEditorUI;
using static RENNOTIX.Tools.G2Utility.GenericDelegates;


namespace RENNOTIX.Editor.CombatConfigurationEditor
{
    [PluginService(Description = "CombatConfigurationEditor Service", Version = "1.0.0.0")]
    [PluginDependency(typeof(IDOMService))]
    [PluginDependency(typeof(IEngineService))]
    [PluginDependency(typeof(IPanelService))]
    public class CombatConfigurationEditor : IPlugin
    {
        /// <summary>
        /// Kept so the window factory can hand it to the window when the window is first created.
        /// </summary>
        private readonly IServiceManager serviceManager;
        /// <summary>
        /// Null until the panel service first calls the factory; after that it caches the single
        /// window.
        /// </summary>
        private CombatConfigurationEditorWindow editorWindow;

        [PluginStartup]
        public CombatConfigurationEditor(IServiceManager inManager)
        {
            serviceManager = inManager;
            IPanelService panelService = serviceManager.GetServiceInstance<IPanelService>();
            // Only the factory delegate is registered here, so building the window waits until the
            // panel service asks for it.
            panelService.RegisterDockWindow(CreateEditorWindow, "DockKey_CombatConfigurationEditorWindow");
            // The menu action is set up in the handler because it must wait until panel
            // initialization has completed.
            panelService.InitializationFinished += panelService_InitializationFinished;
        }

        [PluginCanClose]
        public bool CanClose()
        {
            return true;
        }

        private CombatConfigurationEditorWindow CreateEditorWindow()
        {
            // The first call creates and stores the window, and later calls return that same
            // instance.
            return editorWindow ?? (editorWindow = new CombatConfigurationEditorWindow(serviceManager));
        }

        void panelService_InitializationFinished()
        {
            DelegateAction actionCreateNewBlueprint = new DelegateAction(
                    "Tools.CombatConfigurationEditor", // some unique ID
                    "Combat Configuration Editor", // the displayed name
                    "Tools.GameSpecific", // the menu path
                    null, // no restriction (available at any point in time)
                    ShowCombatConfigurationEditor // the "handler function"
                );
            actionCreateNewBlueprint.Description = "Edit/Create Combat Configuration resources";
        }
        /// <summary>
        /// The action argument is not read. The window is found through the static
        /// ServiceManager.Instance rather than the injected manager, using the key registered in
        /// the constructor.
        /// </summary>
        private void ShowCombatConfigurationEditor(RENNOTIX.Tools.ActionSystem.Action a)
        {
            ServiceManager.Instance.GetServiceInstance<IPanelService>()
                          .ActivateDockWindow("DockKey_CombatConfigurationEditorWindow");
        }
    }

    #region     CombatConfiguration Stuff
    [Serializable]
    [G2Type("SWeaponConfiguration")]
    public class WeaponConfiguration
	{
		[G2Name("m_WeaponDataLow")]
		public WeaponData weaponDataLow;
		[G2Name("m_WeaponDataMedium")]
		public WeaponData weaponDataMedium;
		[G2Name("m_WeaponDataHigh")]
		public WeaponData weaponDataHigh;
		
		/// <summary>
		/// Here each tier's Weapon is left unset. After either constructor none of the three tiers
		/// is null, which the min/max helpers depend on.
		/// </summary>
		public WeaponConfiguration()
		{
			this.weaponDataLow = new WeaponData();
			this.weaponDataMedium = new WeaponData();
			this.weaponDataHigh = new WeaponData();
		}
		/// <summary>
		/// All three tiers get the same name, so "Sniper" yields low, medium and high entries all
		/// tagged "Sniper".
		/// </summary>
		public WeaponConfiguration(String weaponName)
		{
			this.weaponDataLow = new WeaponData()
            {
                Weapon = weaponName,
            };
			this.weaponDataMedium = new WeaponData()
            {
			    Weapon = weaponName,
            };
			this.weaponDataHigh = new WeaponData()
            {
			    Weapon = weaponName,
            };
		}

        public WeaponData WeaponDataLow { get { return weaponDataLow;} set { weaponDataLow = value; } }
        public WeaponData WeaponDataMedium { get { return weaponDataMedium; } set { weaponDataMedium = value; } }
        public WeaponData WeaponDataHigh { get { return weaponDataHigh; } set { weaponDataHigh = value; } }


	    public float GetLowestValue()
	    {
	        // 1e6 is the starting bound: tier minimums of 3, 5 and 2 give 2, but if every tier
	        // reports more than 1e6 the result stays 1e6.
	        float lowest = 1e+06f;
	        lowest = Math.Min(lowest, weaponDataLow.GetLowestValue());
	        lowest = Math.Min(lowest, weaponDataMedium.GetLowestValue());
	        lowest = Math.Min(lowest, weaponDataHigh.GetLowestValue());
	        return lowest;
	    }

        public float GetHighestValue()
        {
            // This mirrors the lowest-value search, with -1e6 as the floor: tier maximums of 4, 9
            // and 7 give 9.
            float highest = -1e+06f;
            highest = Math.Max(highest, weaponDataLow.GetHighestValue());
            highest = Math.Max(highest, weaponDataMedium.GetHighestValue());
            highest = Math.Max(highest, weaponDataHigh.GetHighestValue());
            return highest;
        }

    }
	[Serializable]
    [G2Type("SCombatConfiguration")]
	public class CombatConfiguration
	{
		[G2Name("m_WeaponConfigurations")]
		public readonly List<WeaponConfiguration> weaponConfigurations;
		[G2Name("m_sComment")]
		public String comment;

		public CombatConfiguration()
		{
			// The list is seeded with six weapons in this fixed order, from HandGun through RPG,
			// each built with named tiers.
			weaponConfigurations = new List<WeaponConfiguration>();
			weaponConfigurations.Add(new WeaponConfiguration("HandGun"));
			weaponConfigurations.Add(new WeaponConfiguration("SlowGun"));
			weaponConfigurations.Add(new WeaponConfiguration("AssaultRifle"));
			weaponConfigurations.Add(new WeaponConfiguration("SMG"));
			weaponConfigurations.Add(new WeaponConfiguration("Sniper"));
			weaponConfigurations.Add(new WeaponConfiguration("RPG"));
		}
	}
    #endregion
}
