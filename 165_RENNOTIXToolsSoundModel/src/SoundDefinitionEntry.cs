/*
 * Pairs a string key with a resource identifier for one sound definition, marked serializable;
 * both fields are public, so the identifier can be set directly or through the setter after
 * construction.
 */
using System;
using System.Drawing.Design;

using G2Utility = RENNOTIX.Tools.G2Utility;

using System.Windows.Forms;

namespace RENNOTIX.Tools.SoundModel
{
    [Serializable]
    public class SoundDefinitionEntry
    {
        public String Key;

        public G2Utility.ResourceID RalbetroBankID;

        /// <summary>
        /// Leaves Key null and RalbetroBankID at its default until assigned.
        /// </summary>
        public SoundDefinitionEntry()
        {
        }

        /// <summary>
        /// RalbetroBankID keeps its default value until SetRalbetroBankID is called.
        /// </summary>
        public SoundDefinitionEntry(String key)
        {
            Key = key;
        }

        public void SetRalbetroBankID(G2Utility.ResourceID id)
        {
            RalbetroBankID = id;
        }

        public override String ToString()
        {
            // A null Key formats as empty, giving "SoundDefinitionEntry:->" followed by the
            // identifier's own text.
            return String.Format("SoundDefinitionEntry:{0}->{1}", Key, RalbetroBankID);
        }
    }
}
