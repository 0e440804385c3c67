/*
 * Describes a state group as exported in XML: a named group holding a list of named states. Each
 * field is also mapped to its native G2 name so the same object can be binary-packed.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using RENNOTIX.Tools.G2Utility;

[G2Type( "SAudioStateData" )]
[XmlType( TypeName = "State" )]
[Serializable]
public class AudioStateData
{
    [XmlAttribute( AttributeName = "Name" )]
    [G2Name( "m_sName" )]
    public string Name;
}

[G2Type( "SAudioStateGroupData" )]
[XmlType( TypeName = "StateGroup" )]
[Serializable]
public class AudioStateGroupData
{
    [XmlAttribute( "Name" )]
    [G2Name( "m_sName" )]
    public string Name;

    [XmlArray( "ChildrenList" )]
    [XmlArrayItem( ElementName = "State", Type = typeof(AudioStateData) )]
    [G2Name( "m_aStates" )]
    public List<AudioStateData> States;
}
