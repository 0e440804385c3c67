/*
 * Resolves data type ids to DynamicType objects through the resource database, caching each result
 * and recording every looked-up id in the caller's dependency set. The PropertyInfo overloads, the
 * CLR type lookup and the default value all go through the same id lookup, so they share one
 * cache.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;


namespace RENNOTIX.Tools.TypeSystem
{
    public class PropertyInfoHelper
    {
		private readonly Set<ResourceID> dynamicDependencies;
		private readonly Dictionary<ResourceID, DynamicType> dynamicTypes = new Dictionary<ResourceID, DynamicType>();
		
		public PropertyInfoHelper(Set<ResourceID> dynamicDependencies)
		{
			this.dynamicDependencies = dynamicDependencies;
		}

		public DynamicType GetDataDynamicType(ResourceID id)
        {
			DynamicType ret = null;
            // A cached null also returns here.
            if (dynamicTypes.TryGetValue(id, out ret))
			{
				return ret;
			}

			try {
				// The id is recorded before loading, so failed loads still count as dependencies.
				dynamicDependencies.Add(id);
				var stream = ResourceDatabase.Instance.LoadResource(id, ResourceDatabase.HighestPriority);
				if (stream != null)
				{
					try
					{
						ret = DynamicType.LoadTypeInfo(stream);
					}
					finally
					{
						stream.Dispose();
					}
				}
			} catch (XmlException)
			{}
			catch (FileNotFoundException)
            {}
            // A null from a missing stream, XmlException or FileNotFoundException is cached too,
            // so that id is not loaded again.
            dynamicTypes[id] = ret;
            return ret;
        }


        public DynamicType GetDataDynamicType(PropertyInfo propertyInfo)
        {
            return GetDataDynamicType(propertyInfo.DataTypeID);
        }

        public System.Type GetDataType(PropertyInfo propertyInfo)
        {
            var type = GetDataDynamicType(propertyInfo);
            if (type != null) return type.CLRType;
            return null;
        }

        public object GetDefaultValue(PropertyInfo propertyInfo)
        {
            return propertyInfo.GetDefaultValue (new DynamicType.TypeGetter (GetDataDynamicType));
        }
    }
}
