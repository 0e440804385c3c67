/*
 * Rewrites the resource ID of each reported property to its localized wavebank form and writes it
 * back to the entity.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Base.Model.EntityValidation
{
    internal sealed class LocalizedWavebankFix : IFix
    {
        private List<Issue> issues;

        public LocalizedWavebankFix(List<Issue> issues)
        {
            this.issues = issues;
        }

        public bool Apply(IEntityCommands entityCommands, IErrorMessageContext context)
        {
            foreach (Issue issue in issues)
            {
                string rID = issue.ResourceID.ToString();
                // The first path segment after Dialogue/ becomes English, so
                // .../Dialogue/French/a.wavebank turns into .../Dialogue/English/a.wavebank. IDs
                // without that prefix pass through unchanged.
                rID = Regex.Replace(rID, @"(\[assembly:/Sound/Localization/Dialogue/)[^/]+(/.+)", (m => string.Format("{0}English{1}", m.Groups[1].ToString(), m.Groups[2].ToString())));

                // Every occurrence of .wavebank is replaced, so the example ends as
                // .../Dialogue/English/a.localized-wavebank.
                rID = rID.Replace(".wavebank", ".localized-wavebank");
                issue.EntityData.SetPropertyValue(issue.PropertyInfo.Name, new ResourceID(rID));
            }

            return true;
        }

        public class Issue
        {
            public EntityData EntityData { get; set; }
            public ResourceID ResourceID { get; set; }
            public PropertyInfo PropertyInfo { get; set; }
        }
    }
}
