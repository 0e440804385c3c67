/*
 * Models an Event container whose Action children point at targets. UpdateFirstTarget retargets
 * the first Action, or creates and adds a Play action for the target when there is none.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro
{
    [RalbetroXmlItem("Event")]
    public class Event : RalbetroContainer 
    {
        public Event(string name)
        {
            CreateRootElement(name);
        }

        public override ContainerType ContainerType { get { return ContainerType.Event; } }

        /// <summary>
        /// Events report 0 here instead of the base class value.
        /// </summary>
        public override uint ShortId { get { return 0; } }

        /// <summary>
        /// Returns true and passes out the new action when one had to be created. Otherwise it
        /// passes out null and returns whatever UpdateTarget reports for the existing first Action.
        /// </summary>
        public bool UpdateFirstTarget(RalbetroNamedItem target, out Action createdActionOrNull)
        {
            var action = Children.OfType<Action>().FirstOrDefault();
            if (action == null)
            {
                action = new Action(Action.ActionType.Play, target);
                AddAction(action);

                createdActionOrNull = action;
                return true;
            }

            createdActionOrNull = null;
            return action.UpdateTarget(target);
        }

        private void AddAction(Action action)
        {
            AddChild(action);
        }

        public Event(XElement localRootElement)
            : base(localRootElement)
        {
        }
    }
}
