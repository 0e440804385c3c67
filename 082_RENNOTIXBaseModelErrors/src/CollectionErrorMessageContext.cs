/*
 * Gathers reported ErrorMessage objects into a collection, either a new List or one the caller
 * supplies and reads afterwards, and keeps a fixed default origin for reports that name none.
 */
using RENNOTIX.Tools.G2Utility;
using System.Collections.Generic;

namespace RENNOTIX.Base.Model.Errors
{
	public sealed class CollectionErrorMessageContext : AbstractErrorMessageContext
	{
		private readonly ICollection<ErrorMessage> errorMessages;
		
		public CollectionErrorMessageContext(IErrorMessageOrigin defaultOrigin)
			: this(new List<ErrorMessage>(), defaultOrigin)
		{
		}
		
		public CollectionErrorMessageContext(ICollection<ErrorMessage> errorMessages, IErrorMessageOrigin defaultOrigin)
		    : base(defaultOrigin)
        {
        	this.errorMessages = errorMessages;
        }
		
		public ICollection<ErrorMessage> ErrorMessages
		{
			get { return errorMessages; }
		}
		
		/// <summary>
		/// Adds without locking, so concurrent reporting is only as safe as the collection passed
		/// in.
		/// </summary>
		public override void ReportError(ErrorMessage error)
		{
			errorMessages.Add(error);
		}
	}
}
