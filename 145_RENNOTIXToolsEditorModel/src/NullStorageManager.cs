/*
 * Represents an entity file with an empty ResourceID, shared through Instance, that is marked
 * writable but throws InvalidOperationException on every save, including saves in recovery mode.
 */
using System;

using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.Editor.Model
{
  public sealed class NullStorageManager : Files.EntityFile
  {
    private static readonly NullStorageManager instance = new NullStorageManager ();
    
    public static NullStorageManager Instance
    {
      get { return instance; }
    }
    
    
    public NullStorageManager ()
      : base (new ResourceID ())
    {
      IsReadOnly = false;
    }
    
    protected override void Save (bool inRecoveryMode)
    {
      throw new InvalidOperationException ("Cannot save file.");
    }
  }
}
