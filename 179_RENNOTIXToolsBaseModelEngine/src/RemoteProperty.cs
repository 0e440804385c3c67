/*
 * Keeps a local property in step with a property on a remote site through the RemoteCallManager
 * singleton. Register builds an instance and stores it in a static dictionary keyed by site name
 * plus remote property name. The constructor hooks the object's change event, registers two
 * remotely callable functions per property (one receives an incoming value, the other asks for the
 * current value to be sent), and then sends the current value once. Values received are written
 * back by reflection while a flag is set, so the resulting change event is not echoed back.
 * Unregister, with the same names, removes the functions and detaches the handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Connection;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;

namespace RENNOTIX.ToolsBase.Model.Engine
{
    public sealed class RemoteProperty
    {
        public static void Register(INotifyRemotePropertyChanged obj, object propertyOwner, string siteName, string remotePropertyName, string localPropertyName)
        {
            // Dictionary.Add throws if the same site and property pair is registered twice while
            // still in the dictionary.
            remoteProperties.Add(siteName + remotePropertyName,
                                 new RemoteProperty(obj, propertyOwner, siteName, remotePropertyName, localPropertyName));
        }

        public static void Unregister(string siteName, string propertyName)
        {
            // The indexer throws if the pair was never registered; the instance is detached before
            // its entry is removed.
            remoteProperties[siteName + propertyName].Unregister();
            remoteProperties.Remove(siteName + propertyName);
        }

        private readonly string remotePropertyName;
        private readonly INotifyRemotePropertyChanged objectRef;
        private readonly PropertyInfo propertyRef;
        private readonly object propertyOwner;
        private readonly string siteName;
        private readonly ScopeFlag updating = new ScopeFlag();

        private RemoteProperty(INotifyRemotePropertyChanged obj, object propertyOwner, string siteName, string remotePropertyName, string localPropertyName)
        {
            objectRef = obj;
            // The local property is looked up by name on the owner's runtime type, not on the
            // declared type.
            propertyRef = propertyOwner.GetType().GetProperty(localPropertyName);
            this.siteName = siteName;
            this.propertyOwner = propertyOwner;
            this.remotePropertyName = remotePropertyName;

            objectRef.RemotePropertyChanged += obj_PropertyChanged;

            // The lambdas handed to the singleton capture only this weak reference, so those
            // registrations alone do not keep the instance alive.
            var weakThis = new WeakReference(this);

            var func = new GenericDelegates.VoidFunc<object>(t =>
            {
                var weakObj = weakThis.Target as RemoteProperty;

                // A call is ignored if the instance has been collected or the caller is a site
                // other than this one.
                if (weakObj != null && RemoteCallManager.GetCallingSiteName() == weakObj.siteName)
                {
                    weakObj.OnRemotePropertyChanged(t);
                }
            });

            Singleton<RemoteCallManager>.Instance.RegisterFunction("OnRemotePropertyChanged_" + remotePropertyName, func,
                                                                   siteName,
                                                                   RemoteCallManager.CallThreadPolicy.UIThread);

            var func2 = new GenericDelegates.VoidFunc(() =>
            {
                var weakObj = weakThis.Target as RemoteProperty;
                G2Debug.Assert(weakObj != null);

                if (RemoteCallManager.GetCallingSiteName() == weakObj.siteName)
                {
                    weakObj.TransmitValue();
                }
            });

            Singleton<RemoteCallManager>.Instance.RegisterFunction("OnRemotePropertyNotify_" + remotePropertyName, func2,
                                                                   siteName,
                                                                   RemoteCallManager.CallThreadPolicy.UIThread);

            // Pushes the starting value so the remote side begins in step.
            TransmitValue();
        }

        private void Unregister()
        {
            Singleton<RemoteCallManager>.Instance.UnregisterFunction("OnRemotePropertyChanged_" + remotePropertyName,
                                                                     siteName);

            Singleton<RemoteCallManager>.Instance.UnregisterFunction("OnRemotePropertyNotify_" + remotePropertyName,
                                                                     siteName);


            objectRef.RemotePropertyChanged -= obj_PropertyChanged;
        }

        /// <summary>
        /// A dictionary for all RemoteProperties that have been created. The key is [siteName + propertyName].
        /// </summary>
        private static readonly Dictionary<string, RemoteProperty> remoteProperties = new Dictionary<string, RemoteProperty>();

        /// <summary>
        /// Skips changes raised while a received value is being written, and changes to any other
        /// property.
        /// </summary>
        private void obj_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!updating && e.PropertyName == remotePropertyName)
            {
                TransmitValue();
            }
        }

        private void OnRemotePropertyChanged(object value)
        {
            // The flag is on only for the duration of SetValue.
            using (updating.Set())
            {
                propertyRef.SetValue(propertyOwner, value, null);
            }
        }

        private void TransmitValue()
        {
            // Nothing is sent while the site is not registered; the value can still go out later
            // through the notify function.
            if (Singleton<RemoteCallManager>.Instance.IsSiteRegistered(siteName))
            {
                var val = propertyRef.GetValue(propertyOwner, null);
                G2Debug.Assert(val != null);

                Singleton<RemoteCallManager>.Instance.CallNoReturn(siteName, "OnRemotePropertyChanged_" + remotePropertyName, val);
            }
        }
    }
}
