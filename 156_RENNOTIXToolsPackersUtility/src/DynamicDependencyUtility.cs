/*
 * Collects resource IDs found during packing, kept in sorted ID order, each with a flag saying
 * whether its resource exists. The file-path overload converts the path through the resource
 * database and then defers to the ID overload.
 */
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Tools.Packers.Utility
{
  /// <summary>
  /// Maintains a sorted list of "dynamic dependencies" which need to be added as resource dependencies of the Packer's Output resource.
  /// </summary>
  public class DynamicDependencyUtility
  {
    public bool AddDynamicDependency( ResourceID resourceDependency, bool dependencyResourceExists )
    {
      if( resourceDependency.IsValid == false )
        return false;

      // A repeated ID keeps the flag from its first add and still returns true.
      if( dynamicDependencies.Keys.Contains( resourceDependency ) == false )
        dynamicDependencies.Add( resourceDependency, dependencyResourceExists );

      return true;
    }

    public bool AddDynamicDependency( string filePath, bool dependencyResourceExists )
    {
      ResourceID dependencyResourceId = Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID( filePath );
      return AddDynamicDependency( dependencyResourceId, dependencyResourceExists );
    }

    public IEnumerable<ResourceID> GetDynamicDependencies()
    {
      // Keys is a live view in sorted order, so adding while enumerating it throws.
      return dynamicDependencies.Keys;
    }

    private readonly SortedList<ResourceID, bool> dynamicDependencies = new SortedList<ResourceID, bool>();
  }
}
