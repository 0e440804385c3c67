/*
 * Declares a property that notifies changes, clones itself and returns a typed clone.
 */
using System;
using System.ComponentModel;

namespace RENNOTIX.Tools.Repository.Core {
public interface IDataBackedProperty : IProperty, INotifyPropertyChanged, ICloneable {
    IDataBackedProperty CloneTyped();
}
}
