/*
 * Wraps an ActorMixer XML element as a container. A new mixer builds its own root element and
 * master mixer reference, while a loaded one wraps an existing element as it is.
 */
using System;
using System.Xml.Linq;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro
{
    [RalbetroXmlItem("ActorMixer")]
    public class ActorMixer : RalbetroContainer 
    {
        public ActorMixer(string name, Guid masterMixerBusId, Guid masterMixerWorkUnitId)
        {
            CreateRootElement(name);
            SetMasterMixer(masterMixerBusId, masterMixerWorkUnitId);
        }

        public ActorMixer(XElement localRootElement) : base(localRootElement)
        {   
        }

        public override ContainerType ContainerType { get { return ContainerType.ActorMixer; } }
    }
}
