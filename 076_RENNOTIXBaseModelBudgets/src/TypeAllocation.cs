/*
 * An XML-serialisable record whose Name is written as an attribute.
 */
using System.Xml.Serialization;

namespace RENNOTIX.Base.Model.Budgets
{
	public sealed class TypeAllocation
	{
		private string type;
		[XmlAttribute]
		public string Name
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
			}
		}
	}
}
