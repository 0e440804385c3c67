/*
 * Wraps a LegacyContract for display, exposing fields of its Metadata as read-only properties. No
 * values are cached, so each property read goes to the model's current metadata.
 */
using System;
using RENNOTIX.Editor.Services.Online;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Editor.Addons.ContractBrowser
{
    internal class ContractViewModel
    {
        private readonly LegacyContract model;

        public ContractViewModel(LegacyContract model)
        {
            // Every property reads this.model.Metadata, so the model passed in must not be null.
            G2Debug.AssertNotNull(model);
            this.model = model;
        }

        /// <summary>
        /// The Guid comes straight from the metadata and identifies the contract.
        /// </summary>
        public Guid Id
        {
            get { return this.model.Metadata.Id; }
        }

        public string CreatorUserId
        {
            get { return this.model.Metadata.CreatorUserId; }
        }

        public DateTime CreationTimestamp
        {
            get { return this.model.Metadata.CreationTimestamp; }
        }

        public string Title
        {
            get { return this.model.Metadata.Title; }
        }

        public string Description
        {
            get { return this.model.Metadata.Description; }
        }

        public string ScenePath
        {
            get { return this.model.Metadata.ScenePath; }
        }
    }
}
