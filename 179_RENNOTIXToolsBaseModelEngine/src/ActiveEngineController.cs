/*
 * ActiveEngineController drives the engine hosted on this machine, reached through a fixed
 * localhost connection. Editor requests go to the engine as fire-and-forget remote calls.
 * RegisterFunctions binds the names the engine calls back, such as picking, commands, property
 * changes, drops and type-in, to handlers that mostly re-raise them as events. The edit mode and
 * the owner's manipulator entity type are kept in step in both directions through the manipulator
 * provider. Commands the engine opens are counted so that a disconnect can cancel them.
 * RegisterFunctions must run before SetEngineWindowHandle, UnregisterFunctions or a disconnect,
 * because each of these dereferences engineHost.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.GenericDelegates;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.LiveDebug;

namespace RENNOTIX.ToolsBase.Model.Engine
{
    public sealed class ActiveEngineController : EngineController, IActiveEngineController
    {
        /// <summary>
        /// One shared connection description passed to the base constructor: the active engine's
        /// name as id, the default server port, and localhost.
        /// </summary>
        private static readonly PassiveEngineInfo activeEngineInfo = new PassiveEngineInfo {
            id   = EngineConnectionController.ActiveEngineName,
            port = EngineConnectionController.DefaultServerPort,
            addr = "localhost"
        };

        /// <summary>
        /// Raised after the engine's property changes have opened a command and pushed an engine
        /// operation.
        /// </summary>
        public event RelatedPropertyChangesHandler PropertyChangesBeginning;

        /// <summary>
        /// Raised after property changes end and also after they are cancelled, so subscribers
        /// cannot tell the two apart from this event alone.
        /// </summary>
        public event RelatedPropertyChangesHandler PropertyChangesEnded;

        public event ResourceManagerFinishedLoadingHandler ResourceManagerFinishedLoading;

        public event System.Action EditModeChanged;

        /// <summary>
        /// Raised both for drags passed in from the engine panel and for drop data the engine sends
        /// back through DropDataReady.
        /// </summary>
        public event DragEventHandler DragDrop;

        public event SetTypeInValuesCalledHandler SetTypeInValuesCalled;

        public event SetTypeInOffsetCalledHandler SetTypeInOffsetCalled;

        public event ResourcePickHandler ResourcePicked;

        public event GBufferPickHandler GBufferPicked;

        /// <summary>
        /// Subscribes to connection changes and routes the owner's ManipulatorEntityType property
        /// changes to OnManipulatorEntityTypeChanged, which turns a chosen manipulator type back
        /// into an edit mode.
        /// </summary>
        internal ActiveEngineController(EngineControllerList ownerEngineList)
            : base(ownerEngineList, activeEngineInfo)
        {
            Connection.EngineConnectionChanged += Connection_EngineConnectionChanged;
            this.changeHandlerList.Add(Owner, "ManipulatorEntityType", OnManipulatorEntityTypeChanged);
        }

        /// <summary>
        /// Wraps the engine's window handle, which is assigned in SetEngineWindowHandle and
        /// released on disconnect; RegisterFunctions checks it for a nonzero handle.
        /// </summary>
        private readonly NativeWindow engineWindow = new NativeWindow();
        private readonly PropertyChangeHandlerList changeHandlerList = new PropertyChangeHandlerList();

        /// <summary>
        /// Number of commands the engine has opened through BeginCommand or BeginPropertyChanges
        /// and not yet ended or cancelled; a disconnect cancels that many.
        /// </summary>
        private int openCommandCount = 0;
        /// <summary>
        /// Stays null until the edit mode first changes, so SetEditModeToPrevious does nothing
        /// before then.
        /// </summary>
        private EditMode? previousEditMode = null;
        private EditMode editMode = EditMode.Manipulate;
        private IManipulatorProvider manipulatorProvider = null;
        private IEngineHost engineHost;


        /// <summary>
        /// Gets or sets the edit mode.
        /// </summary>
        public EditMode EditMode
        {
            get
            {
                return this.editMode;
            }
            set
            {
                // Assigning the current mode does nothing: previousEditMode is left as is and no
                // event fires.
                if (this.editMode != value)
                {
                    this.previousEditMode = this.editMode;
                    // The new mode is stored before the update because the provider reads editMode
                    // to choose the types, and the resulting manipulator type change can come back
                    // through OnManipulatorEntityTypeChanged to set EditMode again; the equality
                    // check above stops that when the modes already match.
                    this.editMode = value;
                    this.UpdateManipulatorEntityType();

                    if (EditModeChanged != null)
                        EditModeChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the manipulator provider.
        /// </summary>
        public IManipulatorProvider ManipulatorProvider
        {
            get { return this.manipulatorProvider; }
            set
            {
                this.manipulatorProvider = value;
                // Replacing the provider refreshes the available manipulator types at once, since
                // every provider query depends on it.
                this.UpdateManipulatorEntityType();
            }
        }

        public override bool IsActive
        {
            get { return true; }
        }

        public NativeWindow Window
        {
            get { return this.engineWindow; }
        }

        public void SetTypeInOffset(bool offsetMode)
        {
            // The remote calls below go to the engine by name and do not wait for a return value.
            this.Connection.CallNoReturn("SetTypeInOffset", offsetMode);
        }

        public void SetTypeInValue(uint n, float v)
        {
            this.Connection.CallNoReturn("SetTypeInValue", n, v);
        }

        public void StartSoundRecording(string path)
        {
            this.Connection.CallNoReturn("StartSoundRecording", path);
        }

        public void StopSoundRecording()
        {
            this.Connection.CallNoReturn("StopSoundRecording");
        }

        public void PreviewAudioEvent(ResourceID id)
        {
            this.Connection.CallNoReturn("PreviewAudioEvent", id);
        }

        public void StopPreviewAudioEvent()
        {
            this.Connection.CallNoReturn("StopPreviewAudioEvent");
        }

        /// <summary>
        /// Get a batch of recent events from the event history.
        /// Requests older events by passing a positive <paramref name="start"/> value.
        /// Requests newer events by passing a negative <paramref name="start"/> value.
        /// The absolute value of <paramref name="start"/> is the maximum index between
        /// the oldest and newest events.
        /// </summary>
        /// <param name="start">Specifies which group of events to get, and the time window of returned events.</param>
        /// <param name="range">The number of events to get.</param>
        /// <param name="completeHandler">The callback to call with the events once the request is fulfilled.
        /// The only result value will be an array of event history items.</param>
        public bool GetEventHistory(
            int start,
            int range,
            Tools.Connection.RemoteCallManager.RemoteCallCompleteHandler completeHandler)
        {
            // Starts the remote call and returns BeginCallIgnoreErrors's result immediately; the
            // events arrive later through completeHandler.
            return this.Connection.BeginCallIgnoreErrors("GetEventHistory", completeHandler, start, range);
        }

        /// <summary>
        /// Sets the player's inventory.  The inventory string
        /// should be value like "item=1,item2=4,item3=0"
        /// </summary>
        /// <param name="inventory">Mapping of items to their count.</param>
        public void SetInventory(string inventory)
        {
            this.Connection.CallNoReturn("SetInventory", inventory);
        }

        public void SetStashPointOverload(Guid stashpointId, string contentId)
        {
            this.Connection.CallNoReturn("SetStashpointOverload", stashpointId, contentId);
        }

        public void EnableEntranceExclusively(Guid entranceId)
        {
            this.Connection.CallNoReturn("EnableEntranceExclusively", entranceId);
        }

        public void EnableAllEntrances()
        {
            this.Connection.CallNoReturn("EnableAllEntrances");
        }

        public void InsertIntoContractCache(Guid contractId, string serializedContract)
        {
            // Asserts that the serialized contract has a value; the Guid is sent as its string
            // form, matching RemoveFromContractCache.
            G2Debug.AssertHasValue(serializedContract);

            this.Connection.CallNoReturn("InsertIntoContractCache", contractId.ToString(), serializedContract);
        }

        public void RemoveFromContractCache(Guid contractId)
        {
            this.Connection.CallNoReturn("RemoveFromContractCache", contractId.ToString());
        }

        public override void RegisterFunctions(IEngineHost newEngineHost)
        {
            engineHost = newEngineHost;
            // The host gets this controller only when a window handle is already assigned;
            // otherwise it stays null until SetEngineWindowHandle.
            newEngineHost.Engine = (this.engineWindow.Handle != IntPtr.Zero) ? this : null;

            // Each call binds a name the engine invokes to a handler, and the cast fixes the
            // parameter types. Every name here is removed again in UnregisterFunctions.
            this.Connection.RegisterFunction("TryMakeModifiable", (VoidFunc<List<ScopedER64>>)this.Scene.OnTryMakeModifiable);
            this.Connection.RegisterFunction("TryEnsureCanManipulate", (VoidFunc<List<ScopedER64>>)this.OnTryEnsureCanManipulate);
            this.Connection.RegisterFunction("QueryCanManipulate", (RENNOTIX.Tools.G2Utility.GenericDelegates.Func<bool, List<ScopedER64>>)this.OnQueryCanManipulate);
            this.Connection.RegisterFunction("ObjectPicked", (VoidFunc<List<List<ScopedER64>>, int>)this.Selection.HandleObjectPicked);
            this.Connection.RegisterFunction("ResourcePicked", (VoidFunc<string>)this.HandleResourcePicked);
            this.Connection.RegisterFunction("GBufferPicked", (VoidFunc<GBufferSample>)this.HandleGBufferPicked);
            this.Connection.RegisterFunction("CloneSelection", (VoidFunc<bool>)this.Selection.HandleCloneSelection);
            this.Connection.RegisterFunction("SetEntityProperty", (VoidFunc<ScopedER64, string, object>)this.Scene.HandleSetEntityProperty);
            this.Connection.RegisterFunction("BeginCommand", (VoidFunc<string, uint>)this.HandleBeginCommand);
            this.Connection.RegisterFunction("EndCommand", (VoidFunc)this.HandleEndCommand);
            this.Connection.RegisterFunction("BeginPropertyChanges", (VoidFunc<string>)this.HandleBeginPropertyChanges);
            this.Connection.RegisterFunction("EndPropertyChanges", (VoidFunc)this.HandleEndPropertyChanges);
            this.Connection.RegisterFunction("CancelPropertyChanges", (VoidFunc)this.HandleCancelPropertyChanges);
            this.Connection.RegisterFunction("DropDataReady", (VoidFunc<int, int, string>)this.HandleDropDataReady);
            this.Connection.RegisterFunction("SetDefaultCameraTransformation", (VoidFunc<object>)this.Camera.HandleSetDefaultCameraTransformation);
            this.Connection.RegisterFunction("SetEditModeToPrevious", (System.Action)this.HandleSetEditModeToPrevious);
            this.Connection.RegisterFunction("ResourceManagerFinishedLoading", (VoidFunc)this.HandleResourceManagerFinishedLoading);
            this.Connection.RegisterFunction("SetTypeInValues", (VoidFunc<bool, Vector3>)this.HandleSetTypeInValues);
            this.Connection.RegisterFunction("SetTypeInOffset", (VoidFunc<bool>)this.HandleSetTypeInOffset);
            // Base registration runs after the handlers above and is given null rather than the
            // host.
            base.RegisterFunctions(null);
        }

        public override void UnregisterFunctions()
        {
            // Clears the host's engine before dropping the host, so the host is left with no
            // engine reference.
            this.engineHost.Engine = null;
            this.engineHost = null;

            this.Connection.UnregisterFunction("TryMakeModifiable");
            this.Connection.UnregisterFunction("TryEnsureCanManipulate");
            this.Connection.UnregisterFunction("QueryCanManipulate");
            this.Connection.UnregisterFunction("ObjectPicked");
            this.Connection.UnregisterFunction("ResourcePicked");
            this.Connection.UnregisterFunction("GBufferPicked");
            this.Connection.UnregisterFunction("CloneSelection");
            this.Connection.UnregisterFunction("SetEntityProperty");
            this.Connection.UnregisterFunction("BeginCommand");
            this.Connection.UnregisterFunction("EndCommand");
            this.Connection.UnregisterFunction("BeginPropertyChanges");
            this.Connection.UnregisterFunction("EndPropertyChanges");
            this.Connection.UnregisterFunction("CancelPropertyChanges");
            this.Connection.UnregisterFunction("DropDataReady");
            this.Connection.UnregisterFunction("SetDefaultCameraTransformation");
            this.Connection.UnregisterFunction("SetEditModeToPrevious");
            this.Connection.UnregisterFunction("ResourceManagerFinishedLoading");
            this.Connection.UnregisterFunction("SetTypeInValues");
            this.Connection.UnregisterFunction("SetTypeInOffset");
            base.UnregisterFunctions();
        }

        internal IEnumerable<ResourceID> GetManipulatorEntityTypesFromSelection(IEnumerable<EntityReference> selected)
        {
            // With no provider, a single empty id is returned, so the First() call in
            // UpdateManipulatorEntityType still has an item, and OnManipulatorEntityTypeChanged
            // skips it.
            if (this.manipulatorProvider == null)
                return new ResourceID[] { ResourceID.Empty };

            return this.manipulatorProvider.GetManipulatorEntityTypesFromSelection(selected, editMode);
        }

        internal bool SupportsSelectionChange(ResourceID manipulatorEntityType)
        {
            // No provider means selection changes are never reported as supported.
            if (this.manipulatorProvider == null)
                return false;

            return this.manipulatorProvider.SupportsSelectionChange(manipulatorEntityType);
        }

        private EditMode GetEditModeFromManipulatorEntityType(ResourceID manipulatorEntityType)
        {
            // Falls back to Manipulate when no provider is set.
            if (this.manipulatorProvider == null)
                return EditMode.Manipulate;

            return this.manipulatorProvider.GetEditModeFromManipulatorEntityType(manipulatorEntityType);
        }

        public void HandleDragDropFromEnginePanel(DragEventArgs args)
        {
            if (DragDrop != null)
                DragDrop(this, args);
        }

        public void CycleManipulators()
        {
            // Moves to the next available type and wraps around. For example, with three types and
            // the current one at index 2, (2 + 1) % 3 = 0 picks the first.
            int index = EnumerableUtil.IndexOf(this.Owner.AvailableManipulatorEntityTypes, this.Owner.ManipulatorEntityType);
            this.Owner.ManipulatorEntityType = this.Owner.AvailableManipulatorEntityTypes.ElementAt(
                (index + 1) % this.Owner.AvailableManipulatorEntityTypes.Count());
        }

        public void UpdateManipulatorEntityType()
        {
            // The provider's types depend on both the current selection and editMode. The first
            // type becomes current, so the sequence must hold at least one item.
            var types = this.GetManipulatorEntityTypesFromSelection(this.Selection.CurrentSelection);
            this.Owner.AvailableManipulatorEntityTypes = types;
            this.Owner.ManipulatorEntityType = types.First();
        }
        
        internal override void SetupWindow()
        {
            // Sends the host's window handle as a 64-bit integer, or 0 when no host is registered,
            // and reports errors from the call.
            this.Connection.CallWithErrors(
                "SetupWindow",
                this.engineHost == null ? 0 : this.engineHost.Handle.ToInt64());
        }

        internal override void SetEngineWindowHandle(IntPtr windowHandle)
        {
            // Asserts a nonzero handle, wraps it, then makes this controller the host's engine.
            G2Debug.Assert(windowHandle != IntPtr.Zero);

            this.engineWindow.AssignHandle(windowHandle);
            this.engineHost.Engine = this;
        }

        private void OnTryEnsureCanManipulate(List<ScopedER64> entityReferences)
        {
            // The engine's 64-bit scoped references are mapped to entity references and checked
            // against the owner's current manipulator type. The provider is used without a null
            // check, so it must be set.
            this.ManipulatorProvider.TryEnsureCanManipulate(
                this.Owner.ManipulatorEntityType,
                this.MapEntityReferences64(entityReferences));
        }

        private bool OnQueryCanManipulate(List<ScopedER64> entityReferences)
        {
            return this.ManipulatorProvider.QueryCanManipulate(
                this.Owner.ManipulatorEntityType,
                this.MapEntityReferences64(entityReferences));
        }

        private void HandleResourcePicked(string id)
        {
            if (this.ResourcePicked != null)
            {
                // The string id is converted to a ResourceID only when someone is subscribed.
                ResourceID idStruct = new ResourceID(id);
                this.ResourcePicked(idStruct);
            }
        }

        private void HandleGBufferPicked(GBufferSample sample)
        {
            if (this.GBufferPicked != null)
            {
                this.GBufferPicked(sample);
            }
        }

        private void HandleSetEditModeToPrevious()
        {
            // Setting EditMode records the mode being left, so calling this twice in a row toggles
            // between the last two modes.
            if (this.previousEditMode != null)
                this.EditMode = (EditMode)this.previousEditMode;
        }

        private void HandleBeginCommand(string description, uint id)
        {
            // Counts the command before opening it, so a disconnect can cancel it.
            this.openCommandCount += 1;
            CommandManager.BeginCommand(description, id);
        }

        private void HandleEndCommand()
        {
            uint id;
            // EndNonEmptyCommand yields an id. A nonzero id is sent back to the engine through
            // CommandComplete; a zero id sends nothing.
            CommandManager.EndNonEmptyCommand(out id);
            this.openCommandCount -= 1;
            if (id != 0)
                this.Connection.CallNoReturn("CommandComplete", id);
        }

        private void OnBeginPropertyChanges(string description)
        {
            // Opens a command with only a description and pushes an engine operation. End and
            // Cancel each close one command and pop one operation, so every Begin needs exactly
            // one End or Cancel.
            this.openCommandCount += 1;
            CommandManager.BeginCommand(description);
            CurrentOperations.PushEngineOperation(description);
			
			if (this.PropertyChangesBeginning != null)
                this.PropertyChangesBeginning();
        }

        private void OnEndPropertyChanges()
        {
            CommandManager.EndNonEmptyCommand();
            this.openCommandCount -= 1;
            CurrentOperations.PopEngineOperation();

            if (this.PropertyChangesEnded != null)
                this.PropertyChangesEnded();
        }

        private void OnCancelPropertyChanges()
        {
            // Discards the command instead of ending it, but otherwise unwinds the same as
            // OnEndPropertyChanges and raises the same event.
            CommandManager.CancelCommand();
            this.openCommandCount -= 1;
            CurrentOperations.PopEngineOperation();

            if (this.PropertyChangesEnded != null)
                this.PropertyChangesEnded();
        }

        /// <summary>
        /// These three wrappers are what RegisterFunctions binds for the engine's property change
        /// calls.
        /// </summary>
        private void HandleBeginPropertyChanges(string description)
        {
            this.OnBeginPropertyChanges(description);
        }

        private void HandleEndPropertyChanges()
        {
            this.OnEndPropertyChanges();
        }

        private void HandleCancelPropertyChanges()
        {
            this.OnCancelPropertyChanges();
        }

        private void HandleDropDataReady(int x, int y, string dropData)
        {
            if (this.DragDrop != null)
            {
                // mock a drop event with one item: the drop data.
                DataObject dataObject = new DataObject();
                // The engine sends the drop payload as an XML string; it is deserialized into an
                // object and becomes the only data in the mocked drop.
                var data = G2XmlSerializer.DefaultInstance.DeserializeFromString<object>(dropData);
                dataObject.SetData(data);

                // The drop is built with key state 0 at the engine's x and y, allows all effects,
                // and requests Copy.
                var dropEvent = new DragEventArgs(dataObject, 0, x, y,
                    DragDropEffects.All, DragDropEffects.Copy);
                DragDrop(this, dropEvent);
            }
        }

        private void HandleResourceManagerFinishedLoading()
        {
            if (ResourceManagerFinishedLoading != null)
                ResourceManagerFinishedLoading();
        }

        private void HandleSetTypeInValues(bool indeterminate, Vector3 values)
        {
            if (SetTypeInValuesCalled != null)
                SetTypeInValuesCalled(indeterminate, values);
        }

        private void HandleSetTypeInOffset(bool offset)
        {
            if (SetTypeInOffsetCalled != null)
                SetTypeInOffsetCalled(offset);
        }

        private void Connection_EngineConnectionChanged(EngineController engine, EngineConnectionStatus connectionStatus)
        {
            // Only this controller's own connection is expected to raise this.
            G2Debug.Assert(engine == this);
            if (connectionStatus == EngineConnectionStatus.NotConnected)
            {
                // Detaches the host from the engine and releases the wrapped window before the
                // open commands are cleaned up.
                this.engineHost.Engine = null;
                this.engineWindow.ReleaseHandle();

                // Cancels one command per open count and then resets it. For example, if the
                // engine disconnects with two open commands, CancelCommand runs twice and the
                // count returns to 0.
                for (int commandIndex = 0; commandIndex < this.openCommandCount; commandIndex++)
                    CommandManager.CancelCommand();
                this.openCommandCount = 0;

                Singleton<LiveDebugManager>.Instance.DisconnectEngine();
            }
            if (connectionStatus == EngineConnectionStatus.Connected)
            {
                // The live debug manager is attached to this engine on connect and detached on
                // disconnect.
                Singleton<LiveDebugManager>.Instance.ConnectEngine(this);
            }
        }

        private void OnManipulatorEntityTypeChanged(object src, PropertyChangedEventArgs args)
        {
            G2Debug.Assert(args.PropertyName == "ManipulatorEntityType");
            // A null or empty type is ignored, such as the empty id used when no provider is set,
            // so the edit mode is left unchanged.
            if (this.Owner.ManipulatorEntityType.IsNullOrEmpty() == false)
            {
                EditMode newEditMode = this.GetEditModeFromManipulatorEntityType(this.Owner.ManipulatorEntityType);
                this.EditMode = newEditMode;
            }
        }
    }
}
