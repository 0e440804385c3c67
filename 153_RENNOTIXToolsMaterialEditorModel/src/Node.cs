/*
 * Defines a serializable graph node whose connectors and comment come from a NodeTemplate; only
 * the template's name is persisted, and the template object is looked up again by that name on
 * first access.
 */
using System;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.MaterialEditorModel
{
	[Serializable]
	public class Node : INode
	{
		/// <summary>
		/// Excluded from serialization; after loading, the nodeTemplate getter refills it from
		/// sNodeTemplate.
		/// </summary>
		[NonSerialized]
		private NodeTemplate			nodetemplate = null;

		public string					sDefaultTexture;
		public string					sNodeTemplate;
		public SamplerState				SamplerState;

		public Node()
		{
			sDefaultTexture 			= "";
            this.SamplerState           = new SamplerState();
		}

        public Node(NodeTemplate nodeTemplate, string name)
			:
			base(name)
		{
			sDefaultTexture				= "";
			nodetemplate				= nodeTemplate;
			sNodeTemplate				= nodeTemplate.Name;
			Comment						= nodeTemplate.Description;
            this.SamplerState           = new SamplerState();

			// One connector is created per template connector, in template order, for each of the
			// four connector kinds.
			foreach(NodeTemplate.Connector inputConnector in nodeTemplate.InputConnectors)
				inputConnectors.Add(new InputConnector(this, inputConnector));

			foreach(NodeTemplate.Connector outputConnector in nodeTemplate.OutputConnectors)
				outputConnectors.Add(new OutputConnector(this, outputConnector));

			foreach(NodeTemplate.Connector exposeConnector in nodeTemplate.ExposeConnectors)
				exposeConnectors.Add(new ExposeConnector(this, exposeConnector));

            foreach (NodeTemplate.Connector referenceConnector in nodeTemplate.ReferenceConnectors)
                referenceConnectors.Add(new ReferenceConnector(this, referenceConnector));
		}

		[System.Xml.Serialization.XmlIgnore]
		public override NodeTemplate nodeTemplate
		{
			get
			{
				if (nodetemplate == null)
				{
					// For these three names no lookup is made, so the getter returns the field as
					// it stands, null after deserialization.
					if (sNodeTemplate == "PSIn" || sNodeTemplate == "VSOut" || sNodeTemplate == "TSIn")
						G2Debug.Assert(false);
					else
						nodetemplate = NodeTemplateCollection.Instance.GetNodeTemplate(sNodeTemplate);
				}
				return nodetemplate;
			}
			set
			{
				nodetemplate = value;
			}
		}

	    public override bool IsCopyable()
	    {
		    // Rasterizer nodes are also excluded from copying, though the getter still looks up
		    // their template.
		    if (sNodeTemplate == "PSIn" || sNodeTemplate == "VSOut" || sNodeTemplate == "TSIn" || sNodeTemplate == "Rasterizer")
			    return (false);

		    return (true);
	    }
    }
}
