/*
 * Gives tests public access to the protected add, remove and apply operations of PropertyHolder
 * and to its non-default properties, each member forwarding to the matching internal call without
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.Repository.Core.UnitTesting
{
    /// <summary>
    /// FOR TESTING / DEBUGGING ONLY: a property holder that opens the internal property
    /// operations to tests.
    /// </summary>
    public abstract class TestablePropertyHolder : PropertyHolder
    {
        /// <summary>
        /// Every instance gets a new random ID, so two test holders never share one.
        /// </summary>
        protected TestablePropertyHolder() : base(Guid.NewGuid())
        {
        }

        public IEnumerable<IProperty> NonDefaultDataProperties
        {
            get { return NonDefaultProperties; }
        }

        public VoidResult<IEnumerable<IDataBackedProperty>> AddProperties(IEnumerable<IDataBackedProperty> properties, PropertyAddMode mode)
        {
            return AddProperties_Internal(properties, mode);
        }

        public VoidResult<IEnumerable<string>> RemoveProperties(IEnumerable<string> propertyNames)
        {
            return RemoveProperties_Internal(propertyNames);
        }

        public VoidResult ApplyProperties(PropertyHolder template)
        {
            return ApplyProperties_Internal(template);
        }
    }
}
