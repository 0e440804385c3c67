/*
 * Pairs one entity with a map from property names to Guid values made by a caller-supplied
 * generator.
 */
using RENNOTIX.Tools.Editor.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Editor.Services.Repository
{
    public class PropertyAssignment
    {
        public readonly Entity Entity;
        public readonly Dictionary<string, object> PropertyAssignments;

        public PropertyAssignment( Entity entity, IEnumerable<string> propertyNames, MultiplePropertyAssignMode assignMode, Func<Guid> generatorFunction)
        {
            G2Debug.AssertNotNull(entity);
            G2Debug.AssertNotNull(propertyNames);
            G2Debug.Require(propertyNames.Any());

            Entity = entity;

            // Called once even in INDIVIDUAL_VALUES mode, so three names take four generator
            // calls; duplicate names make ToDictionary throw.
            object value = generatorFunction();
            PropertyAssignments = propertyNames.ToDictionary( name => name, _ => assignMode == MultiplePropertyAssignMode.SAME_VALUE ? value : generatorFunction() );
        }
    }
}
