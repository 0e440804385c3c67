using System;
using System.Collections.Generic;
using System.ComponentModel;

using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Base.Model.EntityValidation;
using RENNOTIX.Base.Model.Progress;

namespace RENNOTIX.Apps.Editor.Model.Errors
{
    /// <summary>
    /// Provides a central location for error messages to be held and interpreted.
    /// </summary>
    public sealed class ErrorManager : DisposableSingleton<ErrorManager>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorManager"/> class.
        /// </summary>
        /// <param name="domService">DOM service giving access to the current scene.</param>
        public ErrorManager(IDOMService domService)
        {
            // Validation errors join the aggregate list once here and are only cleared and
            // refilled later, so observers of List keep one stable source for them.
            list.AddList(entityValidationErrors);
            this.domService = domService;
            // Validation runs on every main scene load, replacing the previous results.
            domService.MainSceneLoaded += OnMainSceneChanged;

            // Built before AddNavigation, which asserts the type is not yet registered;
            // constructing a second ErrorManager would trip that assert.
            entityNavigation = new EntityNavigation(domService);
            // The registration uses EntityNavigation.Instance, not the local field, so it relies
            // on the singleton base exposing the instance just constructed above; swapping these
            // two lines would register before the navigator exists.
            AddNavigation(typeof(EntityOrigin), EntityNavigation.Instance);
        }

        /// <summary>
        /// Goes to the specified place in the editor that is described by <paramref name="origin"/>.
        /// </summary>
        /// <param name="origin">Describes a place in the editor to navigate to.</param>
        public void GoTo(IErrorMessageOrigin origin)
        {
            IErrorMessageNavigation result;

            // Lookup is by the exact runtime type, so a subclass of a registered origin type finds
            // no navigator and the call does nothing.
            if (navigators.TryGetValue(origin.GetType(), out result))
            {
                result.GoTo(origin);
            }
        }

        /// <summary>
        /// Returns a value indicating whether it is possible to navigate to a particular location in the editor.
        /// </summary>
        /// <param name="origin">Information that describes a place in the editor that could be navigated to.</param>
        /// <returns>True if it is possible to navigate to the described location, false otherwise.</returns>
        public bool CanGoTo(IErrorMessageOrigin origin)
        {
            // Same exact-type match as GoTo, so this returns true exactly when GoTo would
            // dispatch.
            return navigators.ContainsKey(origin.GetType());
        }

        /// <summary>
        /// Creates a local list for errors for somewhere else in the editor to hold.
        /// </summary>
        /// <returns>A collection that can be hold error messages.</returns>
        public ICollection<ErrorMessage> CreateLocalList()
        {
            BindingList<ErrorMessage> localList = new BindingList<ErrorMessage>();
            list.AddList(localList);
            return localList;
        }

        /// <summary>
        /// Destroys a local list of errors that was previously created with <see cref="CreateLocalList"/>.
        /// </summary>
        /// <param name="localList">The list of errors to destroy.</param>
        public void DestroyLocalList(ICollection<ErrorMessage> localList)
        {
            // Only lists made by CreateLocalList may be passed; any other collection type makes
            // this cast throw.
            list.RemoveList((BindingList<ErrorMessage>)localList);
        }

        /// <summary>
        /// Notifies the <see cref="ErrorManager"/> about an error that needs to be reported to the user, but is not being handled by a dialog.
        /// This method raises <see cref="NonModalNotificationReceived"/> and logs warnings/errors to the TraceSink.
        /// </summary>
        /// <param name="severity">The severity of the message.</param>
        /// <param name="subject">The subject associated with the error (e.g. its file name).</param>
        /// <param name="description">The description of the error/warning.</param>
        public void NonModalEventNotification(Severity severity, string subject, string description)
        {
            ErrorMessage msg = new ErrorMessage(description, new StringOrigin(subject), severity);
            NonModalEventNotification(msg);
        }

        /// <summary>
        /// Notifies the <see cref="ErrorManager"/> about an error that needs to be reported to the user, but is not being handled by a dialog.
        /// This method raises <see cref="NonModalNotificationReceived"/> and logs warnings/errors to the TraceSink.
        /// </summary>
        /// <param name="msg">The error message to notify the error manager about.</param>
        public void NonModalEventNotification(ErrorMessage msg)
        {
            // Information is neither raised nor logged; only Error and Warning reach
            // listeners and the trace.
            switch (msg.Severity)
            {
                case Severity.Error:
                    RaiseNonModalNotificationReceived(msg);
                    TraceSink.TraceError("Editor", "[{0}] {1}", msg.SubjectName, msg.Description);
                    break;

                case Severity.Warning:
                    RaiseNonModalNotificationReceived(msg);
                    TraceSink.TraceWarning("Editor", "[{0}] {1}", msg.SubjectName, msg.Description);
                    break;
            }
        }

