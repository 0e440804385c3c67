/*
 * Exposes a brick file's name, resource ID, and its entity, delete and override counts as strings,
 * recomputing each value from the file on every read.
 */
using System.Linq;

using RENNOTIX.Tools.Editor.Model.Files;

namespace RENNOTIX.Apps.Editor.View.BrickProperties.ViewModels
{
  
  public class BrickViewModel
  {

    public BrickViewModel(BrickFile brickFile)
    {
      this.BrickFile = brickFile;
    }    

    public BrickFile BrickFile { get; private set; }

    public string Name { get { return this.BrickFile.Name; } }

    public string ResourceId { get { return this.BrickFile.ResourceID.ToString(); } }

    public string NumRootEntities { get { return this.BrickFile.RootEntities.Count().ToString(); } }

    /// <summary>
    /// Added entities are all entities minus root entities; for example, 5 entities with 2 roots
    /// give "3".
    /// </summary>
    public string NumAddedEntities { get { return (this.BrickFile.AllEntities.Count - this.BrickFile.RootEntities.Count()).ToString(); } }

    public string NumDeletedEntities { get { return this.BrickFile.OverrideDeletes.Count.ToString(); } }

    public string NumOverriddenProperties { get { return this.BrickFile.PropertyOverrides.Count().ToString(); } }

  }

}
