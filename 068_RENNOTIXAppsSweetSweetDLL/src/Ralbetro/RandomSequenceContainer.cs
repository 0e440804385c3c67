/*
 * Wraps a container element whose mode is stored as an int16 RandomOrSequence property in its
 * PropertyList, with 1 meaning random and 0 meaning sequence. That flag decides whether
 * ContainerType reports a random or a sequence container. FromContainer converts another container
 * by taking over its XML element and Id, renaming the element, stripping it down to the children
 * list and moving the children across.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro
{
    [DebuggerDisplay("{Name}, {Id}")]
    [RalbetroXmlItem("RandomSequenceContainer")]
    public class RandomSequenceContainer : RalbetroContainer
    {
        public bool IsRandom
        {
            get
            {
                return GetRandomFlag();
            }
            set
            {
                SetRandomFlag(value);
            }
        }

        public RandomSequenceContainer(XElement sequenceContainerElement) : base(sequenceContainerElement)
        {
        }

        /// <summary>
        /// Because random defaults to true, callers that omit it get a random container.
        /// </summary>
        public RandomSequenceContainer(string name, Guid masterMixerBusId, Guid masterMixerWorkUnitId, bool random = true)
        {
            CreateRootElement(name);
            SetRandomFlag(random);
            SetMasterMixer(masterMixerBusId, masterMixerWorkUnitId);
        }

        public override ContainerType ContainerType
        {
            get
            {
                if (IsRandom)
                {
                    return ContainerType.RandomContainer;
                }

                return ContainerType.SequenceContainer;
            }
        }

        public static RandomSequenceContainer FromContainer(RalbetroContainer oldContainer)
        {
            // The initializer points the result at the old container's own element and Id. The new
            // object therefore shares that XML rather than copying it.
            var result = new RandomSequenceContainer(oldContainer.Name, Guid.Empty, Guid.Empty, true)
            {
                LocalRootElement = oldContainer.LocalRootElement,
                Id = oldContainer.Id
            };

            // The shared element is renamed first, then work-unit attributes and every child
            // element except the children list are stripped before the children move over.
            result.LocalRootElement.Name = "RandomSequenceContainer";
            result.RemoveWorkUnitAttributes();
            result.RemoveAllButChildrenListElement();
            result.MoveChildren(oldContainer);
            return result;
        }

        private bool GetRandomFlag()
        {
            var propertyListElement = LocalRootElement.Element("PropertyList");
            if (propertyListElement != null)
            {
                // Property elements are matched by their Name attribute, and the first match wins.
                var randomOrSequenceElement = propertyListElement.Elements("Property").FirstOrDefault(e => e.Attribute("Name").Value == "RandomOrSequence");
                if (randomOrSequenceElement != null)
                {
                    // Only the exact text 1 means random; any other Value reads as sequence.
                    return randomOrSequenceElement.Attribute("Value").Value == "1";
                }
            }

            // With no PropertyList, or no RandomOrSequence property in it, the container counts as
            // random.
            return true;
        }

        private void SetRandomFlag(bool value)
        {
            var propertyListElement = EnsureFirstElement(LocalRootElement, "PropertyList");
            var randomOrSequenceElement = propertyListElement.Elements("Property").FirstOrDefault(e => e.Attribute("Name").Value == "RandomOrSequence");
            // The property is created on first use. All three attributes are then rewritten, so an
            // existing entry is also set to type int16.
            if (randomOrSequenceElement == null)
            {
                randomOrSequenceElement = new XElement("Property");
                propertyListElement.Add(randomOrSequenceElement);
            }

            randomOrSequenceElement.SetAttributeValue("Name", "RandomOrSequence");
            randomOrSequenceElement.SetAttributeValue("Type", "int16");
            randomOrSequenceElement.SetAttributeValue("Value", value ? "1" : "0");
        }
    }
}
