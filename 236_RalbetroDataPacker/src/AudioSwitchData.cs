/*
 * Describes a switch group as exported in XML: a named group holding a list of named switches.
 * Each field is also mapped to its native G2 name so the same object can be binary-packed.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using RENNOTIX.Tools.G2Utility;

[G2Type( "SAudioSwitchData" )]
[XmlType( TypeName = "Switch" )]
[Serializable]
public class AudioSwitchData
{
    [XmlAttribute( AttributeName = "Name" )]
    [G2Name( "m_sName" )]
    public string Name;
}

[G2Type( "SAudioSwitchGroupData" )]
[XmlType( TypeName = "SwitchGroup" )]
[Serializable]
public class AudioSwitchGroupData
{
    [XmlAttribute( AttributeName = "Name" )]
    [G2Name( "m_sName" )]
    public string Name;

    [XmlArray( "ChildrenList" )]
    [XmlArrayItem( ElementName = "Switch", Type = typeof(AudioSwitchData) )]
    [G2Name( "m_aSwitches" )]
    public List<AudioSwitchData> Switches;
}
