/*
 * Keeps the current scene issues in two parallel collections: an observable one exposed through
 * Issues, and a hash set used for fast set differences. Every add or remove is applied to both.
 * Synchronize replaces either the whole issue set or only the issues of the given entities with a
 * new set. Remove and Clear drop issues, and the remaining members query affected entities and
 * counts by severity.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;

namespace RENNOTIX.Tools.Editor.Model.Issues
{
  public class SceneIssues
  {
    /// <summary>
    /// With entities given, only issues from those entities are compared. For example, current
    /// {a(e1), b(e2)}, new {a(e1), c(e1), d(e3)} and entities {e1} removes nothing, adds c, and
    /// leaves b and d alone. When the current list is empty, all of newIssues is added as is.
    /// </summary>
    public void Synchronize (HashSet<SceneIssue> newIssues, ISet<Entity> entities = null)
    {
      ICollection<SceneIssue> toAdd;
      
      if (!issues.IsEmpty ())
      {
        ICollection<SceneIssue> toRemove;
        
        if (entities != null)
        {
          toRemove = Filter (entities).Except (newIssues).ToList ();
          toAdd = Filter (newIssues, entities).Except (issues).ToList ();
        }
        else
        {
          toRemove = issuesHashed.Except (newIssues).ToList ();
          toAdd = newIssues.Except (issuesHashed).ToList ();
        }
        
        issuesHashed.ExceptWith (toRemove);
        issues.RemoveRange (toRemove);
      }
      else
      {
        toAdd = newIssues;
      }
      
      issuesHashed.UnionWith (toAdd);
      issues.AddRange (toAdd);
      
      if (entities == null)
      {
        Issues.ResetAndAdd ();
      }
    }
    
    public void Remove (ISet<Entity> entities)
    {
      var toRemove = 
        issues
          .Where (e => entities.Contains (e.FromEntity))
          .ToHashSet ();
      
      issuesHashed.RemoveRange (toRemove);
      issues.RemoveRange (toRemove);
    }
    
    public void Clear ()
    {
      issuesHashed.Clear ();
      issues.Clear ();
    }
    
    /// <summary>
    /// Null FromEntity values are not filtered out here, unlike in GetAffectedEntities.
    /// </summary>
    public IEnumerable<Entity> AffectedEntities 
    {
      get { return issues.Select (e => e.FromEntity).ToHashSet (); }
    }
    
    public IEnumerable<Entity> GetAffectedEntities (IssueSeverity severity)
    {
      return
        issues
          .Where (i => i.FromEntity != null && i.Severity == severity)
          .Select (e => e.FromEntity)
          .ToHashSet ();
    }
    
    public int GetCount (IssueSeverity severity)
    {
      return issues.Count (i => i.Severity == severity);
    }
    
    public ObservableCollectionWrapper<SceneIssue> Issues 
    { 
      get { return issues; } 
    }
    
    protected ISet<SceneIssue> Filter (ISet<Entity> entities)
    {
      return Filter (issuesHashed, entities);
    }
    
    protected static ISet<SceneIssue> Filter (ISet<SceneIssue> issues, ISet<Entity> entities)
    {
      return issues
        .Where (e => entities.Contains (e.FromEntity))
        .ToHashSet ();
    }
     
    private readonly ObservableCollectionWrapper<SceneIssue> issues = new ObservableCollectionWrapper<SceneIssue> ();
    private readonly HashSet<SceneIssue> issuesHashed = new HashSet<SceneIssue> ();
  }
}
