/*
 * Keeps one shared ResourceID instance per distinct ID, so equal IDs can be compared by reference.
 * Intern looks up or registers IDs under a reader-writer lock, and Compare depends on pooled
 * strings while pooling is on.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.G2Utility {
    public sealed class ResourceIDInterner : Singleton<ResourceIDInterner> {
        /// <summary>
        /// Once Disable sets this it is never cleared, so every later call skips pooling.
        /// </summary>
        private bool disabled;
        private System.Threading.ReaderWriterLockSlim rwLock = new System.Threading.ReaderWriterLockSlim();
        private Dictionary<ResourceID, ResourceID> resourceIDInterns = new Dictionary<ResourceID, ResourceID>();
        private ResourceIDInterner() {}
        public void Disable() {
            disabled = true;
        }
        public string InternString(string str) {
            if (disabled) {
                return str;
            }

            return string.Intern(str);
        }
        public bool Compare(ResourceID a, ResourceID b) {
            if (disabled) {
                return String.Compare(a.LowerCaseURI, b.LowerCaseURI)==0;
            } else {
                // Reference equality of LowerCaseURI only matches equal text when both are the
                // same pooled string instance.
                return (object)a.LowerCaseURI==(object)b.LowerCaseURI;
            }
        }
        public ResourceID Intern(ResourceID resourceID) {
            // Insert the ID if necessary, and return the interned resource ID.
            if (resourceID.IsIntern || disabled) {
                return resourceID;
            }

            // Holding the upgradeable read lock lets the miss path move to the write lock and
            // insert without releasing the lock first.
            rwLock.EnterUpgradeableReadLock();
            try {
                ResourceID interned = null;
                if (resourceIDInterns.TryGetValue(resourceID, out interned)) {
                    return interned;
                }

                rwLock.EnterWriteLock();
                try {
                    if (resourceIDInterns.TryGetValue(resourceID, out interned)) {
                        return interned;
                    }

                    // The first instance stored for a key becomes the canonical one. IsIntern
                    // marks it, so later Intern calls return it at once without locking.
                    resourceIDInterns[resourceID] = resourceID;
                    resourceID.IsIntern = true;
                    return resourceID;
                }
                finally {
                    rwLock.ExitWriteLock();
                }
            }
            finally {
                rwLock.ExitUpgradeableReadLock();
            }
        }
    }
}
