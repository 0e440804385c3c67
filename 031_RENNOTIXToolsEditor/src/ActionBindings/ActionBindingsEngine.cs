/*
 * Builds the editor's Engine menu actions and two named conditions for engine state.
 * EngineActions.Initialize creates an "Engine" group under the main menu, with subgroups for
 * rooms, scatter and views. Each action either sends a command name to every engine in
 * IEngineService.Engines or activates a dock window by its key. The two singleton conditions
 * subscribe to engine service events when they are built, register themselves with the
 * ActionManager under a string name, and update their state from those events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;

using RENNOTIX.ToolsBase.Model;
using RENNOTIX.ToolsBase.Model.Engine;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.TreeViewExt;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Selection;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.Editor.Controls;
using Action = RENNOTIX.Tools.ActionSystem.Action;

namespace RENNOTIX.Tools.Editor.ActionBindings
{
	//---------------------------------------------------
	public static class Enumerable
	{
		//-----------------------------------------------
		internal static IEnumerable<Entity> ExpandToIncludeChildrenEntities( this IEnumerable<Entity> source )
		{
			// For each entity in the source, all of its recursive children are yielded first and
			// the entity itself last. If the source holds both a parent and one of its
			// descendants, that descendant is yielded twice.
			foreach ( Entity directlySelectedEntity in source )
			{
				foreach ( Entity child in directlySelectedEntity.ChildrenRecursive )
				{
					yield return ( child );
				}

				yield return ( directlySelectedEntity );
			}
		}
	}

	//-------------------------------------------------
	internal sealed class EditorPlayModeNotStoppedCondition : Condition
	{
		//---------------------------------------------
		public static EditorPlayModeNotStoppedCondition Instance
		{
			// The instance comes from a static field initializer, so the constructor runs during
			// type initialization. IEngineService must already be obtainable from ServiceManager
			// by then.
			get { return ( instance ); }
		}
			
		//---------------------------------------------
		private EditorPlayModeNotStoppedCondition(  )
		{
			IEngineService engineService = ServiceManager.Instance.GetServiceInstance< IEngineService >(  );
			// Subscribing before registering means the condition follows play mode changes as soon
			// as the ActionManager can look it up by name.
			engineService.PlayModeChanged += OnPlayModeChanged;
			Singleton< ActionManager >.Instance.RegisterCondition( "PlayModeEnabled", this );
		}

		//---------------------------------------------
		private void OnPlayModeChanged( EditorPlayMode currentPlayMode, EditorPlayMode oldPlayMode )
		{
			// Only the new mode is used. A change from Stopped to any other mode sets true, and a
			// change back to Stopped sets false.
			SetState( currentPlayMode != EditorPlayMode.Stopped );
		}

		//---------------------------------------------
		private static readonly EditorPlayModeNotStoppedCondition instance = new EditorPlayModeNotStoppedCondition(  );
	}


	//---------------------------------------------------
	internal static class EngineActions
	{
		//-----------------------------------------------
		public static void Initialize(  )
		{
			// CreateConditions has an empty body, so Initialize in effect only creates the
			// actions.
			CreateConditions(  );
			CreateActions(  );
		}

		//-----------------------------------------------
		private static void CreateConditions(  )
		{
		}

		//===============================================
		// Dock window activation
		//===============================================
		private static void ActivateDockWindow( string dockKey )
		{
			ServiceManager.Instance.GetServiceInstance< RENNOTIX.Tools.Services.IPanelService >(  ).ActivateDockWindow( dockKey );
		}

		//-----------------------------------------------
		private static void CreateActions(  )
		{
			// The top group names its parent by the string "MainMenu", while the subgroups below
			// take engineMenu as an object reference.
			ActionGroup engineMenu = new ActionGroup(
				"Engine"
				, ""
				, "MainMenu"
				);
			ActionGroup connectionGroup = new ActionGroup(
				"Engine.Connection"
				, ""
				, engineMenu
				);
			// Setting IsSeparated after construction here has the same effect as the object
			// initializer used for the other groups.
			connectionGroup.IsSeparated = true;
			ActionGroup roomGroup = new ActionGroup(
				"Engine.Room"
				, ""
				, engineMenu
				)
				{ IsSeparated = true };

			// The three room commands share F9 and differ by modifier: none for rooms, Shift for
			// gates and Control for box reflections.
			new DelegateAction(
				"Tools.RebuildRooms"
				, "Rebuild Rooms"
				, roomGroup
				, null
				, RebuildRooms
				)
				{ Shortcut = Keys.F9 };

			new DelegateAction(
				"Tools.AutoAssignGates"
				, "Auto Assign gates"
				, roomGroup
				, null
				, AutoAssignGates
				)
				{ Shortcut = Keys.F9 | Keys.Shift };

			new DelegateAction(
				"Tools.RebuildBoxReflections"
				, "Rebuild BoxReflections"
				, roomGroup
				, null
				, RebuildBoxReflections
				)
				{ Shortcut = Keys.F9 | Keys.Control };

			ActionGroup scatterGroup = new ActionGroup(
				"Engine.Scatter"
				, ""
				, engineMenu
				)
            { IsSeparated = true };

            new DelegateAction(
                "Tools.ForceUpdateScatter"
				, "Force update scatter"
				, scatterGroup
				, null
				, ForceUpdateScatter
                )
                { Shortcut = Keys.U | Keys.Alt };

            // Only the views group is marked IsSorted; the room and scatter groups are marked
            // IsSeparated instead.
            ActionGroup viewsMenuGrp = new ActionGroup(
                "Engine.Views"
                , ""
                , engineMenu
                )
                { IsSorted = true };

			// The lambda ignores its Action argument and passes only the fixed dock key to
			// ActivateDockWindow.
			new DelegateAction(
				"Engine.ViewportSettings"
				, "Viewport Settings"
				, viewsMenuGrp
				, null
				, ( Action _ ) => { ActivateDockWindow( "DockKey_ViewportSettingsView" ); }
			)
			{ Shortcut = Keys.V | Keys.Shift | Keys.Control };

			new DelegateAction(
				"Engine.EngineConnections"
				, "Engine Connections"
				, viewsMenuGrp
				, null
				, ( Action _ ) => { ActivateDockWindow( "DockKey_EngineConnectionsDialog" ); }
			)
			{ Shortcut = Keys.N | Keys.Shift | Keys.Control };

			new DelegateAction( 
				"View.RuntimeParameters"
				, "Runtime Parameters"
				, viewsMenuGrp
				, null
				, ( Action _ ) => { ActivateDockWindow( "DockKey_RuntimeParametersView" ); }
			)
			{ Shortcut = Keys.R | Keys.Shift | Keys.Control }; ;
		}

		//---------------------------------------------
		private static void AutoAssignGates( Action a )
		{
			IEngineService service = ServiceManager.Instance.GetServiceInstance<IEngineService>();
			// Get any selected items
			IReadOnlyCollection<Entity> selections = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>( );
			// The broadcast depends on the current document accepting modification of the main
			// selection. If TryEnsureModifiable returns false, no engine is called. The selected
			// entities are not sent; the call carries only the command name.
			if (DisposableSingleton<RENNOTIX.Tools.Editor.Workspace.Workspace>.Instance.CurrentDocument.TryEnsureModifiable( selections ) )
			{
				// Every listed engine receives the call, with no connection check in this loop.
				foreach ( IEngineController engineController in service.Engines )
				{
					engineController.Connection.CallNoReturn( "AutoAssignGates" );
				}
			}
		}
		//---------------------------------------------
		private static void RebuildRooms( Action a )
		{
			IEngineService service = ServiceManager.Instance.GetServiceInstance< IEngineService >( );
			// Unlike AutoAssignGates, this command is sent without any modifiability check on the
			// document.
			foreach ( IEngineController engineController in service.Engines )
			{
				engineController.Connection.CallNoReturn( "RebuildRooms" );
			}
		}
		//---------------------------------------------
		private static void RebuildBoxReflections( Action a )
		{
			IEngineService service = ServiceManager.Instance.GetServiceInstance<IEngineService>();
			foreach (IEngineController engineController in service.Engines)
			{
				engineController.Connection.CallNoReturn("RebuildBoxReflections");
			}
		}

		//---------------------------------------------
		private static void ForceUpdateScatter(Action a)
		{
			IEngineService service = ServiceManager.Instance.GetServiceInstance<IEngineService>();
			foreach (IEngineController engineController in service.Engines)
			{
				engineController.Connection.CallNoReturn("ForceUpdateScatter");
			}
		}
	}

	//------------------------------------------------------------
	// A condition used to determine if an engine is currently connected to
	//------------------------------------------------------------
	internal sealed class EngineConnectedCondition : Condition
	{
		//------------------------
		public static EngineConnectedCondition Instance
		{
			// The instance lives in a nested class, so it is built and subscribes to the event
			// only when this getter first touches InternalInstance.
			get { return InternalInstance.Instance; }
		}

		//------------------------
		private EngineConnectedCondition(  )
		{
			IEngineService engineService = ServiceManager.Instance.GetServiceInstance< IEngineService >(  );
			engineService.ActiveEngineConnectionStateChanged += OnConnectionStateChanged;
			Singleton< ActionManager >.Instance.RegisterCondition( "EngineConnected", this );
		}

		//------------------------
		private void OnConnectionStateChanged( IEngineController engine, bool isConnected )
		{
			// The engine argument is ignored, so the state always reflects the connection flag
			// from the most recent event.
			SetState( isConnected );
		}

		//Singleton instance
		private sealed class InternalInstance
		{
			internal static readonly EngineConnectedCondition Instance = new EngineConnectedCondition( );
		}
	}
}
