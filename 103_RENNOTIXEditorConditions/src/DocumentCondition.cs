/*
 * Tracks the workspace's current document and re-evaluates a document predicate whenever that
 * document changes, a file in it changes, or a save writes files. The constructor subscribes to
 * four workspace events and, with a non-empty id, registers itself with the action manager. On
 * each current-document switch the old document is unbound, the new one is bound through the
 * virtual Bind hook, and the predicate is re-run.
 */
namespace RENNOTIX.Editor.Conditions
{
    using RENNOTIX.Tools.G2Utility;

    using RENNOTIX.Tools.ActionSystem;
    using RENNOTIX.Tools.Editor.Workspace;
    using RENNOTIX.Tools.Editor.Model;
    using RENNOTIX.Tools.Editor.Model.Files;

    public delegate bool DocumentConditionDelegate(EntityDocument document);

    public class DocumentCondition : Condition
    {
        protected string ID;
        private EntityDocument document;
        private DocumentConditionDelegate condition;
        public DocumentCondition(string id, DocumentConditionDelegate condition)
        {
            this.ID = id;
            this.condition = condition;

            if (!string.IsNullOrEmpty(id))
                Singleton<ActionManager>.Instance.RegisterCondition(id, this);

            DisposableSingleton<Workspace>.Instance.CurrentDocumentChanged += this.OnCurrentDocumentChanged;
            DisposableSingleton<Workspace>.Instance.DocumentChanged += this.OnDocumentChanged;
            DisposableSingleton<Workspace>.Instance.DocumentSaved += this.OnDocumentSaved;
            DisposableSingleton<Workspace>.Instance.FileChanged += this.OnFileChanged;
        }

        /// <summary>
        /// Does nothing until a current document has been set, so the state stays at whatever the
        /// base class holds before the first switch.
        /// </summary>
        protected void Recalc()
        {
            if (document != null)
            {
                this.SetState(condition(document));
            }
        }

        protected virtual void Bind(EntityDocument document)
        {
        }

        protected virtual void UnBind(EntityDocument document)
        {
        }

        private void OnCurrentDocumentChanged(EntityDocument newDocument)
        {
            if (document != null)
            {
                UnBind(document);
            }
            // A null new document leaves nothing bound and makes later Recalc calls no-ops,
            // keeping the last state.
            this.document = newDocument;
            if (document != null)
            {
                Bind(document);
                Recalc();
            }
        }

        private void OnFileChanged(EntityDocument changedDocument, EntityFile file, string info)
        {
            this.Recalc();
        }

        private void OnDocumentSaved(Scene savedScene, ResourceID firstResource, ResourceID secondResource, System.Collections.Generic.IEnumerable<ResourceID> filesSaved)
        {
            // Saves that wrote no files, such as an empty filesSaved sequence, do not trigger a
            // re-evaluation.
            if (!filesSaved.IsEmpty())
                this.Recalc();
        }

        private void OnDocumentChanged(EntityDocument changedDocument)
        {
            this.Recalc();
        }
    }
}
