/*
 * Lists an animation set's entry definitions for editing, passing the document's entry collection
 * to the list base. It also supplies an undo-aware property-data factory built on the owning
 * document's undo context. New entries are added to the model under a free name.
 */
using RENNOTIX.Animation.Model;
using RENNOTIX.Windows.ActiveproSoftware;
using RENNOTIX.Windows.MVVM;


namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
    public class AnimationSetDefinitionsViewModel : ListViewModel<AnimationSetEntryDefinition>
    {
        private UndoPropertyDataFactory         _propertyDataFactory;
        

        public AnimationSetDefinitionsViewModel(AnimationSetDocumentViewModel owner) : base(owner, owner.Model.EntryDefinitions)
        {
            _propertyDataFactory = new UndoPropertyDataFactory(owner.UndoContext);
        }

        public AnimationSetDocumentViewModel Owner { get { return base.Owner as AnimationSetDocumentViewModel; } }

        public UndoPropertyDataFactory PropertyDataFactory { get { return _propertyDataFactory; } }

        protected override AnimationSetEntryDefinition CreateItem()
        {
            return Owner.Model.AddDefinition(GetUniqueEntryDefinitionName());
        }

        private string GetUniqueEntryDefinitionName()
        {
            // Candidates run "New entry", "New entry 1", "New entry 2" and so on until the model
            // validates one, and the loop exits only then.
            int n = 0;

            while (true)
            {
                string n1 = "New entry" + ((n == 0) ? "" : " " + n);

                if (Owner.Model.ValidateDefinitionName(n1))
                    return n1;

                n = n + 1;
            }
        }
    }
}
