using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.G2Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace RENNOTIX.Base.Model.Budgets
{
    /// <summary>
    /// Configures the allocation of fixed amounts to runtime resource owners on out of memory pools in the resource build process.
    /// </summary>
    [XmlRoot("Budget")]
    public sealed class BudgetConfiguration
    {
        private List<Platform> platforms = new List<Platform>();
        private List<Override> overrides = new List<Override>();

        [XmlElement("Platform")]
        public List<Platform> Platforms { get { return this.platforms; } set { this.platforms = value; } }

        [XmlElement("Override")]
        public List<Override> Overrides { get { return this.overrides; } set { this.overrides = value; } }

        /// <summary>
        /// Loads tool settings from the specified file and adds any problems encountered to the collection of error messages.
        /// </summary>
        /// <param name="errors">Collection of error messages to add to.</param>
        /// <param name="settingsPath">The settings file path.</param>
        /// <returns>The read settings.</returns>
        public static BudgetConfiguration Load(ICollection<ErrorMessage> errors, string settingsPath)
        {
            // A missing file is not an error here: an empty document yields no Budget node, so the
            // loader below reports a warning and returns an empty configuration.
            var doc = File.Exists(settingsPath) ? LoadAndValidate(settingsPath) : new XmlDocument();
            // Problems are reported against the settings file even when it did not exist and an
            // empty document was used.
            return Load(errors, new FileOrigin(new FileInfo(settingsPath)), doc);
        }

        /// <summary>
        /// Load budget configuration from a stream.
        /// </summary>
        /// <param name="errors">Collection of error messages to add to.</param>
        /// <param name="stream">Stream to read from</param>
        /// <returns>The read budget configuration.</returns>
        public static BudgetConfiguration Load(ICollection<ErrorMessage> errors, Stream stream)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external entities and DTDs referenced by the stream are not
            // fetched; stream input also skips the schema validation done for files.
            doc.XmlResolver = null;
            doc.Load(stream);
            return Load(errors, new StringOrigin("<stream>"), doc);
        }



        /// <summary>
        /// Loads tool settings from the specified XmlDocument and adds any problems encountered to the collection of error messages.
        /// </summary>
        /// <param name="errors">Collection of error messages to add to.</param>
        /// <param name="origin">The origin to report problems against.</param>
        /// <param name="doc">The xml document to read the configuration from.</param>
        /// <returns>The read settings.</returns>
        public static BudgetConfiguration Load(ICollection<ErrorMessage> errors, IErrorMessageOrigin origin, XmlDocument doc)
        {
            BudgetConfiguration budgetConfig = null;
            // The Budget element is only found beneath a Settings element, at any depth; a
            // document whose root is Budget yields no match.
            XmlNodeList nodeList = doc.SelectNodes("//Settings/Budget");

            Load(errors, origin, nodeList, ref budgetConfig);

            // Both "no Budget node" and "Budget node failed to parse" end here, so callers always
            // receive a non-null configuration.
            if (budgetConfig == null)
            {
                errors.Add(new ErrorMessage("No budget configuration found.", new StringOrigin("Budget handling"), Severity.Warning));
                budgetConfig = new BudgetConfiguration();
            }

            return budgetConfig;
        }

        /// <summary>
        /// Loads budget configuration from the specified list of XmlNodes.
        /// Only the first tag is loaded, the rest will be ignored.
        /// </summary>
        /// <param name="errors">Collection of error messages to add to.</param>
        /// <param name="origin">The origin to report problems against.</param>
        /// <param name="nodeList">List of nodes</param>
        /// <param name="budgetConfig">The BudgetConfiguration to populate</param>
        public static void Load(ICollection<ErrorMessage> errors, IErrorMessageOrigin origin, XmlNodeList nodeList, ref BudgetConfiguration budgetConfig)
        {
            // Only the first node that deserializes is kept. If the first one fails to parse,
            // budgetConfig stays null and the next node is tried.
            foreach (XmlNode node in nodeList)
            {
                if (budgetConfig == null)
                {
                        // Callers may pass in a configuration that is already set, in which case
                        // every node in the list is reported as ignored.
                        budgetConfig = Load(errors, origin, node);
                }
                else
                {
                    errors.Add(new ErrorMessage("Additional budget configuration ignored.", origin, Severity.Warning));
                }
            }
        }

        /// <summary>
        /// XmlSerializer construction is costly, so one instance is shared for all loads.
        /// </summary>
        static readonly XmlSerializer budgetConfigurationSerializer = new XmlSerializer(typeof(BudgetConfiguration));
        static private BudgetConfiguration Load(ICollection<ErrorMessage> errors, IErrorMessageOrigin origin, XmlNode node)
        {
            BudgetConfiguration budgetConfig = null;

            XmlReader reader = new XmlNodeReader(node);
            try
            {
                budgetConfig = (BudgetConfiguration)BudgetConfiguration.budgetConfigurationSerializer.Deserialize(reader);
            }
            catch (InvalidOperationException e)
            {
                errors.Add(new ErrorMessage("Unable to parse budget configuration.", new StringOrigin("Budget handling"), Severity.Warning, e));
            }

            return budgetConfig;
        }

        private static XmlDocument LoadAndValidate(string settingsPath)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;
            // The reader honours schemaLocation hints inside the document as well as the sibling
            // .xsd.
            settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessSchemaLocation;
            // Schema problems can throw while loading because no ValidationEventHandler is
            // attached; a warning-level finding then stops the load as well.
            settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            var siblingSchemaPath = Path.Combine(Path.GetDirectoryName(settingsPath), Path.GetFileNameWithoutExtension(settingsPath) + ".xsd");
            if (File.Exists(siblingSchemaPath))
                settings.Schemas.Add(null, siblingSchemaPath);

            XmlDocument doc;
            using (Stream streamReader = new FileStream(settingsPath, FileMode.Open, FileAccess.Read))
            {
                var uri = @"file:///" + Path.Combine(Path.GetDirectoryName(settingsPath), Path.GetFileNameWithoutExtension(settingsPath) + ".xsd");
                // The base URI lets relative schema locations resolve against the settings file's
                // folder.
                var reader = XmlReader.Create(streamReader, settings, uri);
                doc = new XmlDocument();
                doc.Load(reader);
            }
            return doc;
        }
    }
}
