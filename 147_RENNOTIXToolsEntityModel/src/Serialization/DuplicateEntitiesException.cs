/*
 * Reports entity IDs that collide while reading scenes. Each constructor builds a
 * DuplicateEntitiesHelper from the entities and either the reading contexts or a single resource,
 * then logs its description as an error right away. Message stays fixed, while ToString returns
 * the detailed description.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.EntityModel.Serialization {

	public class DuplicateEntitiesException : System.Exception
	{
		private DuplicateEntitiesHelper duplicateHelper;

		public DuplicateEntitiesException(IEnumerable<EntityData> entities, IEnumerable<ReadingContext> contexts)
		{
			duplicateHelper = new DuplicateEntitiesHelper(entities,contexts);    
			RENNOTIX.Tools.Trace.TraceSink.TraceError("Editor", duplicateHelper.Description);
		}



		public DuplicateEntitiesException(IEnumerable<EntityData> entities, ResourceID resource)
		{
			duplicateHelper = new DuplicateEntitiesHelper(entities, resource);
			RENNOTIX.Tools.Trace.TraceSink.TraceError("Editor", duplicateHelper.Description);
		}

		public override string Message
		{
			get { return "DuplicateEntitiesException - found duplicate entity IDs"; }
		}

		public override string ToString()
		{
			return duplicateHelper.Description;
		}
	}
}
