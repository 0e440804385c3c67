/*
 * Holds a directed link between two connectors plus a Guid tag; the parameterless constructor
 * leaves both ends null and the tag Guid.Empty until the properties are set.
 */
using System;
using System.Linq;

namespace RENNOTIX.Tools.MaterialEditorModel
{
    [Serializable]
    public class NodeConnection
    {
        private IConnector from;
        private IConnector to;
        private Guid tag;

        public NodeConnection()
        {
        }

        public NodeConnection(IConnector from, IConnector to)
        {
            this.from = from;
            this.to = to;
        }

        public IConnector	From			{ get { return (from);  }		set { from = value; } }
        public IConnector	To				{ get { return (to);	}		set { to = value; } }
        public Guid		    Tag				{ get { return (tag);	}		set { tag = value; } }
    }
}
