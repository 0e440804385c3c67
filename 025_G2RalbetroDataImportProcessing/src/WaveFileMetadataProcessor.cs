/*
 * Finds voice WAV files among the given paths, lists them in a dialog, and rewrites each file's
 * stored last-modified timestamp with a per-language time read from an exported Excel workbook.
 * ProcessFiles keeps paths with a .wav extension and, only if any lies under an "originals/voices"
 * folder, loads a language-name-to-code table from the project's languages ini and opens the form.
 * A background task fills waveFileInfos, which the form's event handlers then share. Opening a
 * workbook sets NewLastModifiedAt for matching dialog items, and a write request applies the
 * changed timestamps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Apps.Sweet.SweetDLL.Importer;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;
using G2RalbetroDataImportProcessing.Properties;

namespace G2RalbetroDataImportProcessing
{
    public class WaveFileMetadataProcessor
    {
        private const string WAVE_FILE_EXTENSION = ".wav";
        private const string LOG_TAG = "wavefile meta data processor";

        /// <summary>
        /// Static, so every instance shares it; keyed by the ini's display name, with a later entry
        /// of the same name overwriting an earlier one, and never cleared between calls.
        /// </summary>
        private static readonly Dictionary<string, string> languageToCode = new Dictionary<string, string>();
		/// <summary>
		/// Starts empty so handlers see zero files until gathering finishes; the background task
		/// replaces the whole array instead of filling it in place.
		/// </summary>
		private WaveFileInfo[] waveFileInfos = new WaveFileInfo[0];

        public WaveFileMetadataProcessor()
        {

        }

        private static WaveFileMetadataProcessor instance;
        /// <summary>
        /// Lazily creates one shared instance on first access; Main builds its own instance and
        /// does not go through this property.
        /// </summary>
        public static WaveFileMetadataProcessor Instance
        {
            get
            {
                return instance ?? (instance = new WaveFileMetadataProcessor());
            }
        }

        /// <summary>
        /// Uses the first open form as dialog owner, else wraps the process main window handle;
        /// yields null when neither exists.
        /// </summary>
        private IWin32Window OwnerWindow
        {
            get
            {
                IWin32Window form = System.Windows.Forms.Application.OpenForms.OfType<IWin32Window>().FirstOrDefault();
                if (form == null)
                {
                    var processWindowHandle = Process.GetCurrentProcess().MainWindowHandle;
                    if (IntPtr.Zero != processWindowHandle)
                    {
                        form = new Win32Windows(processWindowHandle);
                    }
                }

                return form;
            }
        }

        /// <summary>
        /// CodeBase is a file URI, so Uri.LocalPath turns it into a normal directory path; it is
        /// only used in the project-path error message.
        /// </summary>
        private static string AssemblyDirectory
        {
            get
            {
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                return Path.GetDirectoryName(new Uri(codeBase).LocalPath);
            }
        }

        /// <summary>
        /// Returns true both when no voice file is present (no dialog is shown) and when the dialog
        /// closes with OK. Distinct compares paths case-sensitively, so "A.wav" and "a.wav" both
        /// stay.
        /// </summary>
        public bool ProcessFiles(IEnumerable<string> filePaths)
        {
            var result = DialogResult.OK;
            var waveFilePaths = GetWaveFilePaths(filePaths).Distinct().ToArray();
            if (ContainsVoiceWaveFiles(waveFilePaths))
            {
                BuildLanguageCodeLookup();
                result = ShowWaveFileProcessorForm(waveFilePaths);
            }

            return result == DialogResult.OK;
        }

        /// <summary>
        /// Throws InvalidOperationException when the project path is unknown or the languages ini
        /// is missing, and the exception propagates out of ProcessFiles.
        /// </summary>
        private void BuildLanguageCodeLookup()
        {
            var projectPath = ProjectPath.Path;
            if (projectPath != null)
            {
                var languageFile = Path.Combine(projectPath, ProjectPath.GetSettingsString("G2", "LanguagesIni"));
                if (File.Exists(languageFile))
                {
                    foreach (var entry in LanguagesIniReader.ReadEntriesFromIniFile(languageFile))
                    {
                        languageToCode[entry.ralbetroDisplayName] = entry.code;
                    }
                }
                else
                {
                    throw new InvalidOperationException(Resources.ErrorLanguagesIniNotFound);
                }
            }
            else
            {
                throw new InvalidOperationException(string.Format(Resources.ErrorProjectPathCouldNotBeDetected, AssemblyDirectory));
            }
        }

        /// <summary>
        /// Handlers are attached and input is disabled before the dialog opens, so the user cannot
        /// act until gathering has finished and AllowInput(true) runs.
        /// </summary>
        private DialogResult ShowWaveFileProcessorForm(string[] waveFilePaths)
        {
            var form = new WaveFileMetadataProcessorForm { ShowDataInput = true };
            form.ShowDebugGroup = false;
            form.ExcelFileOpened += form_ExcelFileOpened;
            form.MetadataWritesRequested += form_MetadataWritesRequested;
            form.WavefileLocationOpened += form_WavefileLocationOpened;
            form.WavefileOpened += form_WavefileOpened;

            form.AllowInput(false);
            form.Clear();

            // The handle must exist before gathering starts, so that Invoke can marshal to it.
            var formHandle = form.Handle;
            // Not awaited: ShowDialog blocks this thread while the task reports progress to the
            // form.
            AddWaveFileEntriesToFormAsync(waveFilePaths, form);

            return form.ShowDialog(OwnerWindow);
        }

        /// <summary>
        /// The form is passed as the IProgress sink; the final table update is marshalled with
        /// Invoke because the task runs off the UI thread.
        /// </summary>
        private void AddWaveFileEntriesToFormAsync(string[] waveFilePaths, WaveFileMetadataProcessorForm form)
        {
            Task.Run(() =>
                {
					// gather information
                    this.waveFileInfos = GatherInformations(waveFilePaths, form);

                    // and modify form afterwards in ui thread
                    form.Invoke((MethodInvoker)delegate
                    {
						// let this progress bar looks good when there is nothing to do
						form.Report(System.Tuple.Create(this.waveFileInfos.Length, this.waveFileInfos.Length, (WaveFileInfo)null));
						form.ShowProgress = false;

                        // Rows are added only after every file has been gathered, in one pass.
                        AddWaveFileEntries(form);
                        form.AllowInput(true);
                    });
                });
        }

		/// <summary>
		/// A path outside "originals/voices" gets a null language name and code, and a name missing
		/// from the lookup gets a null code; a failure to read the timestamp is traced and marks
		/// the entry invalid instead of aborting the batch.
		/// </summary>
		private WaveFileInfo GatherInformation(string wavefilePath)
		{
            var languageName = GetLanguageNameForPath(wavefilePath);
			var waveFileInfo = new WaveFileInfo
			{
				Path = wavefilePath,
				LanguageName = languageName,
				LanguageCode = languageName == null ? null : GetLanguageCodeOrDefault(languageName),
				IsValid = true,
			};

			try
			{
				waveFileInfo.OriginalLastModifiedAt = WaveFileTagger.GetLastModifiedTimestamp(wavefilePath);
			}
			catch (Exception e)
			{
				TraceSink.TraceError(LOG_TAG, "reading timestamp for {0} failed: {1}", wavefilePath, e.Message);
				waveFileInfo.IsValid = false;
			}

            return waveFileInfo;
		}

		/// <summary>
		/// Reports (step, total, info) after each file, with step running 1..n, so the last report
		/// equals the total.
		/// </summary>
		private WaveFileInfo[] GatherInformations(string[] waveFilePaths, IProgress<Tuple<int, int, WaveFileInfo>> progress)
		{
            var waveFileInfos = new List<WaveFileInfo>(waveFilePaths.Length);

            int step = 0;
            foreach (var waveFilePath in waveFilePaths)
			{
				var waveFileInfo = GatherInformation(waveFilePath);
				waveFileInfos.Add(waveFileInfo);
				progress.Report(Tuple.Create(++step, waveFilePaths.Length, waveFileInfo));
			}

			return waveFileInfos.ToArray();
		}

        /// <summary>
        /// Status precedence is invalid file, then missing language code, then existing timestamp
        /// as a warning; otherwise the row is shown as Add with the default text.
        /// </summary>
        private void AddWaveFileEntries(WaveFileMetadataProcessorForm form)
        {
			form.ExecuteOutOfLayoutLogic(() =>
            {
                foreach (var info in this.waveFileInfos)
                {
					var status = WaveFileStatus.Add;
					var description = Resources.WavefileDefaultDescription;

                    if (!info.IsValid)
                    {
						status = WaveFileStatus.Error;
						description = Resources.ErrorWavefileNotValid;
                    }
					else if (info.LanguageCode == null)
					{
						status = WaveFileStatus.Error;
						description = Resources.ErrorWaveFileLanguageNotFound;
					}
					else if (info.OriginalLastModifiedAt != null)
					{
						status = WaveFileStatus.Warning;
						// The stored timestamp is shown converted to local time.
						description = string.Format(Resources.ModifiedWavefileDescription, info.OriginalLastModifiedAt.Value.ToLocalTime());
					}

					form.AddOrModifyFile(info.Path, status, description);
                }

				form.AutoResizeColumns();
            });
        }

		/// <summary>
		/// AllowMetadataWrites becomes true only when the workbook had no errors and at least one
		/// file received a new timestamp.
		/// </summary>
		private async void form_ExcelFileOpened(object sender, EventArgs<string> e)
		{
			var form = (WaveFileMetadataProcessorForm)sender;
			var path = e.Data;

            form.AllowMetadataWrites = await form.ExecuteWithoutUserInputAsync(ReadMetadataFromExcelAsync(form, path));
			if (!form.AllowMetadataWrites)
			{
                form.Log(Resources.ErrorCannotWriteMetadata);
			}

            form.PerformLayout();
		}

		/// <summary>
		/// After writing, further writes are disabled; Continue is enabled when any file has a new
		/// timestamp, and Cancel is enabled only otherwise.
		/// </summary>
		private async void form_MetadataWritesRequested(object sender, EventArgs e)
		{
			var form = (WaveFileMetadataProcessorForm)sender;
			await form.ExecuteWithoutUserInputAsync(WriteMetadataAsync(form));

			form.AllowMetadataWrites = false;
            form.AllowContinue = this.waveFileInfos.Any(info => info.NewLastModifiedAt.HasValue);
            form.AllowCancel = !form.AllowContinue;
		}

		private void form_WavefileOpened(object sender, EventArgs<string> e)
		{
			try
			{
				// Starting a process with a file path opens it in its associated application;
				// failures are reported instead of thrown.
				Process.Start(e.Data);
			}
			catch (Exception ex)
			{
				WaveFileMetadataProcessorForm.NotifyError("Error while opening {0}: {1}", Path.GetFileName(e.Data), ex.Message);
			}
		}

		private void form_WavefileLocationOpened(object sender, EventArgs<string> e)
		{
			SelectFileInWindowsExplorer(e.Data);
		}

		/// <summary>
		/// Progress starts at 1 of n while the workbook is read. Validation issues are logged, but
		/// only errors stop the timestamp matching.
		/// </summary>
		private Task<bool> ReadMetadataFromExcelAsync(WaveFileMetadataProcessorForm form, string path)
		{
			return Task.Run(() =>
				{
			        form.Log(Resources.LogExcelWorkbookUsage, path);
                    form.Report(Tuple.Create(1, this.waveFileInfos.Length, (WaveFileInfo)null));

					var reader = new ExportedExcelDocumentReader();
					var validationResult = reader.Read(path);
					if (validationResult.HasIssues)
					{
						form.Log(validationResult.ToString());
					}

					var hadNoErrors = !validationResult.Errors.Any();
					if (hadNoErrors)
					{
					    var allDialogs = reader.OriginalConversations.SelectMany(conv => conv.DialogItems);
					    var onlyDialogs = allDialogs.Where(dialog => dialog.ShouldHaveSoundFile);
						// Grouping by sound file name lets several dialog items that share one
						// file be detected later as ambiguous.
						var soundToDialog = onlyDialogs.ToLookup(dialog => dialog.SoundFile);

						UpdateFormInRespectToGatheredTimestamps(soundToDialog, form);
					}

					return hadNoErrors && this.waveFileInfos.Any(info => info.NewLastModifiedAt.HasValue);
				});
		}

		/// <summary>
		/// Always yields true; per-file failures are shown on the file's row instead of ending the
		/// loop.
		/// </summary>
		private Task<bool> WriteMetadataAsync(WaveFileMetadataProcessorForm form)
		{
			return Task.Run(() =>
				{
                    int step = 0;
                    foreach (var info in this.waveFileInfos)
					{
						TryWriteMetadataAndLog(form, info);
						form.Report(Tuple.Create(++step, this.waveFileInfos.Length, info));
					}

					return true;
				});
		}

		/// <summary>
		/// Writes only for valid entries whose timestamp changed and whose new value is set.
		/// Example: original null, new 10:00 → HasValue differs → written; both 10:00 → unchanged,
		/// skipped; original 10:00, new null → changed but nothing written.
		/// </summary>
		private static void TryWriteMetadataAndLog(WaveFileMetadataProcessorForm form, WaveFileInfo info)
		{
		    if (info.IsValid)
		    {
                var originalTimestamp = info.OriginalLastModifiedAt;
                var newTimestamp = info.NewLastModifiedAt;

                var hasTimestampChanged = originalTimestamp.HasValue != newTimestamp.HasValue || (originalTimestamp.HasValue && originalTimestamp.GetValueOrDefault() != newTimestamp.GetValueOrDefault());
                if (hasTimestampChanged)
                {
                    if (info.NewLastModifiedAt != null)
                    {
                        try
                        {
                            WaveFileTagger.SetLastModifiedTimestamp(info.Path, info.NewLastModifiedAt.Value);
                            form.AddOrModifyFile(info.Path, WaveFileStatus.Done, string.Format(Resources.TimestampSetDescription, info.NewLastModifiedAt.Value.ToLocalTime()));
                        }
                        catch (Exception e)
                        {
                            MarkErrorAtFile(form, info, e.Message);
                        }
                    }
                }
            }
		}

		/// <summary>
		/// Updates the row to Error and also logs the message prefixed with the file path.
		/// </summary>
		private static void MarkErrorAtFile(WaveFileMetadataProcessorForm form, WaveFileInfo info, string format, params object[] args)
		{
			var message = string.Format(format, args);

			form.AddOrModifyFile(info.Path, WaveFileStatus.Error, message);
			form.Log(info.Path + ": " + message);
		}

		/// <summary>
		/// Resets each NewLastModifiedAt first, so opening a second workbook leaves no values from
		/// the previous one. Matching uses the file name only, not its folder; entries that are
		/// invalid or lack a language code are skipped but still counted in progress.
		/// </summary>
		private void UpdateFormInRespectToGatheredTimestamps(ILookup<string, DialogItemModel> soundToDialog, WaveFileMetadataProcessorForm form)
		{
            int step = 0;
            foreach (var waveFileInfo in this.waveFileInfos)
			{
                waveFileInfo.NewLastModifiedAt = null;

				if (waveFileInfo.IsValid && waveFileInfo.LanguageCode != null)
				{
					var waveFilePath = waveFileInfo.Path;
					var waveFileName = Path.GetFileName(waveFilePath);
					if (waveFileName != null && soundToDialog.Contains(waveFileName))
					{
						var dialogs = soundToDialog[waveFileName].ToArray();
						// Contains already guarantees at least one item, so this branch covers the
						// same sound file named by two or more dialog items.
						if (dialogs.Length != 1)
						{
							MarkErrorAtFile(form, waveFileInfo, Resources.ErrorUnambiguousDataInExcelFile, dialogs.Length);
						}
						else
						{
							var dialog = dialogs[0];
							var languageCode = waveFileInfo.LanguageCode;
							var languageName = waveFileInfo.LanguageName;

							if (!dialog.Translations.HasTranslationForLanguage(languageCode))
							{
								MarkErrorAtFile(form, waveFileInfo, Resources.ErrorNoTimestampFoundForLang, languageName);
							}
							else
							{
                                // The value is taken from the translation for this file's language
                                // code, so each language folder gets its own timestamp.
                                waveFileInfo.NewLastModifiedAt = dialog.Translations[languageCode].LastModificationTime;

								if (waveFileInfo.NewLastModifiedAt != null)
								{
									var description = string.Format(Resources.LogFileStatePreview, waveFileInfo.NewLastModifiedAt.Value.ToLocalTime(), languageName);
									form.AddOrModifyFile(waveFilePath, WaveFileStatus.Add, description);
								}
								else
								{
									MarkErrorAtFile(form, waveFileInfo, Resources.ErrorNoTimestampFoundForLang, languageName);
								}
							}
						}
					}
					else
					{
						MarkErrorAtFile(form, waveFileInfo, Resources.ErrorDialogNotFoundInExcelFile);
					}
				}

				form.Report(Tuple.Create(++step, this.waveFileInfos.Length, waveFileInfo));
			}

			form.AutoResizeColumns();
		}

		private static IEnumerable<string> GetWaveFilePaths(IEnumerable<string> filePaths)
		{
			return filePaths.Where(IsWaveFile);
		}

		private static bool ContainsVoiceWaveFiles(IEnumerable<string> waveFilePaths)
		{
			return waveFilePaths.Any(IsVoiceWaveFile);
		}

		private static bool IsVoiceWaveFile(string waveFilePath)
		{
			// A path is a voice file when the regex removed something from it, i.e. it contains an
			// originals/voices segment.
			return waveFilePath != GetPathRelativeToOriginalsVoices(waveFilePath);
		}

		private static string GetPathRelativeToOriginalsVoices(string path)
		{
			const RegexOptions regexOptions = RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Singleline;
			// The greedy optional prefix strips through the last "originals/voices/" occurrence,
			// case-insensitively and with either slash. Example:
			// "C:\p\Originals\Voices\German\a\b.wav" → "German\a\b.wav".
			return Regex.Replace(path, @"(.+[\\/])?originals[\\/]voices[\\/]", string.Empty, regexOptions);
		}

		private static bool IsWaveFile(string filePath)
		{
            return string.Equals(Path.GetExtension(filePath), WAVE_FILE_EXTENSION, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Walks up to the first folder below voices. Example: "German\a\b.wav" → "German\a" →
		/// "German", whose directory name is empty, so "German" is returned; a file directly in
		/// voices yields its own file name.
		/// </summary>
		private static string GetLanguageNameForPath(string waveFilePath)
		{
			var languageName = GetPathRelativeToOriginalsVoices(waveFilePath);
            if (languageName == waveFilePath)
            {
                return null;
            }

			while (!string.IsNullOrWhiteSpace(Path.GetDirectoryName(languageName)))
			{
				languageName = Path.GetDirectoryName(languageName);
			}

			return languageName;
		}

		/// <summary>
		/// Null when the name is null or not in the table loaded from the ini.
		/// </summary>
		private static string GetLanguageCodeOrDefault(string languageName)
		{
			string code = null;
			if (languageName != null)
			{
				languageToCode.TryGetValue(languageName, out code);
			}

			return code;
		}

		private static void SelectFileInWindowsExplorer(string path)
		{
			try
			{
				// The /select, switch opens Explorer with the file highlighted; the quotes keep
				// paths with spaces intact.
				Process.Start("explorer.exe", string.Format("/select,\"{0}\"", path));
			}
			catch (Exception ex)
			{
				WaveFileMetadataProcessorForm.NotifyError("Error while launching Windows exporer: {0}", ex.Message);
			}
		}

		/// <summary>
		/// WinForms dialogs need a single-threaded apartment on the main thread.
		/// </summary>
		[STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();

            var filePaths = args;
            // A single existing directory argument is searched recursively for .wav files;
            // otherwise the arguments are used as file paths, and ProcessFiles' result is ignored.
            if (args.Length == 1 && Directory.Exists(args[0]))
            {
                filePaths = Directory.GetFiles(args[0], "*.wav", SearchOption.AllDirectories);
            }

            new WaveFileMetadataProcessor().ProcessFiles(filePaths);
        }
    }
}