        /// <summary>
        /// A notification event that is raised whenever a non-modal error message notification occurs that needs to be surfaced to the user's attention.
        /// </summary>
        public event NonModalNotificationReceivedHandler NonModalNotificationReceived;

        /// <summary>
        /// Adds a new type of error message that this <see cref="ErrorManager"/> can help navigate to. 
        /// </summary>
        /// <param name="type">The type of error message that can be navigated to.</param>
        /// <param name="navigation">Describes how to go to locations in the editor described by the specified error message type.</param>
        public void AddNavigation(Type type, IErrorMessageNavigation navigation)
        {
            // Duplicate registration is only asserted in debug builds; Dictionary.Add still throws
            // ArgumentException for a repeated key.
            G2Debug.Assert(!navigators.ContainsKey(type));
            navigators.Add(type, navigation);
        }

        /// <summary>
        /// Removes all instances of a navigator that was previously added.
        /// </summary>
        /// <param name="navigation">The navigator to remove.</param>
        public void RemoveNavigation(IErrorMessageNavigation navigation)
        {
            // Keys are collected first because removing from a Dictionary while enumerating it
            // throws.
            List<Type> removeKeys = new List<Type>();

            foreach (KeyValuePair<Type, IErrorMessageNavigation> pair in navigators)
            {
                if (pair.Value == navigation)
                {
                    removeKeys.Add(pair.Key);
                }
            }

            foreach (Type type in removeKeys)
            {
                navigators.Remove(type);
            }
        }

        /// <summary>
        /// Validates the currently loaded scene.
        /// </summary>
        public void ValidateScene()
        {
            ValidateScene(domService.CurrentScene.EntityData, domService.CurrentSceneResourceID);
        }

        /// <summary>
        /// Gets a collection of error messages that are being held by this <see cref="ErrorManager"/>.
        /// </summary>
        public IErrorMessageCollection List
        {
            get
            {
                return list;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches the validation list from the aggregate before the navigator is
                // released, mirroring the constructor.
                list.RemoveList(entityValidationErrors);
                navigators.Clear();
                DisposableUtil.DisposeAndNull(ref entityNavigation);
            }
        }

        private void OnMainSceneChanged(string fileName, bool inRecoveryMode)
        {
            IEntityDocument document = domService.CurrentDocument;
            Tools.Editor.Model.Scene scene = (document != null) ? document.SceneEntity : null;

            // An empty scene is skipped, so errors from a previously loaded scene stay in the list
            // until a non-empty scene is validated.
            if ((scene != null) && (scene.HasChildren))
            {
                ValidateScene(scene.EntityData, document.MainResource);
            }
        }

        private void ValidateScene(EntitySceneData sceneData, ResourceID sceneResourceID)
        {
            // A single-step phase, so progress reports only start and finish.
            using (Progress.Phase phase = Progress.Start("Validating scene", 0, 1))
            {
                GetEntityTypesDelegate loader =
                    new GetEntityTypesDelegate(Tools.Editor.Model.EntityTypeManager.Instance.LoadEntityTypes);

                // Cleared before the run so results from an earlier validation never mix with the
                // new ones.
                entityValidationErrors.Clear();

                ValidationRunner runner
                    = new ValidationRunner(
                        sceneData,
                        sceneResourceID,
                        RuleDatabase.EditTimeRules,
                        loader, Tools.Editor.Model.TypeInfoManager.GetDynamicType);

                // Errors are written into entityValidationErrors, which the aggregate List already
                // shows; the return value is not used.
                runner.IsValid(new CollectionErrorMessageContext(
                    this.entityValidationErrors, new EntityOrigin(sceneData)));
            }
        }

        private void RaiseNonModalNotificationReceived(ErrorMessage msg)
        {
            // Guards against raising with no subscribers, which would throw
            // NullReferenceException.
            if (NonModalNotificationReceived != null)
            {
                NonModalNotificationReceived(msg);
            }
        }

        private readonly BindingList<ErrorMessage> entityValidationErrors = new BindingList<ErrorMessage>();
        private readonly Dictionary<Type, IErrorMessageNavigation> navigators = new Dictionary<Type, IErrorMessageNavigation>();
        private readonly ErrorMessageCollection list = new ErrorMessageCollection();
        private readonly IDOMService domService;

        private EntityNavigation entityNavigation;
    }
}
