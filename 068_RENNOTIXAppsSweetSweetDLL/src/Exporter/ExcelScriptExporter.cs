/*
 * Exports Sweet conversations to an Excel workbook through Excel COM interop, with one worksheet
 * row per exported dialog item under a grey header row. The base exporter is expected to call
 * DoBeginExport first, then BeginExportConversation and DoExportDialogItem for each conversation
 * and item, and finally DoEndExport. DoBeginExport writes the header cells, sizes the shared
 * Values array and embeds each conversation as a custom XML part. Dialog rows are collected in
 * Values, with out-of-date translation cells colored directly on the sheet. DoEndExport copies
 * Values to the sheet in one call, then formats the columns, adds the version property, saves and
 * shuts Excel down.
 */
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Apps.Sweet.SweetDLL.ExcelUtilities;
using RENNOTIX.Tools.G2Utility;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Exporter
{
    /// <summary>
    /// Write out a Sweet document to an Excel file
    /// </summary>
    public class ExcelScriptExporter : ScriptExporter
    {
        /// <summary>
        /// The key for the Document property holding the document version
        /// </summary>
        public const string DOCUMENT_VERSION_NAME = "Version";

        /// <summary>
        /// The version of the Sweet Excel document format
        /// </summary>
        public const int DOCUMENT_VERSION = 1;

        #region Constants

        // the standard excel colors
        private const int COLOR_INDEX_WHITE = 0;

        private const int COLOR_INDEX_GREY = 15;
        private const int COLOR_INDEX_RED = 22;
        private const int COLOR_INDEX_YELLOW = 27;

        // the cutoff wrap for excel display
        private const double MAX_COLUMN_WIDTH = 100.0;

        #endregion Constants

        #region Fields

        private readonly Application app;
        private readonly Workbook workBook;
        private readonly Worksheet workSheet;
        /// <summary>
        /// Range anchored at A1, so cells[row, column] addresses the same absolute 1-based
        /// worksheet coordinates.
        /// </summary>
        private readonly Range cells;
        /// <summary>
        /// Worksheet row for the next exported item; row 1 is the header, so the item's row in
        /// Values is currentRow - 2.
        /// </summary>
        private int currentRow = 2;
        /// <summary>
        /// Language display names taken from the first script found; the header builder reads them
        /// later to title the language columns.
        /// </summary>
        private IEnumerable<string> supportedLanguageDisplayNames;

        public readonly ExcelScriptExporterOptions options;

        #endregion Fields

        /// <summary>
        /// Initializes a new instance of the <see cref="ExcelScriptExporter" /> class which creates a fresh Excel document.
        /// </summary>
        /// <param name="exportExportFilePath"></param>
        /// <param name="options">Options, influencing the output.</param>
        public ExcelScriptExporter(string exportExportFilePath, ExcelScriptExporterOptions options = null)
            : base(exportExportFilePath)
        {
            // Starts its own Excel instance; it stays open until DoEndExport calls Quit, so an
            // export that never reaches DoEndExport leaves it running.
            app = new ApplicationClass();
            workBook = app.Workbooks.Add(Missing.Value);
            workSheet = (Worksheet) workBook.Worksheets[1];
            // Keeps a single-cell range at A1; later writes go through it, and DoEndExport
            // releases it with the other COM objects.
            cells = workSheet.Cells[1, 1];

            // With no options passed, the default options are used, so the options field is never
            // null.
            this.options = options ?? new ExcelScriptExporterOptions();
        }

        /// <summary>
        /// The standard columns of a Sweet Excel document and their index.
        /// </summary>
        private IDictionary<int, string> StandardColumns
        {
            get
            {
                // Built anew on each read; Count is 6, which fixes where language columns begin
                // (zero-based index 6, Excel column 7).
                return new Dictionary<int, string>
                {
                    {0, "Conversation"},
                    {1, "Line"},
                    {2, "Action"},
                    {3, "Character"},
                    {4, "Parenthetical"},
                    {5, "Sound Filename"}
                };
            }
        }

        /// <summary>
        /// The dictionary holding name value pairs of the Sweet Excel document properties
        /// </summary>
        private IDictionary<string, object> DocumentProperties
        {
            get
            {
                // Holds the version entry with the literal 1, the same value as DOCUMENT_VERSION.
                return new Dictionary<string, object> {{DOCUMENT_VERSION_NAME, 1}};
            }
        }

        /// <summary>
        /// The number of rows excluding the header row
        /// </summary>
        private int RowCount
        {
            // Values has one row per dialog item in all conversations, counted before filtering,
            // so rows for skipped items stay null.
            get { return Values.GetLength(0); }
        }

        /// <summary>
        /// The number of columns
        /// </summary>
        private int ColumnCount
        {
            get { return Values.GetLength(1); }
        }

        #region Overrides of ScriptExporter

        /// <summary>
        /// Header cells are written before Values exists, because their count sets the array width.
        /// </summary>
        protected override bool DoBeginExport(IEnumerable<ConversationModel> conversations, out string errorMsg)
        {
            errorMsg = String.Empty;

            // calc all kinds of values
            var conversationModels = conversations as ConversationModel[] ?? conversations.ToArray();
            // Also stores the language display names in the field the header builder reads.
            var columnHeaderCells = PopuplateColumnHeaderCells(conversationModels);

            // init the values array
            Values = new object[CountLines(conversationModels), columnHeaderCells.Length];
            // Each conversation's XML is stored inside the workbook along with the file path it
            // came from.
            AddConversationsAsCustomXmlParts(conversationModels);

            return true;
        }

        /// <summary>
        /// The steps run in order: AutoFit needs the values already on the sheet, the width clamp
        /// reads AutoFit's result, and the version property must be added before SaveAs writes the
        /// file.
        /// </summary>
        protected override bool DoEndExport(out string errorMsg)
        {
            errorMsg = String.Empty;

            // we're done; dump the values array into the worksheet
            DumpValuesIntoWorksheet();
            FormatColumns();
            ColorizeCells();
            AddDocumentProperties();

            // save the document
            workBook.SaveAs(ExportFilePath,
                            XlFileFormat.xlWorkbookNormal,
                            Missing.Value,
                            Missing.Value,
                            Missing.Value,
                            Missing.Value,
                            XlSaveAsAccessMode.xlShared,
                            Missing.Value,
                            Missing.Value,
                            Missing.Value,
                            Missing.Value,
                            Missing.Value);

            // close and release
            workBook.Close(Missing.Value, Missing.Value, Missing.Value);
            // Close runs before Quit so that the workbook no longer belongs to the Excel instance
            // when that instance exits.
            app.Quit();

            // Hands the cached COM objects to Utilities.ClobberRuntimeCallableWrappers after Excel
            // has quit.
            Utilities.ClobberRuntimeCallableWrappers(cells, workSheet, workBook, app);

            // return success
            return true;
        }

        protected override void BeginExportConversation(ConversationModel conversation)
        {
            // Draws the divider on the row that the conversation's first exported item will
            // occupy, since currentRow has not moved yet.
            DrawBorderOnTopOfCurrentRow();
        }

        protected override void DoExportDialogItem(DialogItemModel di)
        {
            if (MustExportDialog(di))
            {
                var dict = CreateRow(di);
                // Keys of the row dictionary are zero-based column indexes into Values.
                EnumerableUtil.ForEach(dict, kvp => { Values[currentRow - 2, kvp.Key] = kvp.Value; });

                // Must run before currentRow++ so the colored cells are in the same worksheet row
                // as the values.
                MarkOutOfDateTranslations(di);

                // next row if everything went well
                currentRow++;
            }
        }

        /// <summary>
        /// Items without a translation are never exported; with ExportOnlyOutOfDateLines set, only
        /// items with a language out of date against the script's approval language are kept.
        /// </summary>
        private bool MustExportDialog(DialogItemModel di)
        {
            if (!di.HasTranslation())
            {
                return false;
            }
            if (options.ExportOnlyOutOfDateLines)
            {
                var approvalLanguageCode = di.ParentConversationModel.ParentScript.ApproveToLanguage;
                return di.Translations.HasOutOfDateLanguages(approvalLanguageCode);
            }
            return true;
        }

        /// <summary>
        /// Colors the cells of the current worksheet row directly, while the values arrive later in
        /// one bulk write.
        /// </summary>
        private void MarkOutOfDateTranslations(DialogItemModel di)
        {
            ScriptModel scriptModel = di.ParentConversationModel.ParentScript;
            var approvalLanguageCode = scriptModel.ApproveToLanguage;
            // 6 standard columns + 1 gives Excel column 7, the first language column; each
            // supported code then moves one column right, in the order the headers use.
            var columnIndex = this.StandardColumns.Count + 1;
            foreach (string code in scriptModel.SupportedLanguageCodes)
            {
                if (di.Translations.IsOutOfDate(code, approvalLanguageCode))
                {
                    // column index is 1 based
                    SetCellColorIndex(currentRow, columnIndex, ExcelUtilities.ExcelUtilities.GetNearestExcelColorIndex(System.Drawing.Color.Khaki));
                }
                columnIndex++;
            }
        }

        #endregion Overrides of ScriptExporter

        #region Private methods

        /// <summary>
        /// Builds the header row and writes it straight to row 1; the returned array's length is
        /// the column count of Values.
        /// </summary>
        private CellData[] PopuplateColumnHeaderCells(IEnumerable<ConversationModel> conversations)
        {
            supportedLanguageDisplayNames = GetSupportedLanguageDisplayNames(conversations);
            var customColumns = GetCustomColumnDisplayNames(conversations);
            var headerCells = CreateColumnHeaderCells(customColumns).ToArray();
            EnumerableUtil.ForEach(headerCells, SetCell);
            return headerCells;
        }

        /// <summary>
        /// Adds one custom XML part per conversation, then a final metadata part that maps each
        /// part Id to the conversation's FullPath.
        /// </summary>
        private void AddConversationsAsCustomXmlParts(IEnumerable<ConversationModel> conversations)
        {
            var metaData = new CustomXmlMetadata();
            foreach (ConversationModel conversation in conversations)
            {
                var conversationXml = conversation.SaveToString();
                var part = workBook.CustomXMLParts.Add(conversationXml);
                var conversationModelMetadata = new ConversationModelMetadata
                {
                    CustomXmlPartId = part.Id,
                    OriginalFilePath = conversation.FullPath
                };
                metaData.ConversationModelMetadata.Add(conversationModelMetadata);
            }
            var metaDataXml = Utilities.SerializeToXamlString(metaData);
            workBook.CustomXMLParts.Add(metaDataXml);
        }

        private void AddDocumentProperty(KeyValuePair<string, object> property)
        {
            ExcelUtilities.ExcelUtilities.AddCustomDocumentProperty(workBook, property);
        }

        /// <summary>
        /// CellData is a struct, so each yield hands out a copy, and changing data afterwards does
        /// not alter cells already returned.
        /// </summary>
        private IEnumerable<CellData> CreateColumnHeaderCells(IEnumerable<string> customColumnDisplayNames)
        {
            // all columns in one row with heading
            CellData data = new CellData { rowIndex = 1, colorIndex = COLOR_INDEX_GREY };
            foreach (var kvp in StandardColumns)
            {
                data.columnIndex = kvp.Key + 1; // key is 0 based, range 1 based
                data.cellValue = kvp.Value;
                yield return data;
            }
            // Example: with languages English and German and one custom column Notes, the headers
            // go to columns 7 "Dialog (English)", 8 "Dialog (German)" and 9 "Notes".
            data.columnIndex = StandardColumns.Count + 1;    // standard one more than the array index

            // localization
            foreach (var cellHeaderName in GetLanguageColumnTitles(supportedLanguageDisplayNames).Concat(customColumnDisplayNames))
            {
                data.cellValue = cellHeaderName;
                yield return data;
                data.columnIndex++;
            }
        }

        /// <summary>
        /// Writes the value and applies a fill only when colorIndex is set; header cells come out
        /// grey.
        /// </summary>
        private void SetCell(CellData data)
        {
            cells[data.rowIndex, data.columnIndex] = data.cellValue;

            // if color index was set, apply it
            if (data.colorIndex.HasValue)
            {
                SetCellColorIndex(data.rowIndex, data.columnIndex, data.colorIndex.Value);
            }
        }

        private void SetCellColorIndex(int rowIndex, int columnIndex, int colorIndex)
        {
            ((Worksheet)cells.Worksheet).Cells[rowIndex, columnIndex].Interior.ColorIndex = colorIndex;
        }


        private void DumpValuesIntoWorksheet()
        {
            // Writes the whole array into the block starting at row 2, column 1; e.g. 10 rows and
            // 9 columns fill A2 to I11.
            ExcelUtilities.ExcelUtilities.DumpValuesIntoWorksheet(workSheet, Values, 2, 1, RowCount + 1, ColumnCount);
        }

        /// <summary>
        /// AutoFit runs over every column from A1 to the last used cell, then AutoFilter adds
        /// filter dropdowns to the header.
        /// </summary>
        private void FormatColumns()
        {
            // reset all column widths
            Range first = workSheet.Cells[1, 1];
            Range last = ExcelUtilities.ExcelUtilities.GetLastCell(workSheet);
            var range = workSheet.get_Range(first, last);

            // format columns
            range.EntireColumn.AutoFit();
            range.AutoFilter(1, Missing.Value, XlAutoFilterOperator.xlAnd, Missing.Value, true);

            // ensure that the text is readable on the screen: 100 is a good limit
            EnsureCellsAreReadable(MAX_COLUMN_WIDTH);
        }

        private void ColorizeCells()
        {
        }

        private void AddDocumentProperties()
        {
            EnumerableUtil.ForEach(DocumentProperties, AddDocumentProperty);
        }

        /// <summary>
        /// Walks each column by its header cell; a width over the limit is cut to that limit and
        /// wrapping is turned on from the header down to the last data row, RowCount + 1.
        /// </summary>
        private void EnsureCellsAreReadable(double maxColumnWidth)
        {
            foreach (var index in Enumerable.Range(1, ColumnCount))
            {
                var cell = workSheet.Cells[1, index];
                object width = cell.ColumnWidth;
                // The type check ensures the value is a double before it is cast and compared.
                if (width is double && (double) width > maxColumnWidth)
                {
                    cell.ColumnWidth = maxColumnWidth;
                    // apply wrapping
                    object last = workSheet.Cells[RowCount + 1, index];
                    workSheet.Range[cell, last].WrapText = true;
                }
            }
        }

        /// <summary>
        /// Returns a sparse map of zero-based column to text, where standard columns take keys 0 to
        /// 5, translations follow in supported-code order, and custom columns come after them.
        /// </summary>
        private Dictionary<int, string> CreateRow(DialogItemModel dialogItem)
        {
            var ownerConversation = dialogItem.ParentConversationModel;

            // Example: conversation "Intro" with UniqueId 42 gives "Intro<42>"; the invariant
            // culture keeps the number format the same on every machine.
            var conversationString = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}<{1}>", ownerConversation.Name, ownerConversation.UniqueId);
            var uniqueIdString = Convert.ToString(dialogItem.UniqueId, System.Globalization.CultureInfo.InvariantCulture);

            // distinguish UNIX and Windows newlines
            string action = ConvertToUnixNewLines(dialogItem.Action ?? string.Empty);

            // distinguish UNIX and Windows newlines
            string parenthetical = ConvertToUnixNewLines(dialogItem.Parenthetical ?? string.Empty);

            // Action and Parenthetical are normalized to LF, with null becoming empty, while
            // CharacterName and SoundFile are stored as they are.
            var newRow = new Dictionary<int, string>()
            {
                {0, conversationString},
                {1, uniqueIdString},
                {2, action},
                {3, dialogItem.CharacterName},
                {4, parenthetical},
                {5, dialogItem.SoundFile},
            };
            int column = newRow.Count;

            string[] codes = ownerConversation.ParentScript.SupportedLanguageCodes.ToArray();
            // With no languages an empty cell is written without advancing the column, so custom
            // columns stay under their headers; with languages present, one cell per code.
            if (codes.Any())
            {
                foreach (string code in codes)
                {
                    newRow[column++] = dialogItem.ObtainTranslation(code);
                }
            }
            else
            {
                newRow[column] = string.Empty;
            }

            // Custom columns come from the item's own script, while the headers came from the
            // first script found, so both have to list the same columns in the same order.
            foreach (var kvp in ownerConversation.ParentScript.CustomColumns)
            {
                // The ActorName column is filled with the actor found for the character; when no
                // actor matches, the key is left out and the cell stays null, but the column still
                // advances.
                if (kvp.Key == "ActorName")
                {
                    var actor = ownerConversation.ParentScript.FindActorForCharacter(dialogItem.CharacterName);
                    if (actor != null)
                        newRow[column] = actor.Name;
                }
                else
                    newRow[column] = dialogItem.ObtainCustomColumnValue(kvp.Key);
                
                column++;
            }

            return newRow;
        }

        private void DrawBorderOnTopOfCurrentRow()
        {
            // Medium continuous top border across the whole worksheet row.
            Border border = ((Range)workSheet.Rows[currentRow, Missing.Value]).Borders[XlBordersIndex.xlEdgeTop];
            border.Weight = XlBorderWeight.xlMedium;
            border.LineStyle = XlLineStyle.xlContinuous;
            border.ColorIndex = XlColorIndex.xlColorIndexAutomatic;
        }

        private static IEnumerable<string> GetLanguageColumnTitles(IEnumerable<string> languageDisplayNames)
        {
            // Each language name becomes a header such as "Dialog (German)".
            return languageDisplayNames.Select(lang => "Dialog (" + lang + ")");
            
        }

        private static ScriptModel GetScriptModelOrDefault(IEnumerable<ConversationModel> conversations)
        {
            // Gives the script of the first conversation that has one, or null when none has one
            // or the sequence is empty.
            var conversation = conversations.FirstOrDefault(c => c.ParentScript != null);
            return conversation != null ? conversation.ParentScript : null;
        }


        private static IEnumerable<string> GetSupportedLanguageDisplayNames(IEnumerable<ConversationModel> conversations)
        {
            ScriptModel script = GetScriptModelOrDefault(conversations);
            if (script != null)
                return script.SupportedLanguages.Select(kvp => kvp.Value);

            return Enumerable.Empty<string>();
        }


        private static IEnumerable<string> GetCustomColumnDisplayNames(IEnumerable<ConversationModel> conversations)
        {
            ScriptModel script = GetScriptModelOrDefault(conversations);
            if (script != null)
                return script.CustomColumns.Select(kvp => kvp.Value);

            return Enumerable.Empty<string>();
        }

        private static string ConvertToUnixNewLines(string text)
        {
            // Only CRLF pairs become LF; a lone CR is kept as it is.
            return text.Replace("\r\n", "\n");
        }

        private static int CountLines(IEnumerable<ConversationModel> conversations)
        {
            // Counts every dialog item whether or not it is exported, so this gives the number of
            // rows in Values.
            return conversations.Sum(conv => conv.DialogItemCount);
        }

        #endregion Private methods

        /// <summary>
        /// Describes one cell to write: 1-based row and column, its text, and an optional fill
        /// color index.
        /// </summary>
        private struct CellData
        {
            public int rowIndex;
            public int columnIndex;
            public string cellValue;
            public int? colorIndex;
        }
    }
}
