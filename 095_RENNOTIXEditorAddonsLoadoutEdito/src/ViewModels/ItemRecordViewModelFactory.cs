/*
 * Maps records to new ItemRecordViewModel instances. The mapping is one-way: every model
 * extraction returns a failure, so callers cannot recover the Record through this mapper.
 */
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Repository.Core;
using RENNOTIX.Tools.WPF.UIUtility;

namespace RENNOTIX.Editor.Addons.LoadoutEditor.ViewModels
{
    class ItemRecordViewModelFactory:ViewModelMapper<Record, ItemRecordViewModel>
    {
        public override Result<ItemRecordViewModel> TryGetViewModel(Record model)
        {
            return Result.Success<ItemRecordViewModel>(new ItemRecordViewModel(model));
        }

        protected override Result<Record> TryGetModel(ItemRecordViewModel viewModel)
        {
            return Result.Failure("Extracting model FAILED: ViewModel 'ItemRecordViewModel' does not support extracting its model.");
        }
    }
}
