/*
 * Records a recovery session in an XML index file: the main file's ResourceID, whether saving
 * finished, and a map from assembly resource IDs to recovery-file resource IDs stored beside the
 * index. Create writes a new index at once, and Load reads an existing one.
 * RegisterRecoveryResourceIDForAssemblyResourceID only changes the in-memory map; the change
 * reaches disk when SaveToIndexFile runs again, as MarkFinishedSaving does. Errors while loading
 * or saving are traced as warnings instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.Editor.Model
{
  public sealed class RecoveryInformation
  {
    private const String RECOVERY_CHANNEL_NAME = "Recovery";
    public static RecoveryInformation Global { get; set; }
    
    
    /// <summary>
    /// A missing or malformed file is only traced, so the result may have MainFile null and an
    /// empty or partial map.
    /// </summary>
    public static RecoveryInformation Load (string existingIndexFile)
    {
      RecoveryInformation information = new RecoveryInformation (existingIndexFile);
      information.LoadFromIndexFile ();
      return information;
    }
    
    public static RecoveryInformation Create (ResourceID mainFileResourceID, string destinationPath)
    {
      // The index is always named recovery.xml, and RecoveryPath derives the directory back from
      // it.
      string indexFile = Path.Combine (destinationPath, "recovery.xml");
      RecoveryInformation information = new RecoveryInformation (indexFile);
      information.MainFile = mainFileResourceID;
      information.SaveToIndexFile ();
      return information;
    }
    
    
    public String IndexFile { get; private set; }
    public ResourceID MainFile { get; private set; }
    public Boolean IsFinishedSaving { get; private set; }

    public IEnumerable<ResourceID> ResourcesToRecover
    {
      get { return assemblyToRecoveryResourceIDMap.Keys; }
    }
    
    public String RecoveryPath 
    {
      get 
      { 
        // Null only when IndexFile is a root path with no parent.
        DirectoryInfo directoryInfo = Directory.GetParent (IndexFile);
        if (directoryInfo == null) return null;
        return directoryInfo.FullName; 
      } 
    }
    
    public bool ContainsFileMatchingResourceID (ResourceID resourceID)
    {
      if (resourceID == null)
      {
        return false;
      }
      
      return assemblyToRecoveryResourceIDMap.ContainsKey (resourceID);
    }
    
    /// <summary>
    /// Throws KeyNotFoundException for an unregistered ID; ContainsFileMatchingResourceID can check
    /// first.
    /// </summary>
    public ResourceID GetRecoveryResourceIDForAssemblyResourceID (ResourceID assemblyResourceID)
    {
      return assemblyToRecoveryResourceIDMap[assemblyResourceID];
    }
    
    public ResourceID RegisterRecoveryResourceIDForAssemblyResourceID (ResourceID assemblyResourceID)
    {
      ResourceID recoveryResourceID = ConvertAssemblyResourceIDToRecoveryResourceID (assemblyResourceID);
      
      // Dictionary.Add throws on a duplicate key, so each assembly ID can be registered once; the
      // entry is written to disk only at the next SaveToIndexFile.
      assemblyToRecoveryResourceIDMap.Add (assemblyResourceID, recoveryResourceID);
      
      return recoveryResourceID;
    }
    
    private readonly Dictionary<ResourceID, ResourceID> assemblyToRecoveryResourceIDMap = new Dictionary<ResourceID, ResourceID> ();
    
    private RecoveryInformation (string indexFile)
    {
      IndexFile = indexFile;
    }
    
    /// <summary>
    /// For a hash string h and Extension x, the path is RecoveryPath/h.x, so two resources with the
    /// same hash and extension share one recovery file.
    /// </summary>
    private ResourceID ConvertAssemblyResourceIDToRecoveryResourceID (ResourceID assemblyResourceID)
    {
      G2Debug.Assert (assemblyResourceID.ProtocolName.Equals ("assembly", StringComparison.OrdinalIgnoreCase));
      
      string id = assemblyResourceID.Md5HashValue.ToString ();
      string path = Path.Combine (RecoveryPath, string.Format ("{0}.{1}", id, assemblyResourceID.Extension));
      
      return Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID (path);
    }

    public void MarkFinishedSaving ()
    {
      // Set before saving so the flag is written into the index.
      IsFinishedSaving = true;
      SaveToIndexFile ();
    }
    
    private void LoadFromIndexFile ()
    {
      try
      {
        XmlDocument document = new XmlDocument ();
        // A null resolver keeps the loader from fetching external resources such as DTDs.
        document.XmlResolver = null;
        document.Load (IndexFile);
        
        MainFile = new ResourceID (document.DocumentElement.GetAttribute ("MainFile"));
        // Accepts the True or False text that SaveToIndexFile writes; a missing attribute gives an
        // empty string, which throws and ends loading.
        IsFinishedSaving = Convert.ToBoolean (document.DocumentElement.GetAttribute ("FinishedSaving"));
        
        IEnumerable<XmlElement> fileElements = document.SelectNodes ("Files/File").Cast<XmlElement>();
        
        foreach (XmlElement fileElement in fileElements) 
        {
          // A repeated ResourceID throws here, so later entries are not loaded.
          assemblyToRecoveryResourceIDMap.Add (new ResourceID (fileElement.GetAttribute ("ResourceID")), new ResourceID (fileElement.InnerText));
        }
      }
      catch (Exception exception)
      {
        TraceSink.TraceWarning (RECOVERY_CHANNEL_NAME, string.Format ("RecoveryInformation: Invalid Recovery Document:\n{0}", exception));
      }
    }
    
    private void SaveToIndexFile ()
    {
      try
      {
        XmlDocument document = new XmlDocument ();
        
        XmlElement documentElement = document.CreateElement ("Files");
        documentElement.SetAttribute ("MainFile", MainFile.ToString ());
        documentElement.SetAttribute ("FinishedSaving", IsFinishedSaving.ToString ());
        document.AppendChild (documentElement);
        
        foreach (KeyValuePair<ResourceID, ResourceID> kvp in assemblyToRecoveryResourceIDMap) 
        {
          XmlElement fileElement = document.CreateElement ("File");
          fileElement.SetAttribute ("ResourceID", kvp.Key.ToString ());
          // The key goes in the attribute and the value in the text, mirroring how
          // LoadFromIndexFile reads them.
          fileElement.InnerText = kvp.Value.ToString ();
          
          documentElement.AppendChild (fileElement);
        }
        
        string directoryName = Path.GetDirectoryName (IndexFile);
        if (!Directory.Exists (directoryName))
        {
          // Creates the recovery directory so the first save into a new path succeeds.
          Directory.CreateDirectory (directoryName);
        }
        
        document.Save (IndexFile);
      }
      catch (Exception exception)
      {
        TraceSink.TraceWarning (RECOVERY_CHANNEL_NAME, string.Format ("RecoveryInformation: Invalid Recovery Document:\n{0}", exception));
      }
    }
  }
}
