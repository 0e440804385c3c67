/*
 * Describes a value that can be read, set, written through ForceValue, and watched via
 * ValueChanged or PropertyChanged.
 */
using System;
using RENNOTIX.Tools.G2Utility;
using System.ComponentModel;
using RENNOTIX.ToolsBase.Model.EngineInterface;

namespace RENNOTIX.Editor.Services
{
    public interface IRemoteProperty<T> : INotifyPropertyChanged
    {
        T Value { get; set; }
        T ForceValue { set; }

        event EventHandler ValueChanged;
    }
}
