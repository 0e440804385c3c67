using System.Collections.ObjectModel;
using System.ComponentModel.Composition;

using RENNOTIX.Windows.MVVM;

namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
    /// <summary>
    /// The open animations tool window: the documents open in the tool.
    /// </summary>
    [Export("OpenAnimationsViewModel")]
    public class OpenAnimationsViewModel : BaseViewModel
    {
        private DocumentService _documentService;

        [ImportingConstructor]
        public OpenAnimationsViewModel(DocumentService documentService)
        {
            _documentService = documentService;
        }

        public ObservableCollection<DocumentViewModelBase> Documents { get { return _documentService.Documents; } }
    }
}
