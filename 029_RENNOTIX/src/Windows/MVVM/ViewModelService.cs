/*
 * Routes named messages between view models through one process-wide instance. Handlers register
 * per message string, and SendMessage calls each of them with the message and its data. The
 * instance also exposes the InteractionService that composition supplies when it is built.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ActiproSoftware.Windows.Controls.Docking;

using RENNOTIX.ComponentModel.Composition;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Windows.MVVM;

namespace RENNOTIX.Windows.MVVM
{
    //
    // Service singleton.
    //
    public sealed class ViewModelService : Singleton<ViewModelService>
    {
        [System.ComponentModel.Composition.Import]
        InteractionService _interactionService;
        Dictionary<string, List<Action<string, object>>> _handlers;

        private ViewModelService()
        {
            CompositionHost.SatisfyImportsOnce(this);
            _handlers = new Dictionary<string, List<Action<string, object>>>();
        }

        public InteractionService InteractionService
        {
            get { return _interactionService; }
        }

        /// <summary>
        /// The same action may be registered more than once and is then called once per
        /// registration.
        /// </summary>
        public void RegisterMessageHandler(string message, Action<string, object> action)
        {
            List<Action<string, object>> list;
            if (!_handlers.TryGetValue(message, out list))
            {
                list = new List<Action<string, object>>();
                _handlers[message] = list;
            }
            list.Add(action);
        }

        /// <summary>
        /// Removes the first matching registration and throws ArgumentException when there is none.
        /// A message left with no handlers is dropped from the map.
        /// </summary>
        public void UnregisterMessageHandler(string message, Action<string, object> action)
        {
            List<Action<string, object>> list;
            if (!_handlers.TryGetValue(message, out list))
                throw new ArgumentException("Handler not registered!");

            int index = list.IndexOf(action);
            if (index == -1)
                throw new ArgumentException("Handler not registered!");

            list.RemoveAt(index);
            if (list.Count == 0)
                _handlers.Remove(message);
        }

        public void SendMessage(string message, object data)
        {
            List<Action<string, object>> list;
            if (!_handlers.TryGetValue(message, out list))
                return; // No handlers

            // Handlers run in registration order; a handler that registers or unregisters for the
            // same message during the call does not change the snapshot being enumerated.
            foreach (var action in list.ToArray())
                action(message, data);
        }
    }
}
