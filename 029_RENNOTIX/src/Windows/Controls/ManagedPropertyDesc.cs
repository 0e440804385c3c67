/*
 * A serializable record holding a property's initial value, its runtime value and the NofityChange
 * flag, with each field given a G2Name attribute.
 */
using System;
using System.Xml.Serialization;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Windows.Controls
{
    /// <summary>
    /// SManagedPropertyDesc struct
    /// </summary>
    [Serializable]
    [G2Type("SManagedPropertyDesc")]
    public class ManagedPropertyDesc
    {
        [G2Name("m_initValue")]
        public object InitValue;

        [G2Name("m_runtimeValue")]
        public object RuntimeValue;

        [G2Name("m_bNotifyChange")]
        public bool NofityChange;
    }
}
