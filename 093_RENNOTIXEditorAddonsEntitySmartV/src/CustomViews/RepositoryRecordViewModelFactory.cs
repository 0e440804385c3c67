/*
 * Maps a Record to a new RepositoryRecordViewModel, which always succeeds, and maps a view model
 * back to the Record it wraps.
 */
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Repository.Core;
using RENNOTIX.Tools.WPF.UIUtility;

namespace RENNOTIX.Editor.Addons.EntitySmartView.CustomViews
{
	class RepositoryRecordViewModelFactory : ViewModelMapper<Record, RepositoryRecordViewModel>
	{
		public override Result<RepositoryRecordViewModel> TryGetViewModel(Record model)
		{
			return Result.Success(new RepositoryRecordViewModel(model));
		}

		protected override Result<Record> TryGetModel(RepositoryRecordViewModel viewModel)
		{
			return viewModel.Record;
		}
	}
}
