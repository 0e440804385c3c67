/*
 * Opens an Excel workbook through COM interop and checks that it is an exported workbook this code
 * can read. It rebuilds the original conversations from custom XML parts that a metadata part
 * points to, and checks the numeric "Version" document property. Only when neither step recorded
 * an error does it copy the first worksheet's cells into a two-dimensional string array. Problems
 * are collected into warning and error lists and returned as a ValidationResult. The workbook is
 * closed and Excel is quit in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using RENNOTIX.Apps.Sweet.SweetDLL.Exporter;
using RENNOTIX.Tools.G2Utility;  // for EnumerableUtil.IsEmpty()
using RENNOTIX.Apps.Sweet.SweetDLL.ExcelUtilities;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Importer
{
    public class ExportedExcelDocumentReader
    {
        public ExportedExcelDocumentReader()
        {
            OriginalConversations = new ConversationModel[] { };
            // Starts as a 0x0 array, so a read that fails validation leaves callers with empty
            // data rather than null.
            ImportedValues = new string[0, 0];
        }

        public ConversationModel[] OriginalConversations { get; private set; }

        public string[,] ImportedValues { get; private set; }

        public ValidationResult Read(string filename)
        {
            var app = new ApplicationClass();
            var workbook = ExcelUtilities.ExcelUtilities.ReadExcelFile(app, filename);
            var sheets = workbook.Worksheets;
            // Excel collections are 1-based, so index 1 is the first sheet.
            var worksheet = (Worksheet)sheets[1];

            var warnings = new ErrorList();
            var errors = new ErrorList();

            try
            {
                // The iterator is lazy, so ToArray runs it here, inside the try. Its errors are
                // therefore in the list before the version check adds its own.
                this.OriginalConversations = LoadOriginalConversations(workbook, warnings, errors).ToArray();

                ValidateWorkbookType(workbook, errors);

                // Any error from either step skips the cell read, so ImportedValues keeps its
                // previous value.
                if (EnumerableUtil.IsEmpty(errors))
                {
                    var lastCell = worksheet.GetLastCell();
                    // Reads the block from A1 to the row and column of the cell that GetLastCell
                    // returns.
                    this.ImportedValues = ExcelUtilities.ExcelUtilities.ReadValuesFromWorksheet(worksheet, 1, 1, lastCell.Row, lastCell.Column);
                }
            }
            finally
            {
                // Runs even when loading throws, so the Excel process is not left open.
                ReleaseExcelResources(app, workbook, worksheet, sheets);
            }

            return new ValidationResult(warnings, errors);
        }

        private static void ValidateWorkbookType(Workbook workbook, ErrorList errors)
        {
            // A missing property gives a null value. That produces one fatal error, and the
            // version comparison is skipped.
            var version = workbook.GetCustomDocumentPropertyAsNumber("Version");

            if (!version.HasValue)
            {
                errors.Add("Fatal: The given document does not have a version number embedded as document property.");
                return;
            }

            // Version 1 or lower passes. Version 2, for example, adds "The document version 2 is
            // unexpected. Cannot process documents newer than version 1."
            if (version.Value > 1)
            {
                const string Msg = "The document version {0} is unexpected. Cannot process documents newer than version {1}.";
                errors.Add(string.Format(Msg, version, 1));
            }
        }

        private static void ReleaseExcelResources(Application app, Workbook workbook, Worksheet worksheet, Sheets sheets)
        {
            // Order matters: close the workbook, then quit Excel, then pass the COM wrappers to
            // ClobberRuntimeCallableWrappers.
            workbook.Close(Missing.Value, Missing.Value, Missing.Value);
            app.Quit();
            Utilities.ClobberRuntimeCallableWrappers(worksheet, sheets, workbook, app);
        }

        /// <summary>
        /// Yields one conversation for each metadata entry. An entry that loads as null adds an
        /// error and is skipped. When no metadata part exists, it adds a single error and yields
        /// nothing.
        /// </summary>
        private static IEnumerable<ConversationModel> LoadOriginalConversations(Workbook workbook, ErrorList warnings, ErrorList errors)
        {
            var xml = FindCustomXmlMetadata(workbook);

            if (xml != null)
            {
                foreach (var entry in xml.ConversationModelMetadata)
                {
                    var customXmlPart = workbook.CustomXMLParts.SelectByID(entry.CustomXmlPartId);
                    // The part's XML text is turned into UTF-8 bytes so it can be handed to the
                    // stream-based factory.
                    using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(customXmlPart.XML)))
                    {
                        var conversation = ConversationModelFactory.LoadFromStream(stream, entry.OriginalFilePath, warnings, true);

                        if (conversation == null)
                        {
                            errors.Add("Could not load conversation from original path " + entry.OriginalFilePath);
                            continue;
                        }

                        yield return conversation;
                    }
                }
            }
            else
            {
                errors.Add("The workbook does not contain metadata necessary to retrieve original conversation information.");
            }
        }

        /// <summary>
        /// Only the first part whose XML text contains the marker is parsed. Later matches are
        /// ignored, and null means none was found.
        /// </summary>
        private static CustomXmlMetadata FindCustomXmlMetadata(Workbook workbook)
        {
            foreach (CustomXMLPart customXmlPart in workbook.CustomXMLParts)
            {
                if (customXmlPart.XML.Contains(CustomXmlMetadata.MARKER_ID))
                {
                    var xmlMetadata = Utilities.ParseFromXaml<CustomXmlMetadata>(customXmlPart.XML);
                    return xmlMetadata;
                }
            }

            return null;
        }
    }
}
