using RENNOTIX.Animation.Model;
using RENNOTIX.Windows.MVVM;

namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
    /// <summary>
    /// One review tag of the animation's metadata, as the document shows it.
    /// </summary>
    public class AnimationReviewStatusEntryViewModel : BaseViewModel
    {
        private AnimationReviewStatusEntry _model;

        public AnimationReviewStatusEntryViewModel(AnimationDocumentViewModel owner, AnimationReviewStatusEntry model)
            : base(owner)
        {
            _model = model;
        }

        public AnimationReviewStatusEntry Model { get { return _model; } }

        public string Tag { get { return _model.Tag; } }
    }
}
