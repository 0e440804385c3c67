/*
 * Name-keyed access to option values, their types and attributes; in ExposedUserOptions,
 * assignments reach the owning objects only when Commit runs.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Editor.Services;

namespace RENNOTIX.Apps.Editor.Model.UserOptions {
    public interface IPropertyValueCache {
        object this[string propertyName] { get; set; }
        IEnumerable<string> PropertyNames { get; }
        Type GetPropertyType(String propertyName);
        IEnumerable<Attribute> GetPropertyAttributes(String propertyName);
        void Commit();
    }
}
