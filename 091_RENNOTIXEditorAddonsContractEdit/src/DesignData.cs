/*
 * Builds one sample ContractViewModel once, in static fields, from a LegacyContract with generated
 * ids, two game changers and three references to one issue. The instance properties only hand back
 * these shared objects, so every instance shows the same data.
 */
using System;
using System.Linq;
using RENNOTIX.Editor.Services.Online;
using RENNOTIX.Editor.Addons.ContractEditor.ViewModels;
using RENNOTIX.Tools.G2Utility.Threading;

namespace RENNOTIX.Editor.Addons.ContractEditor
{
    class DesignData
    {
        /// <summary>
        /// One issue object, referenced three times in the issue list below.
        /// </summary>
        private static readonly ContractIssue CONTRACT_ISSUE = new ContractIssue(
            "Super bad and long serialization error of dooom!");

        /// <summary>
        /// Source is ASSEMBLY, so the ContractViewModel constructor takes ContractFilePath as its
        /// file path and asserts that it has a value.
        /// </summary>
        private static readonly ContractViewModel SELECTED_CONTRACT = new ContractViewModel(
            new LegacyContract
            {
                Metadata = new Metadata
                {
                    Id = Guid.NewGuid(),
                    Title = "A contract!",
                    Description = "Some Detailed Contract",
                    ScenePath = "Some scene path",
                    CreationTimestamp = DateTime.Now,
                    CreatorUserId = (Guid.NewGuid()).ToString()
                },
                Data = new Data
                {
                    GameChangers = (new[]
                    {
                        new GameChanger { Id = Guid.NewGuid() },
                        new GameChanger { Id = Guid.NewGuid() }
                    })
                },
                EditData = new EditData
                {
                    Source = ContractSource.ASSEMBLY,
                    ContractFilePath = @"C:\Some Directory\",
                    Issues = ((new[] {CONTRACT_ISSUE, CONTRACT_ISSUE, CONTRACT_ISSUE}).AsEnumerable())
                }
            },
            new CrossThreadInvoker());

        /// <summary>
        /// The same selected contract instance repeated four times, not four separate contracts.
        /// </summary>
        private static readonly ContractViewModel[] PINNED_CONTRACTS =
            new [] {SELECTED_CONTRACT, SELECTED_CONTRACT, SELECTED_CONTRACT, SELECTED_CONTRACT };

        public ContractViewModel SelectedContract
        {
            get { return SELECTED_CONTRACT; }
            // The setter discards any value, so the selection never changes.
            set { }
        }

        public ContractViewModel[] PinnedContracts
        {
            get { return PINNED_CONTRACTS; }
        }

        /// <summary>
        /// Always true.
        /// </summary>
        public bool IsSelectionFrozen
        {
            get { return true; }
        }
    }
}
