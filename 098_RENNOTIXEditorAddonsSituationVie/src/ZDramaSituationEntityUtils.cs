/*
 * Reads the live debug values of a drama situation entity and turns them into node colors, state
 * codes, per-charm states, tooltip text and graph-view navigation. SituationLiveValues caches the
 * polled flags, and UpdateLiveValues must run before the color, state or charm methods so they see
 * current data. GetCharmIndexState maps the cached flags to ENABLED, DISABLED or UNDEFINED for
 * each of the four charms. CreateCharmTooltipText and ShowCharmJumpList both branch on that result
 * and add detail or navigate only for DISABLED charms. The static string tables are indexed by
 * charm or layer position, so their order is tied to the enums and to exclusionLayer.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.ToolsBase.Model.LiveDebug;
using RENNOTIX.Editor.Services;
using System.Drawing;

namespace RENNOTIX.Editor.Addons.SituationView
{
  /// <summary>
  /// Holds only static members and nested types; the color fields and string tables are shared by
  /// every caller.
  /// </summary>
  public class ZDramaSituationEntityUtils
  {
    /// <summary>
    /// Per-node cache of a situation's live flags. With its defaults (all false, layer -1, state
    /// UNDEFINED), the first successful poll of any non-default value is reported as a change.
    /// </summary>
    public class SituationLiveValues
    {
      /// <summary>
      /// Does situation have one or more active player and update progress?
      /// </summary>
      public bool isRunning = false;
      /// <summary>
      /// Has situation reached its end state and will not run again unless reentry conditions are met
      /// </summary>
      public bool isTerminated = false;
      /// <summary>
      /// Is the situation allowed to start (WARNING: Said conditions might still not be met)
      /// </summary>
      public bool isEnabled = false;
      /// <summary>
      /// Does the Drama set points to another situation?
      /// </summary>
      public bool isCurrentDramaSet = false;
      /// <summary>
      /// Are start conditions met?
      /// </summary>
      public bool isStartConditionValid = false;
      /// <summary>
      /// Index to situation's exclusion layer state (0 = EL_NONE / 1 = EL_STORY / 2 = EL_AMBIENT)
      /// </summary>
      public int exclusionLayer = -1;
      /// <summary>
      /// Validated state of situation's exclusion layer
      /// </summary>
      public CharmIndexState exclusionLayerState = CharmIndexState.UNDEFINED;

      /// <summary>
      /// Polls seven live properties of the entity, copies any that differ into the fields, and
      /// returns true if at least one field changed. A null live value leaves its field untouched,
      /// so a missing read keeps the last known value instead of resetting it.
      /// </summary>
      public bool UpdateLiveValues(Entity entity)
      {
        bool changed = false;

        object obj = LiveDebugManager.Instance.GetPropertyLiveValue(entity, "m_bIsEnabled");
        // The boolean properties are unboxed with a direct cast, so they must arrive as bool.
        // Comparing before assigning keeps changed false when the value is the same.
        if (obj != null && isEnabled != (bool)obj)
        {
          isEnabled = (bool)obj;
          changed = true;
        }

        obj = LiveDebugManager.Instance.GetPropertyLiveValue(entity, "m_bIsStartCondValid");
        if (obj != null && isStartConditionValid != (bool)obj)
        {
          isStartConditionValid = (bool)obj;
          changed = true;
        }

        obj = LiveDebugManager.Instance.GetPropertyLiveValue(entity, "m_bIsRunning");
        if (obj != null && isRunning != (bool)obj)
        {
          isRunning = (bool)obj;
          changed = true;
        }

        obj = LiveDebugManager.Instance.GetPropertyLiveValue(entity, "m_bIsTerminated");
        if (obj != null && isTerminated != (bool)obj)
        {
          isTerminated = (bool)obj;
          changed = true;
        }

        obj = LiveDebugManager.Instance.GetPropertyLiveValue(entity, "m_eExclusionLayerState");
        if (obj != null)
        {
          // The string's position in exclusionLayerStateMap is cast straight to CharmIndexState,
          // so the two orderings must stay aligned: UNBLOCKED at 0 becomes ENABLED, BLOCKED at 1
          // becomes DISABLED and UNKNOWN at 2 becomes UNDEFINED.
          int iExcLayerStateIndex = ZDramaSituationEntityUtils.exclusionLayerStateMap.IndexOf((string)obj);

          if ((int)exclusionLayerState != iExcLayerStateIndex)
          {
            exclusionLayerState = (ZDramaSituationEntityUtils.CharmIndexState)iExcLayerStateIndex;
            changed = true;
          }
        }

        obj = LiveDebugManager.Instance.GetPropertyLiveValue(entity, "m_rCurrentDrama");
        if (obj != null)
        {
          // The reference property arrives as a display string in which the literal "[None]" marks
          // an empty reference, so any other text counts as a current drama being set.
          bool retBool = (string)obj != "[None]";
          if (isCurrentDramaSet != retBool)
          {
            isCurrentDramaSet = retBool;
            changed = true;
          }
        }


        obj = LiveDebugManager.Instance.GetPropertyLiveValue(entity, "m_eExclusionLayer");
        if (obj != null)
        {
          // The layer name's position in exclusionLayerMap becomes the index the tooltip code
          // later uses to print the layer name; for example, "EL_AMBIENT" gives 2.
          int iExclusionLayerIndex = (int)ZDramaSituationEntityUtils.exclusionLayerMap.IndexOf((string)obj);

          // Any negative result is treated as EL_NONE (0), so a polled value can always index
          // exclusionLayerMap.
          if (iExclusionLayerIndex < 0)
          {
            iExclusionLayerIndex = 0;
          }

          if (exclusionLayer != iExclusionLayerIndex)
          {
            exclusionLayer = iExclusionLayerIndex;
            changed = true;
          }
        }

        return changed;
      }

      /// <summary>
      /// Determines BackgroundColor of GraphNode
      /// </summary>
      /// <returns>Color to set graphNode.BackColor</returns>
      public Color GetBackColor()
      {
        // If it terminated
        if (isTerminated)
        {
          return ZDramaSituationEntityUtils.BackgroundColor_Done;
        }

        // Check if enabled to length - enabled is the first thing that needs to be true.
        if (!isEnabled)
        {
          return ZDramaSituationEntityUtils.BackgroundColor_Disabled;
        }
        else
        {
          // Enabled, but start conditions are not entirely true, and is not current - stay disabled
          if (!isStartConditionValid && !isCurrentDramaSet)
          {
            // Failing start conditions count as waiting rather than disabled when a current drama
            // is set. Example: enabled, start false, drama set and not running gives Waiting.
            return ZDramaSituationEntityUtils.BackgroundColor_Disabled;
          }

          // If enabled and waiting/preparing for something - you are waiting for somthing
          if (!isRunning)
          {
            return ZDramaSituationEntityUtils.BackgroundColor_Waiting;
          }
          else
          {
            // SITUATION IS ENABLED AND RUNNING - This is what you seek
            return ZDramaSituationEntityUtils.BackgroundColor_Running;
          }
        }
      }

      /// <summary>
      /// Encodes the same priority ladder as GetBackColor: 0 terminated, 1 disabled, 2 start
      /// conditions failing with no current drama, 3 waiting, 4 running. Keep both methods in step
      /// when reordering the checks. Example: enabled, start valid and not running returns 3.
      /// </summary>
      public int GetStateAsInt()
      {
        if (isTerminated)
        {
          return 0;
        }
        else
        if (!isEnabled)
        {
          return 1;
        }
        else
        if (!isStartConditionValid && !isCurrentDramaSet)
        {
          return 2;
        }
        else
        if (!isRunning)
        {
          return 3;
        }
        else
        {
          return 4;
        }
      }
    }
    
    /// <summary>
    /// Charm positions double as indices into the three tooltip label tables, so the entries there
    /// follow this order.
    /// </summary>
    public enum RunTimeCharms
    {
      // There are four charms for the Situation Entity in Runtime
      ENABLECONDITION,
      STARTCONDITION,
      EXCLUDEDLAYERCONDITION,
      ROLECONDITION,

      /// <summary>
      /// Count of real charms (4) rather than a charm itself; GetCharmIndexState returns UNDEFINED
      /// for it.
      /// </summary>
      NUM_CHARMS
    }

    /// <summary>
    /// Order matters because UpdateLiveValues casts an index of exclusionLayerStateMap into this
    /// enum.
    /// </summary>
    public enum CharmIndexState
    {
      ENABLED,
      DISABLED,
      UNDEFINED
    }
    
    #region RunTime SituationView-colors
    /// <summary>
    /// Node background colors returned by GetBackColor. They are public static fields, so a change
    /// here affects every node painted afterwards.
    /// </summary>
    public static Color BackgroundColor_Disabled = Color.FromArgb(255, 220, 220);  // Semi red
    public static Color BackgroundColor_Waiting  = Color.FromArgb(250, 250,  50);  // Semi dark yellow
    public static Color BackgroundColor_Running  = Color.FromArgb(180, 255, 180);  // Semi green
    public static Color BackgroundColor_Done     = Color.FromArgb(150, 150, 150);  // Semi dark gray
    #endregion
    
    #region RunTime ExclusionLayers
    /// <summary>
    /// Positions match both the exclusionLayer field and the per-layer entries returned by the
    /// engine call used for the exclusion charm, so index i names layer i in both.
    /// </summary>
    public static string[] exclusionLayerMap = { "EL_NONE", 
                                                 "EL_STORY", 
                                                 "EL_AMBIENT" };

    /// <summary>
    /// Engine-reported block states, kept in CharmIndexState order.
    /// </summary>
    public static string[] exclusionLayerStateMap = { "DEBUGELSTATE_UNBLOCKED",
                                                      "DEBUGELSTATE_BLOCKED",
                                                      "DEBUGELSTATE_UNKNOWN" };
    #endregion

    #region RunTimeCharm Labels for tooltip
    /// <summary>
    /// Shown for ENABLED charms, one entry per RunTimeCharms position; the {0} in the exclusion
    /// entry is filled with the layer name.
    /// </summary>
    static string[] RUNTIME_CHARM_ENABLEDLABELS = { "Situation Enabled", 
                                                    "Start Condition Enabled", 
                                                    "Situation is not blocked by its {0} Exclusion Layer.",
                                                    "All Roles are cast" };

    /// <summary>
    /// Shown for DISABLED charms. Each ends with a colon because CreateCharmTooltipText appends the
    /// detail lines after it.
    /// </summary>
    static string[] RUNTIME_CHARM_DISABLEDLABELS = { "Situation Disabled:", 
                                                     "Start Condition Disabled:", 
                                                     "Another situation is playing in {0} Exclusion Layer or higher:",
                                                     "Not all required Roles have been cast/are available:" };
    
    /// <summary>
    /// Shown for UNDEFINED charms. The first two are empty because GetCharmIndexState never returns
    /// UNDEFINED for the enable and start charms.
    /// </summary>
    static string[] RUNTIME_CHARM_UNDEFINED = { "", 
                                                "", 
                                                "Exclusion Layer state cannot be determined while\nSituation is Disabled, Start Condition is Disabled,\nor actors are unavailable.",
                                                "Role casting state cannot be determined while\nExclusion Layer state is not Enabled." };
    #endregion

    #region CharmState Evaluations
    /// <summary>
    /// Derives one charm's state purely from the cached live values, with no engine calls. The
    /// charms gate each other in order, so later charms report UNDEFINED while earlier ones fail.
    /// </summary>
    public static CharmIndexState GetCharmIndexState(int iCharm, SituationLiveValues values)
    {
      switch (iCharm)
      {
        // A terminated situation counts as ENABLED here even when isEnabled is false.
        case (int)RunTimeCharms.ENABLECONDITION:
          // Drama if enabled or is waiting for reentry condtions, then enabled to run
          if (!values.isEnabled && !values.isTerminated)
          {
            return CharmIndexState.DISABLED;
          }
          else
          {
            return CharmIndexState.ENABLED;
          };
        case (int)RunTimeCharms.STARTCONDITION:
          if (!values.isStartConditionValid)
          {
            return CharmIndexState.DISABLED;
          }
          else
          {
            return CharmIndexState.ENABLED;
          };
        // The polled exclusion state shows through only when both enable and start hold, and it
        // may itself be UNDEFINED if the engine reported an unknown state.
        case (int)RunTimeCharms.EXCLUDEDLAYERCONDITION:
          // exlusion layer is button-controlled debug state
          if (!values.isEnabled || !values.isStartConditionValid)
          {
            return CharmIndexState.UNDEFINED;
          }
          else
          {
            return values.exclusionLayerState;
          }
        // Only a DISABLED exclusion state blocks this charm; an UNDEFINED exclusion state falls
        // through to the drama and running checks. Example: enabled, start valid, layer ENABLED,
        // drama set and not running gives DISABLED.
        case (int)RunTimeCharms.ROLECONDITION:
          // casting of actors
          if (!values.isEnabled || !values.isStartConditionValid || values.exclusionLayerState == CharmIndexState.DISABLED)
          {
            return CharmIndexState.UNDEFINED;
          }
          else if (!values.isCurrentDramaSet || !values.isRunning)
          {
            return CharmIndexState.DISABLED;
          }
          else
          {
            return CharmIndexState.ENABLED;
          }

        // Indices outside the four charms, including NUM_CHARMS, fall through to UNDEFINED.
        default:
          break;
      }

      return CharmIndexState.UNDEFINED;
    }
    #endregion
    #region CharmToolTiptext and CharmJump
    /// <summary>
    /// Builds the tooltip for one charm from the label for its state, plus a list of causes read
    /// from the scene and live values when the charm is DISABLED. charmIndex must be 0 to 3 for the
    /// label lookup; a negative index returns null.
    /// </summary>
    public static string CreateCharmTooltipText(int charmIndex, SituationLiveValues values, Entity situationEntity, IDOMService domService, IEngineService engineService)
    {
      if (charmIndex < 0)
        return null;

      CharmIndexState readyState = GetCharmIndexState(charmIndex, values);

      string strTooltipString = null;

      switch (readyState)
      {
        case CharmIndexState.DISABLED:
          strTooltipString = RUNTIME_CHARM_DISABLEDLABELS[charmIndex];
          break;
        case CharmIndexState.ENABLED:
          strTooltipString = RUNTIME_CHARM_ENABLEDLABELS[charmIndex];
          break;
        case CharmIndexState.UNDEFINED:
          strTooltipString = RUNTIME_CHARM_UNDEFINED[charmIndex];
          break;
      }

      // The enabled exclusion label carries a {0} placeholder, which exclusionLayer fills with a
      // name; for example, 1 gives EL_STORY.
      if (charmIndex == (int)ZDramaSituationEntityUtils.RunTimeCharms.EXCLUDEDLAYERCONDITION && readyState == CharmIndexState.ENABLED)
      {
        strTooltipString = String.Format(strTooltipString, exclusionLayerMap[values.exclusionLayer]);
      }

      // ENABLED and UNDEFINED tooltips get no detail, so only DISABLED charms continue to the
      // cause lookup.
      if (readyState != CharmIndexState.DISABLED)
      {
        return strTooltipString;
      }
      object obj;
      switch (charmIndex)
      {
        case (int)ZDramaSituationEntityUtils.RunTimeCharms.ENABLECONDITION:
          // check for terminated first, it will change how the Enable Conditions works
          if (values.isTerminated)
          {
            strTooltipString = "Situation is Terminated due to Reentry Behavior RB_TERMINATE";
          }
          else
          {
            // Enable conditions
            obj = situationEntity.GetInitialPropertyValue("m_EnableConditions");
            if (obj != null)
            {
              // Appends one line per enable condition whose live value is false; conditions
              // without a live value add nothing.
              strTooltipString += ZDramaSituationEntityUtils.GetConditionRefListString(obj as List<EntityReference>, domService);
            }
          }
          break;

        case (int)ZDramaSituationEntityUtils.RunTimeCharms.STARTCONDITION:
          // Start conditions
          obj = situationEntity.GetInitialPropertyValue("m_ConditionList");
          if (obj != null)
          {
            strTooltipString += ZDramaSituationEntityUtils.GetConditionRefListString(obj as List<EntityReference>, domService);
          }

          break;

        case (int)ZDramaSituationEntityUtils.RunTimeCharms.EXCLUDEDLAYERCONDITION:
          // The disabled exclusion label's placeholder is filled before the detail lines are
          // appended to it.
          strTooltipString = String.Format(strTooltipString, exclusionLayerMap[values.exclusionLayer]);

          // Get the names of situations whose exclusion layer is too high
          obj = engineService.ActiveEngine.Connection.CallIgnoreErrors("DramaSituationGetExclusionLayerNames");

          // The engine call's result is used only if it is a list of strings. Anything else,
          // including null, gives an empty list and so leads to the fallback message below.
          List<string> LayerNames = obj as List<string> ?? new List<string>();

          // at 0 we have the board. it is useless to show
          bool foundActor = false;
          // Entry i holds the comma-separated names of situations running in layer i. Entry 0 is
          // skipped and the loop stops past the situation's own layer, so only layers 1 up to
          // exclusionLayer are reported.
          for (int i = 1; i < LayerNames.Count; i++)
          {
            if (i > values.exclusionLayer)
            {
              break;
            }
            if (!LayerNames[i].IsEmpty())
            {
              // Splitting on commas alone keeps names that contain spaces intact.
              string[] NameList = LayerNames[i].Split(',');
              // we cannot use ToArray due to PathNames containing whitespaces
              foreach (string Name in NameList)
              {
                // strip last part, I do not want to know we are reporting a DramaSituation
                string CleanName = Name;
                // Trims the trailing /DramaSituation segment so the line shows the owning entity's
                // path.
                if (Name.EndsWith("/DramaSituation"))
                {
                  CleanName = CleanName.Substring(0, Name.Length - "/DramaSituation".Length);
                }

                // Weirdly enough, all the situations are children of the smaller context in the case of
                // Ambient Exclusion Layer ...
                string SituationPathName = situationEntity.Path.Replace('\\', '/');
                // Converts the situation's path to slash form and cuts as many characters as its
                // name has, leaving the parent path with a trailing slash. Example: path
                // Scene\Area\Sit1 with name Sit1 gives Scene/Area/, and a reported
                // Scene/Area/Other/DramaSituation is then shown as Other.
                SituationPathName = SituationPathName.Substring(0, SituationPathName.Length - situationEntity.Name.Length);

                // make it a path relative to current scene
                if (CleanName.StartsWith(SituationPathName))
                {
                  CleanName = CleanName.Substring(SituationPathName.Length);
                }

                // Each blocking situation adds one indented line naming its layer.
                strTooltipString += string.Format("\n    \"{0}\" running at Exclusion Level {1}.", CleanName, exclusionLayerMap[i]);
              }
              // Set once per non-empty layer entry, however many names that entry held.
              foundActor = true;
            }
          }
          // With no blocking situation listed, the whole text is replaced rather than appended to,
          // which drops the label built above.
          if (!foundActor)
          {
            strTooltipString = string.Format("Based on {0} Exclusion Level, Hitman is not\nclose enough to the center of the actors.", exclusionLayerMap[values.exclusionLayer]);
          }

          break;

        case (int)ZDramaSituationEntityUtils.RunTimeCharms.ROLECONDITION:
          // The m_rDrama reference leads to the drama entity, whose Roles list is walked so that
          // each role is reported through its live actor.
          obj = situationEntity.GetInitialPropertyValue("m_rDrama");
          if (obj != null)
          {
            EntityReference entityRef = obj as EntityReference;
            if (!entityRef.IsNull)
            {
              Entity roleEntity = domService.CurrentScene.FindEntity(entityRef.entityID);
              if (roleEntity != null)
              {
                obj = roleEntity.GetInitialPropertyValue("Roles");
                if (obj != null)
                {
                  List<EntityReference> roleRefs = obj as List<EntityReference>;
                  foreach (EntityReference roleRef in roleRefs)
                  {
                    if (!roleRef.IsNull)
                    {
                      Entity role = domService.CurrentScene.FindEntity(roleRef.entityID);
                      if (role != null)
                      {
                        object liveObj = LiveDebugManager.Instance.GetPropertyLiveValue(role, "m_rActor");
                        // A role whose live actor is set already has an actor, so the line reports
                        // that actor as unavailable instead of reporting a cast failure.
                        bool isLive = (liveObj != null && (string)liveObj != "[None]");
                        if (isLive)
                        {
                          strTooltipString += string.Format("\n    Actor \"{0}\" for \"{1}\" is not available.", (string)liveObj, role.Name);
                        }
                        else
                        {
                          List<Entity> actors = GetActorsAndWaypointsFromRole(role, domService);
                          // A candidate is named only when actors and waypoints together number
                          // exactly one; zero or several give the generic message.
                          if (actors.Count == 1)
                          {
                            strTooltipString += (string.Format("\n    Failed to cast \"{0}\" into \"{1}\".", actors[0].Name, role.Name));
                          }
                          else
                          {
                            strTooltipString += (string.Format("\n    Failed to cast any actor into \"{0}\".", role.Name));
                          }
                        }
                      }
                    }
                  }
                }
              }
            }
          }
          break;
      }

      return strTooltipString;
    }

    /// <summary>
    /// Navigates the graph view to the causes of a DISABLED charm, following the same branches as
    /// CreateCharmTooltipText. Returns false only for a negative index; a charm that is not
    /// DISABLED returns true without navigating.
    /// </summary>
    public static bool ShowCharmJumpList(int charmIndex, SituationLiveValues livevalues, Entity situationEntity, IDOMService domService, IEngineService engineService)
    {
      if (charmIndex < 0)
        return false;

      // only process Disabled interations
      if (GetCharmIndexState(charmIndex, livevalues) != CharmIndexState.DISABLED)
      {
        return true;
      }

      object obj;
      switch (charmIndex)
      {
        case (int)ZDramaSituationEntityUtils.RunTimeCharms.ENABLECONDITION:
          if (!livevalues.isTerminated)
          {
            // Enable conditions
            obj = situationEntity.GetInitialPropertyValue("m_EnableConditions");
            if (obj != null)
            {
              FindInGraphConditionRef(obj as List<EntityReference>, domService);
            }
          }
          break;

        case (int)ZDramaSituationEntityUtils.RunTimeCharms.STARTCONDITION:
          // Start conditions
          obj = situationEntity.GetInitialPropertyValue("m_ConditionList");
          if (obj != null)
          {
            FindInGraphConditionRef(obj as List<EntityReference>, domService);
          }

          break;

        case (int)ZDramaSituationEntityUtils.RunTimeCharms.EXCLUDEDLAYERCONDITION:
          // Get the name of the highest situation jumped
          obj = engineService.ActiveEngine.Connection.CallIgnoreErrors("DramaSituationGetExclusionLayerNames");

          List<string> LayerNames = obj as List<string> ?? new List<string>();

          // Collects the situations blocking this one, deduplicated by entity ID, so a name
          // reported in two layers is selected once.
          List<EntityReference> foundEntities = new List<EntityReference>();

          // at 0 we have the board, we don't want that
          for (int i = 1; i < LayerNames.Count; i++)
          {
            if (i > livevalues.exclusionLayer)
            {
              break;
            }

            if (!LayerNames[i].IsEmpty())
            {
              string[] NameList = LayerNames[i].Split(',');
              // we cannot use ToArray due to PathNames containing whitespaces
              foreach (string Name in NameList)
              {
                // strip last part, I do not want to know we are reporting a DramaSituation
                string CleanName = Name;
                if (Name.EndsWith("/DramaSituation"))
                {
                  CleanName = CleanName.Substring(0, Name.Length - "/DramaSituation".Length);
                }

                // make it a path relative to current scene
                if (CleanName.StartsWith(domService.CurrentScene.Name))
                {
                  // Unlike the tooltip, names here are made relative to the scene root by removing
                  // the scene name and the separator after it. For example, scene Main and
                  // Main/Area/Other give Area/Other, which is then walked from the scene's
                  // children.
                  CleanName = CleanName.Substring(domService.CurrentScene.Name.Length + 1);
                }

                // Names that do not resolve to an entity are silently dropped.
                Entity sitEnt = FindEntityFromPath(domService.CurrentScene, CleanName);

                if (sitEnt != null)
                {
                  if (foundEntities.Find(delegate(EntityReference entityRef) { return entityRef.entityID == sitEnt.ID; }) == null)
                  {
                    foundEntities.Add(new EntityReference(sitEnt.ID));
                  }
                }
              }
            }
          }

          // Runs even when nothing was found, in which case FindAndSelectEntitiesInGraphView
          // passes the empty list on to the jump list.
          FindAndSelectEntitiesInGraphView(foundEntities, domService);
          break;

        case (int)ZDramaSituationEntityUtils.RunTimeCharms.ROLECONDITION:
          obj = situationEntity.GetInitialPropertyValue("m_rDrama");
          if (obj != null)
          {
            EntityReference dramaRef = obj as EntityReference;
            if (!dramaRef.IsNull)
            {
              Entity roleEntity = domService.CurrentScene.FindEntity(dramaRef.entityID);
              if (roleEntity != null)
              {
                obj = roleEntity.GetInitialPropertyValue("Roles");
                if (obj != null)
                {
                  List<EntityReference> roleRefs = obj as List<EntityReference>;
                  List<EntityReference> foundRoleEntities = new List<EntityReference>();
                  foreach (EntityReference roleRef in roleRefs)
                  {
                    if (!roleRef.IsNull)
                    {
                      Entity role = domService.CurrentScene.FindEntity(roleRef.entityID);
                      if (role != null)
                      {
                        object liveObj = LiveDebugManager.Instance.GetPropertyLiveValue(role, "m_rActor");
                        bool isLive = (liveObj != null && (string)liveObj != "[None]");
                        if (isLive)
                        {
                          // Get the name of the highest situation jumped
                          Entity sitEnt = FindEntityFromPath(situationEntity.Parent, (string)liveObj);
                          // The live actor string is first tried as a path under the situation's
                          // parent, then as a scene-relative path with the scene name removed.
                          if (sitEnt == null)
                          {
                            string CleanName = (string)liveObj;
                            if (CleanName.StartsWith(domService.CurrentScene.Name))
                            {
                              CleanName = CleanName.Substring(domService.CurrentScene.Name.Length + 1);
                            }
                            sitEnt = FindEntityFromPath(domService.CurrentScene, CleanName);
                          }

                          if (sitEnt != null)
                          {
                            if (foundRoleEntities.Find(delegate(EntityReference entityRef) { return entityRef.entityID == sitEnt.ID; }) == null)
                            {
                              foundRoleEntities.Add(new EntityReference(sitEnt.ID));
                            }
                          }
                        }
                        else
                        {
                          // Without a live actor, every candidate actor and waypoint is offered
                          // for navigation.
                          List<Entity> actors = GetActorsAndWaypointsFromRole(role, domService);
                          foreach (Entity actor in actors)
                          {
                            if (foundRoleEntities.Find(delegate(EntityReference entityRef) { return entityRef.entityID == actor.ID; }) == null)
                            {
                              foundRoleEntities.Add(new EntityReference(actor.ID));
                            }
                          }
                        }
                      }
                    }
                  }
                  // All roles feed one list, so a single jump or jump list covers every role at
                  // once.
                  FindAndSelectEntitiesInGraphView(foundRoleEntities, domService);
                }
              }
            }
          }
          break;
      }

      return true;
    }

    /// <summary>
    /// Collects a situation's roles, enable conditions and start conditions, replacing each state
    /// proxy with the state it points at. These are the entities whose live values (m_rActor,
    /// m_bIsCurrent, m_bValue) the tooltip and jump code read. Duplicates are skipped with
    /// List.Contains.
    /// </summary>
    public static List<Entity> GetAssociatedLiveUpdateEntitiesForSituation(Entity situationEntity, IDOMService domService)
    {
      List<Entity> associated = new List<Entity> { };
      object obj;

      // Get roles
      obj = situationEntity.GetInitialPropertyValue("m_rDrama");
      if (obj != null)
      {
        EntityReference entityRef = obj as EntityReference;
        if (!entityRef.IsNull)
        {
          Entity roleEntity = domService.CurrentScene.FindEntity(entityRef.entityID);
          if (roleEntity != null)
          {
            obj = roleEntity.GetInitialPropertyValue("Roles");
            if (obj != null)
            {
              List<EntityReference> roleRefs = obj as List<EntityReference>;
              foreach (EntityReference roleRef in roleRefs)
              {
                if (!roleRef.IsNull)
                {
                  Entity role = domService.CurrentScene.FindEntity(roleRef.entityID);
                  // Contains keeps a role that several references point at from appearing twice.
                  if (!associated.Contains(role))
                  {
                    associated.Add(role);
                  }
                }
              }
            }
          }
        }
      }

      // Enable conditions
      obj = situationEntity.GetInitialPropertyValue("m_EnableConditions");
      if (obj != null)
      {
        List<EntityReference> enableConditionRefs = obj as List<EntityReference>;
        foreach (EntityReference enableConditionRef in enableConditionRefs)
        {
          if (!enableConditionRef.IsNull)
          {
            Entity enableConditionEntity = domService.CurrentScene.FindEntity(enableConditionRef.entityID);
            if (enableConditionEntity != null)
            {
              // For a state proxy, the referenced state entity is collected instead of the proxy
              // itself, matching where GetConditionRefListString reads m_bIsCurrent.
              if (enableConditionEntity.SupportsType("ZStateProxyEntity"))
              {
                // Reads m_rState through GetPropertyValue, not through the initial value used for
                // the situation's own lists.
                obj = enableConditionEntity.GetPropertyValue("m_rState");
                EntityReference stateRef = (EntityReference)obj;

                if (stateRef != null)
                {
                  Entity stateEntity = domService.CurrentScene.FindEntity(stateRef.entityID);
                  if (stateEntity != null)
                  {
                    if (!associated.Contains(stateEntity))
                    {
                      associated.Add(stateEntity);
                    }
                  }
                }
              }
              else
              {
                if (!associated.Contains(enableConditionEntity))
                {
                  associated.Add(enableConditionEntity);
                }
              }
            }
          }
        }
      }


      // Start conditions
      obj = situationEntity.GetInitialPropertyValue("m_ConditionList");
      // Start conditions from m_ConditionList get the same handling as the enable conditions
      // above.
      if (obj != null)
      {
        List<EntityReference> startConditionRefs = obj as List<EntityReference>;
        foreach (EntityReference startConditionRef in startConditionRefs)
        {
          if (!startConditionRef.IsNull)
          {
            Entity startConditionEntity = domService.CurrentScene.FindEntity(startConditionRef.entityID);
            if (startConditionEntity != null)
            {
              if (startConditionEntity.SupportsType("ZStateProxyEntity"))
              {
                obj = startConditionEntity.GetPropertyValue("m_rState");
                EntityReference stateRef = (EntityReference)obj;

                if (stateRef != null)
                {
                  Entity stateEntity = domService.CurrentScene.FindEntity(stateRef.entityID);
                  if (stateEntity != null)
                  {
                    if (!associated.Contains(stateEntity))
                    {
                      associated.Add(stateEntity);
                    }
                  }
                }
              }
              else
              {
                if (!associated.Contains(startConditionEntity))
                {
                  associated.Add(startConditionEntity);
                }
              }
            }
          }
        }
      }

      // The result lists roles first, then enable entries, then start entries, each in list order.
      return associated;
    }
    #endregion

    #region Helper Functions
    /// <summary>
    /// Finds one or more entities in all graphviews or jumps to gv and selects single entity
    /// </summary>
    public static void FindAndSelectEntitiesInGraphView(List<EntityReference> listReferences, IDOMService domService)
    {
      // If only one enitiy is found, just jump to it in gv and then select it
      if (listReferences.Count == 1)
      {
        // With exactly one reference, the entity is looked up, jumped to and made the main
        // selection. Any other count, including zero, goes to the jump list below.
        Entity lookForEntity = domService.CurrentScene.FindEntity(listReferences[0]);
        domService.FindInGraphView(lookForEntity);

        List<Entity> selectThese = new List<Entity>();
        selectThese.Add(lookForEntity);
        // Replaces the main selection with this one entity.
        SelectionManager.Instance.SetMainSelection<Entity>(selectThese);

        return;
      }

      // If more than one entity found, show a jumplist
      domService.ShowEntityJumpList(listReferences);
    }

    /// <summary>
    /// Find entity path from scene, string path contains the full path to entity
    /// </summary>
    public static Entity FindEntityFromPath(Entity entity, string strPath)
    {
      // Peels the first slash-separated segment off strPath and recurses into the first child with
      // that name. Example: from the scene, Area/Sit1 matches child Area and recurses with Sit1,
      // which has no slash and so returns the child named Sit1.
      string strName;
      int index = strPath.IndexOf('/');
      if (index >= 0)
      {
        strName = strPath.Substring(0, index);
        strPath = strPath.Substring(index + 1);
      }
      else
      {
        strName = strPath;
      }

      foreach (Entity childEntity in entity.Children)
      {
        if (childEntity.Name == strName)
        {
          // strPath still equals strName when no slash was found, which marks the last segment.
          if (strName == strPath)
          {
            return childEntity;
          }
          else
          {
            return FindEntityFromPath(childEntity, strPath);
          }
        }
      }
      // No child matched this segment, so the path does not resolve under this entity.
      return null;
    }

    /// <summary>
    /// Listrepresent a (possible) string of condition entities on situation, return those which are conditionals and false
    /// </summary>
    private static string GetConditionRefListString(List<EntityReference> listConditionRefs, IDOMService domService)
    {
      // Returns one indented line per condition whose live value is false, or the empty string
      // when there are none. A condition without a live value is counted as neither true nor
      // false.
      string strBuilder = "";
      foreach (EntityReference listConditionRef in listConditionRefs)
      {
        if (!listConditionRef.IsNull)
        {
          Entity conditionEntity = domService.CurrentScene.FindEntity(listConditionRef.entityID);
          if (conditionEntity != null)
          {
            // A state proxy is judged by the m_bIsCurrent of the state it references, and its line
            // names that state; any other condition is judged by its own m_bValue.
            if (conditionEntity.SupportsType("ZStateProxyEntity"))
            {
              object obj = conditionEntity.GetPropertyValue("m_rState");
              EntityReference eRef = (EntityReference)obj;
              if (eRef != null)
              {
                Entity refEntity = domService.CurrentScene.FindEntity(eRef.entityID);
                if (refEntity != null)
                {
                  object live_value = LiveDebugManager.Instance.GetPropertyLiveValue(refEntity, "m_bIsCurrent");
                  if (live_value != null)
                  {
                    if ((bool)live_value == false)
                    {
                      strBuilder += string.Format("\n    \"{0}\" is FALSE.", refEntity.Name);
                    }
                  }
                }
              }
            }
            else
            {
              object live_logicValue = LiveDebugManager.Instance.GetPropertyLiveValue(conditionEntity, "m_bValue");
              if (live_logicValue != null)
              {
                if ((bool)live_logicValue == false)
                {
                  strBuilder += (string.Format("\n    \"{0}\" is FALSE.", conditionEntity.Name));
                }
              }
            }
          }
        }
      }
      return strBuilder;
    }

    /// <summary>
    /// Lists the role's actors followed by its waypoints, taken from their initial values and
    /// without removing duplicates. CreateCharmTooltipText uses the count and ShowCharmJumpList
    /// uses the entities.
    /// </summary>
    private static List<Entity> GetActorsAndWaypointsFromRole(Entity roleEntity, IDOMService domService)
    {
      List<Entity> listEntities = new List<Entity>();
      object obj = roleEntity.GetInitialPropertyValue("m_aActors");
      if (obj != null)
      {
        List<EntityReference> actorRefs = obj as List<EntityReference>;
        foreach (EntityReference entityRef in actorRefs)
        {
          if (!entityRef.IsNull)
          {
            listEntities.Add(domService.CurrentScene.FindEntity(entityRef.entityID));
          }
        }
      }

      obj = roleEntity.GetInitialPropertyValue("m_aWaypoints");
      if (obj != null)
      {
        List<EntityReference> waypointRefs = obj as List<EntityReference>;
        foreach (EntityReference entityRef in waypointRefs)
        {
          if (!entityRef.IsNull)
          {
            listEntities.Add(domService.CurrentScene.FindEntity(entityRef.entityID));
          }
        }
      }

      return listEntities;
    }

    /// <summary>
    /// Look for conditionals that are false, and then see if they have availible entities to jump to in gv
    /// </summary>
    private static void FindInGraphConditionRef(List<EntityReference> listConditionRefs, IDOMService domService)
    {
      // We want a list back, adding entitites which are false
      List<EntityReference> falseConditions = new List<EntityReference> { };

      // Follows the same traversal as GetConditionRefListString but collects references instead of
      // text, then navigates to them.
      foreach (EntityReference listConditionRef in listConditionRefs)
      {
        if (!listConditionRef.IsNull)
        {
          Entity conditionEntity = domService.CurrentScene.FindEntity(listConditionRef.entityID);
          if (conditionEntity != null)
          {
            if (conditionEntity.SupportsType("ZStateProxyEntity"))
            {
              object obj = conditionEntity.GetPropertyValue("m_rState");
              EntityReference eRef = (EntityReference)obj;
              if (eRef != null)
              {
                Entity refEntity = domService.CurrentScene.FindEntity(eRef.entityID);
                if (refEntity != null)
                {
                  object live_value = LiveDebugManager.Instance.GetPropertyLiveValue(refEntity, "m_bIsCurrent");
                  if (live_value != null)
                  {
                    if ((bool)live_value == false)
                    {
                      // For a proxy the state's reference is stored, so navigation lands on the
                      // state entity rather than on the proxy.
                      falseConditions.Add(eRef);
                    }
                  }
                }
              }
            }
            else
            {
              object live_logicValue = LiveDebugManager.Instance.GetPropertyLiveValue(conditionEntity, "m_bValue");
              if (live_logicValue != null)
              {
                if ((bool)live_logicValue == false)
                {
                  falseConditions.Add(listConditionRef);
                }
              }
            }
          }
        }
      }
      // An empty list still reaches the jump list, since only a count of one triggers direct
      // selection.
      FindAndSelectEntitiesInGraphView(falseConditions, domService);
    }
    #endregion Helper Functions
  }
}
