using System.Collections.Generic;
using System.ComponentModel;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.Services
{
    /// <summary>
    /// Unknown is 0, so an unset document type reads as Unknown.
    /// </summary>
    public enum G2DocumentType
    {
        Unknown = 0,
        Scene = 1,
        Template = 2,
        ExpandedTemplate = 3,
        Brick = 4,
        Object = 5,
        Repository = 6,
    }

	public interface IEntityDocument : INotifyPropertyChanged
    {
		/// <summary>
		/// Settable, so a document's type can change after creation, for example between template
		/// and expanded template.
		/// </summary>
		G2DocumentType DocumentType {get; set;}
        Scene SceneEntity { get; }
        IEnumerable<Entity> RootEntities { get; }
        /// <summary>
        /// Main Resource of the document.
        /// If document has not changed since load, will be same as original resource. 
        /// </summary>
        ResourceID MainResource { get; }
        /// <summary>
        /// Raised in begin/end pairs around root transactions, each with the document involved.
        /// </summary>
        event TransactionDelegate RootTransactionBegun;
        event TransactionDelegate RootTransactionEnded;

    }
}
