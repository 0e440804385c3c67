using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Misc;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.Editor.Model;
using JetBrains.Annotations;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
    [UsedImplicitly]
    internal sealed class AudioItem : ResourceWithLengthItemBase
    {
        public AudioItem(ITrack track, Entity entity) : base(track, entity)
        {            
        }

        protected override string ResourceType
        {
            get { return "wwiseevent"; }
        }

        protected override string ResourcePropertyName
        {
            get { return "m_RalbetroEventResource"; }
        }

        protected override double GetResourceLength(ResourceID resource)
        {
            // The as cast yields null when the info is missing or is not a Ralbetro event helper;
            // reading Length would then throw NullReferenceException.
            var info = ResourceHelperManager.Instance.GetResourceInfo(resource) as RalbetroEventResourceHelper;
            G2Debug.Assert(info != null);
            return info.Length;
        }
    }
}
