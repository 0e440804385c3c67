/*
 * Defines metric templates as named lists of stat name and type pairs, and a singleton manager
 * that hands them out by name. The base template always starts with a LevelIndex stat, and the
 * spatial template extends that list. The manager keeps the known names and builds a fresh
 * template on each GetTemplate call, so callers may change the returned list freely.
 */
using System;
using System.Collections.Generic;

namespace Metrics
{
  public class MetricTemplateStat
  {
    public MetricTemplateStat(string name, string type)
    {
      Name = name;
      Type = type;
    }

    public string Name { get; set; }
    public string Type { get; set; }
  }

  public class MetricTemplate
  {
    public MetricTemplate()
    {
      Name = "Default";
      StatList = new List<MetricTemplateStat>();

      // Runs before any derived constructor body, so LevelIndex is always first, and a spatial
      // template ends with three stats.
      StatList.Add(new MetricTemplateStat("LevelIndex", "int32"));
    }

    public string Name { get; set; }
    public List<MetricTemplateStat> StatList { get; set; }
  }

  public class MetricTemplateSpatial :  MetricTemplate
  {
    public MetricTemplateSpatial()
    {
      Name = "Spatial";
      StatList.Add(new MetricTemplateStat("Position", "SVector3"));
      StatList.Add(new MetricTemplateStat("RoomID", "uint16"));
    }
  }

  /// <summary>
  /// Singleton class to provide unique access to the MetricsTemplate's
  /// </summary>
  public class MetricTemplateManager
  {

    //The following is an implementation of the "Initialization On Demand Holder" singleton pattern
    private class InternalInstance
    {
      static InternalInstance() { }
      internal static readonly MetricTemplateManager Instance = new MetricTemplateManager();
    }

    public static MetricTemplateManager Instance
    {
      get { return InternalInstance.Instance; }
    }

    private List<String> templateNames;
    public MetricTemplateManager()
    {
      templateNames = new List<String>();

      templateNames.AddRange(new String[]
      {
        "Default",
        "Spatial"
      }
      );
    }

    public String[] GetTemplateNames()
    {
      return templateNames.ToArray();
    }

    /// <summary>
    /// Matching is case-sensitive, so any other name, such as "spatial", yields the default
    /// template.
    /// </summary>
    public MetricTemplate GetTemplate(string name)
    {
      if ( name == "Default" )
        return new MetricTemplate();
      if ( name == "Spatial" )
        return new MetricTemplateSpatial();

      return new MetricTemplate();      
    }    
  }
}
