using RENNOTIX.Tools.G2Utility;
using System;
using System.ComponentModel;

namespace RENNOTIX.ToolsBase.Model.Engine
{
    /// <summary>
    /// Contains flags which control remote property behavior.
    /// </summary>
    [Flags]
    enum EngineRemotePropertyFlags
    {
        /// <summary>
        /// Flag values must stay powers of two so they can be combined.
        /// </summary>
        ActiveEngineOnly = 1
    }

    /// <summary>
    /// Lets remote properties ask their host to raise PropertyChanged for a named property.
    /// </summary>
    interface IEngineRemotePropertyHost : INotifyPropertyChanged
    {
        void RaisePropertyChanged(string propertyName);
    }
}
