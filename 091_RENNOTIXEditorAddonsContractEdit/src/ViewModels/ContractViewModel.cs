using System;
using System.Linq;
using System.Collections.Generic;
using RENNOTIX.Editor.Services.Online;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Threading;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.Addons.ContractEditor.ViewModels
{
    /// <summary>
    /// ViewModel for a contract
    /// </summary>
    /// <seealso cref="RENNOTIX.Tools.G2Utility.ViewModelBase{RENNOTIX.Editor.Addons.ContractEditor.ViewModels.ContractViewModel}" />
    public class ContractViewModel : ViewModelBase<ContractViewModel>
    {
        /// <summary>
        /// Names passed to RaisePropertyChanged; they must match the Issues and HasIssues
        /// properties or bindings are not refreshed.
        /// </summary>
        private static class PropertyNames
        {
            public const string HAS_ISSUES = "HasIssues";
            public const string ISSUES = "Issues";
        }

        /// <summary>
        /// Only set for contracts from the project source; for any other source it stays null, so
        /// refreshing or matching by path finds no file.
        /// </summary>
        private readonly string contractFilePath;
        private readonly CrossThreadInvoker nonBlockingMainThreadInvoker;

        /// <summary>
        /// Use the Contract and IsRefreshing properties instead, so every change raises its
        /// notification on the main thread.
        /// </summary>
        private LegacyContract model_dont_use;
        private bool isRefreshing_dont_use;

        /// <summary>
        /// Creates a new contract that is invalid.
        /// </summary>
        /// <param name="editData">The edit data with that has the issue description.</param>
        /// <param name="nonBlockingMainThreadInvoker">The non blocking main thread invoker.</param>
        public ContractViewModel(EditData editData, CrossThreadInvoker nonBlockingMainThreadInvoker)
            : this(LegacyContract.CreateInvalidContract(editData), nonBlockingMainThreadInvoker)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ContractViewModel" /> class.
        /// </summary>
        /// <param name="model">The model this is a view model for.</param>
        /// <param name="nonBlockingMainThreadInvoker">The non blocking main thread invoker.</param>
        public ContractViewModel(LegacyContract model, CrossThreadInvoker nonBlockingMainThreadInvoker)
        {
            G2Debug.AssertNoneNull(model, nonBlockingMainThreadInvoker);

            this.nonBlockingMainThreadInvoker = nonBlockingMainThreadInvoker;
            this.model_dont_use = model;

            // Only project contracts keep a file path, and such a contract must carry a non-empty
            // one.
            if (model.EditData.Source == ContractSource.ASSEMBLY)
            {
                this.contractFilePath = model.EditData.ContractFilePath;
                G2Debug.AssertHasValue(this.contractFilePath);
            }
        }

        /// <summary>
        /// Gets the contract this is a model for.
        /// </summary>
        /// <value>The contract.</value>
        public LegacyContract Contract
        {
            get
            {
                return model_dont_use;
            }
            private set
            {
                G2Debug.AssertNotNull(value);
                model_dont_use = value;
                // The change notification goes through the invoker, so Refresh may run off the
                // main thread while bindings update on it.
                nonBlockingMainThreadInvoker.ExecuteOnThread(() => RaisePropertyChanged("Contract"));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this ViewModel is currently refreshing the data in the
        /// model.
        /// </summary>
        /// <value><c>true</c> if this instance is refreshing; otherwise, <c>false</c>.</value>
        public bool IsRefreshing
        {
            get
            {
                return isRefreshing_dont_use;
            }
            private set
            {
                // A bool is never null, so this check always holds.
                G2Debug.AssertNotNull(value);
                isRefreshing_dont_use = value;
                nonBlockingMainThreadInvoker.ExecuteOnThread(() => RaisePropertyChanged("IsRefreshing"));
            }
        }

        /// <summary>
        /// Gets all issues of this contract, that might have arisen during loading.
        /// </summary>
        /// <value>The issues.</value>
        public IEnumerable<ContractIssue> Issues
        {
            // Reads through Contract, so after a refresh the issues of the newly loaded model are
            // returned.
            get { return Contract.EditData.Issues; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has any issues related to its loading.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has issues; otherwise, <c>false</c>.
        /// </value>
        public bool HasIssues
        {
            // Needs a non-null sequence; an empty one gives false.
            get { return Issues.Any(); }
        }

        /// <summary>
        /// Determines whether this is a view model for the target model, i.e. the specified
        /// contract.
        /// </summary>
        /// <typeparam name="T_MODEL">The type of the model.</typeparam>
        /// <param name="model">The model in question.</param>
        /// <returns>
        /// <c>true</c> if this is a view model for that model; <c>false</c> otherwise.
        /// </returns>
        public override bool IsViewModelFor<T_MODEL>(T_MODEL model)
        {
            // Depends on how the contract type defines Equals, with a reference comparison unless
            // it is overridden.
            return Contract.Equals(model);
        }

        /// <summary>
        /// Determines whether this is a view model for the contract at the specified path.
        /// </summary>
        /// <param name="contractFilePath">The contract file path.</param>
        /// <returns><c>true</c> if this is a view model for the specified path; <c>false</c> otherwise.</returns>
        public bool IsViewModelFor(string contractFilePath)
        {
            // A view model with no path also matches a null argument.
            return this.contractFilePath == contractFilePath;
        }

        /// <summary>
        /// Refreshes the contract data by deserializing the file contents. The model in this view
        /// model gets replaced by such a model if deserialization succeeds.
        /// </summary>
        public void Refresh()
        {
            // The executor runs BeginRefreshing now and EndRefreshing when disposed, so the
            // refreshing flag is cleared even if deserializing throws.
            using (new Executor(this.BeginRefreshing, this.EndRefreshing))
            {
                // When deserializing throws, the old model stays in place.
                Contract = LegacyContract.DeserializeFile(this.contractFilePath);
            }
        }

        /// <summary>
        /// Begins refreshing.
        /// </summary>
        private void BeginRefreshing()
        {
            IsRefreshing = true;
        }

        /// <summary>
        /// Ends refreshing.
        /// </summary>
        private void EndRefreshing()
        {
            IsRefreshing = false;
            nonBlockingMainThreadInvoker.ExecuteOnThread(() =>
            {
                // Issues and HasIssues are computed from Contract, so they get no notification of
                // their own when it is replaced and are announced here once the refresh ends.
                RaisePropertyChanged(PropertyNames.ISSUES);
                RaisePropertyChanged(PropertyNames.HAS_ISSUES);
            });
        }
    }
}
