/*
 * Dialog view model that hands incoming fixes to the panel that can edit them. It reports IsValid
 * as the aggregate of that panel's configured flag; the duplicate-ID panel is the only one wired
 * in.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Base.Model.EntityValidation;
using RENNOTIX.Tools.G2Utility;
using JetBrains.Annotations;

namespace RENNOTIX.ToolsBase.View.EntityModelFixing
{
    public sealed class ResolveModelErrorsDialogViewModel : ObservablePropertyHost
    {
        public ResolveModelErrorsDialogViewModel()
        {
            duplicatesViewModel = new ResolveDuplicateEntityIDPanelViewModel();

            isValid = new AggregateReadOnlyObservableProperty<bool>(
                EnumerableUtil.AllTrue, this, "IsValid");

            // Added once here. The panel's own aggregate follows fix changes, so IsValid needs no
            // re-wiring when the fix is replaced.
            isValid.AddProperties(duplicatesViewModel.IsFixConfigured);
        }


        [UsedImplicitly]
        public AggregateReadOnlyObservableProperty<bool> IsValid
        {
            get { return isValid; }
        }

        public IEnumerable<IInteractiveFix> Fixes
        {
            // Returns only what the panel holds, so fixes of other types given to the setter are
            // not returned.
            get { return GetFixes(); }
            set
            {
                // Only a DuplicateEntityIDFix is kept. SingleOrDefault yields null when none is
                // present and throws if the sequence holds more than one.
                duplicatesViewModel.Fix.Value = value.OfType<DuplicateEntityIDFix>().SingleOrDefault();
            }
        }

        [UsedImplicitly]
        public ResolveDuplicateEntityIDPanelViewModel DuplicatesViewModel
        {
            get { return duplicatesViewModel; }
        }

        private IEnumerable<IInteractiveFix> GetFixes()
        {
            if (duplicatesViewModel.Fix.Value != null)
                yield return duplicatesViewModel.Fix.Value;
        }


        private readonly AggregateReadOnlyObservableProperty<bool> isValid;
        private readonly ResolveDuplicateEntityIDPanelViewModel duplicatesViewModel;
    }
}
