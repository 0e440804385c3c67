/*
 * Keeps a sorted list of sound-definition entries, each pairing a resource ID with the master
 * whose Name equals the loaded definitions' MasterName. Clear always reseeds the list with one
 * placeholder entry that has a null ID and master. AddSoundDefinition and UpdateSoundDefinition
 * replace any existing entry for an ID, and GetFilteredEntries narrows the list to candidates for
 * a given definition and master.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.SoundModel;

namespace RENNOTIX.Editor.SoundServices
{
	public class SoundDefinitionsList
	{
    public class Entry : System.IComparable<Entry>
    {
      ResourceID id;
      SoundDefinitionsMaster master;
      string displayName;
      public Entry(ResourceID id, SoundDefinitionsMaster master)
      {
        this.id = id;
        this.master = master;
        // A null ID marks the placeholder entry, which sorts by the fixed label like any other
        // entry.
        this.displayName = (id == null) ? "- No parent set -" : id.DisplayName;
      }

      public string DisplayName { get { return displayName; } }
      public ResourceID ResourceID { get { return id; } }
      public SoundDefinitionsMaster Master { get { return master; } }
      public int CompareTo(Entry other)
      { return displayName.CompareTo(other.displayName); }
    }

    private List<Entry> entries = new List<Entry>();

    public SoundDefinitionsList() { Clear(); }

		public void Clear()
    { entries.Clear(); entries.Add(new Entry(null, null)); }

    public int Count { get { return entries.Count; } }

		public void AddSoundDefinition(ResourceID id, List<SoundDefinitionsMaster> masters)
    {
      // Removing first keeps one entry per ID; if loading then returns null, the ID ends up absent
      // rather than stale.
      RemoveSoundDefinition(id);
      SoundDefinitions defs = SoundDefinitionsEditor.LoadDefinitions(id);
      if (defs != null)
      {
        // Find yields null when no master's Name matches, and such entries count as compatible
        // with every master in GetFilteredEntries.
        var master = masters.Find(m => defs.MasterName == m.Name);
        entries.Add(new Entry(id, master));
        entries.Sort();
      }
    }

    public void RemoveSoundDefinition(ResourceID id)
    { entries.RemoveAll(e => e.ResourceID == id);  }

    public Entry FindbyID(ResourceID id)
    { return entries.Find(e => e.ResourceID == id); }

    public void UpdateSoundDefinition(ResourceID id, List<SoundDefinitionsMaster> masters)
    { AddSoundDefinition(id, masters); }

    public List<Entry> GetFilteredEntries(ResourceID currentSoundDef, SoundDefinitionsMaster currentMaster)
    { return entries.FindAll(e => e.ResourceID != currentSoundDef && (e.Master == null || e.Master == currentMaster)); }
	}
}
