using System.ComponentModel.Composition;

using RENNOTIX.Animation.Model;
using RENNOTIX.Windows.MVVM;

namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
    /// <summary>
    /// View model for a hierarchy of animation set variations.
    /// </summary>
    public class AnimationSetVariationsViewModel : TreeViewModel<AnimationSetVariation>
    {
        /// <summary>
        /// Creates a new instance of the <see cref="AnimationSetVariationsViewModel"/> class.
        /// </summary>
        /// <param name="owner"> The owner document. </param>
        public AnimationSetVariationsViewModel(AnimationSetDocumentViewModel owner)
            : base(owner, owner.Model.DefaultVariation)
        {
        }
        
        /// <summary>
        /// Gets the owner of this view model as an animation set document.
        /// </summary>
        public AnimationSetDocumentViewModel Owner
        {
            get { return base.Owner as AnimationSetDocumentViewModel; }
        }

        /// <summary>
        /// Creates a new variation to be inserted into this tree.
        /// </summary>
        /// <param name="parent"> The parent of the variation, or null if it is a root variation. </param>
        /// <returns> The newly created variation. </returns>
        protected override AnimationSetVariation CreateItem(AnimationSetVariation parent)
        {
            // The base commands never pass null here. InsertChild passes the clicked item's model,
            // and InsertParent passes the old parent, which CanInsertParent requires to be
            // non-null.
            return parent.AddChild(GetUniqueVariationName());
        }

        /// <summary>
        /// Gets a unique name for this variation.
        /// </summary>
        /// <returns> The unique name. </returns>
        private string GetUniqueVariationName()
        {
            int count = 0;
            while (true)
            {
                // Candidate names are "New variation", then "New variation 1", "New variation 2"
                // and so on. The loop has no upper bound and stops at the first name the model
                // accepts.
                string s = "New variation" + (count == 0 ? "" : " " + count.ToString());
                if (Owner.Model.ValidateVariationName(s))
                    return s;
                count++;
            }
        }
    }
}
