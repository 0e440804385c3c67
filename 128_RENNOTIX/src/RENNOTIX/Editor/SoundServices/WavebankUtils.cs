/*
 * Static helpers for wavebank resources: loading and saving their XML, deriving per-language
 * copies from an English dialogue wavebank, reading wav properties from the resource database, and
 * checking out or adding the related files in source control. SaveWavebank drives the main path.
 * It checks out the wavebank, its localized-wavebank index and any existing per-language copies,
 * then writes the English XML. For a bank that holds English dialogue files, it then writes one
 * copy for each language that has translated wavs, plus an index listing those copies, and finally
 * puts the saved IDs under source control. Locale paths are derived by replacing the English
 * folder of the dialogue path with the locale's display name. CheckParameterConsistency separately
 * validates pack parameters against the wav properties of the listed files.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.UserDialog;
using System.Linq;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Services;
using RENNOTIX.Apps.Editor.Model.Errors;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Packers.Utility;
using System.Text.RegularExpressions;
using RENNOTIX.Tools.Moduleinfo;
using System.IO;
using RENNOTIX.Base.SourceControl;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Editor.SoundServices
{

    public class WavebankUtils
    {
        /// <summary>
        /// Adds each listed wav that is not yet under source control and reports the successful
        /// adds in one information notification; wavs already under source control and failed adds
        /// are not reported.
        /// </summary>
        public static void AddWavsToSourceControl(IEnumerable<ResourceID> wavIDs)
        {
            var sourceControlService = ServiceManager.Instance.GetServiceInstance<ISourceControlService>();
            var sb = new StringBuilder();
            foreach (var wavId in wavIDs)
            {
                if (!sourceControlService.IsUnderSourceControl(wavId))
                {
                    if (ResourceSourceControl.AddToSourceControl(SourceControl.Instance, wavId))
                        sb.AppendFormat("{0}, ", wavId);
                }
            }
            if (sb.Length > 0)
            {
                // Drops the trailing ", " left by the last AppendFormat, e.g. "a, b, " becomes "a,
                // b"; the builder is non-empty here and every entry ends with that two-character
                // suffix.
                sb.Length -= 2;
                ErrorManager.Instance.NonModalEventNotification(Severity.Information, "Resources added to source control", sb.ToString());
            }
        }

        /// <summary>
        /// Returns null for an ID with the localized-wavebank extension and when the database
        /// yields no stream; otherwise it loads the whole stream into an XML document and
        /// deserializes its root element.
        /// </summary>
        public static WaveBankResource? LoadWaveBank(ResourceID id)
        {
            if (id.Extension == "localized-wavebank") return null;

            XmlDocument xmlDocument = new XmlDocument();
            // The stream is closed before deserializing, since the XML document already holds the
            // full content.
            using (Stream inputStream = Singleton<ResourceDatabase>.Instance.LoadResource(id))
            {
                if (inputStream != null)
                {
                    xmlDocument.Load(inputStream);
                }
                else
                {
                    return null;
                }
            }
            return (WaveBankResource)G2XmlSerializer.DefaultInstance.DeserializeNode(typeof(WaveBankResource), xmlDocument.DocumentElement);
        }

        /// <summary>
        /// Returns false at the first failing stage, showing a dialog for write errors and
        /// automatic source-control errors. Checkout runs first so nothing is written when it
        /// fails, and only the IDs actually written are passed on to source control.
        /// </summary>
        public static bool SaveWavebank(ResourceID wavebankResourceID, WaveBankResource wavebankResource, bool autoSourceControl)
        {
            if (!EnsureAllRelatedWavebankFilesCheckedOut(wavebankResourceID, autoSourceControl))
            {
                return false;
            }

            // One recorder collects errors from both the English and the localized writes; the
            // localized stage checks its text length, so any error reported there stops the save.
            StringErrorContext errorRecorder = new StringErrorContext(0, "  ");
            List<ResourceID> savedResources = new List<ResourceID>();

            if (!WriteEnglishWavebankFile(wavebankResourceID, wavebankResource, errorRecorder))
            {
                string caption = "Error Saving Wavebank";
                string message = string.Format("The following error(s) occurred while saving wavebank resource '{0}':\n\n{1}", wavebankResourceID, errorRecorder.Text);
                DialogQuestion question = new DialogQuestion(caption, message, new string[] { DialogQuestion.OK }, DialogQuestion.OK);
                Dialog.Ask(question);
                return false;
            }

            // Only a bank stored under the English dialogue folder that also lists at least one
            // English dialogue wav gets per-language copies. WriteLocalizedWavebankFiles repeats
            // this test, and the list it returns already includes this bank's ID, so this branch
            // does not add it again.
            if (IsLocalizable(wavebankResourceID) && ContainsLocalizableWaveFiles(wavebankResource))
            {
                savedResources.AddRange(WriteLocalizedWavebankFiles(wavebankResourceID, wavebankResource, autoSourceControl, errorRecorder));
                if (errorRecorder.Text.Length > 0)
                {
                    string caption = "Error Saving Localized Wavebanks";
                    string message = string.Format("The following error(s) occurred while saving localized wavebank resources:\n\n{0}", errorRecorder.Text);
                    DialogQuestion question = new DialogQuestion(caption, message, new string[] { DialogQuestion.OK }, DialogQuestion.OK);
                    Dialog.Ask(question);
                    return false;
                }
            }
            else
            {
                // A plain bank saves only its single file, so only that file goes on to source
                // control.
                savedResources.Add(wavebankResourceID);
            }

            bool success;

            // Automatic mode adds without a prompt and then also adds the bank's wav files.
            // Otherwise the service gets a prompt text for the saved wavebank files only, and an
            // unsuccessful result makes the save return false, although the files are already
            // written by then.
            if (autoSourceControl)
            {
                success = ResourceSourceControl.AddToSourceControl(SourceControl.Instance, savedResources);
                if (!success)
                {
                    string caption = "Error";
                    string message = "An error occurred while adding the saved wavebank resources to source control.";
                    DialogQuestion question = new DialogQuestion(caption, message, new string[] { DialogQuestion.OK }, DialogQuestion.OK);
                    Dialog.Ask(question);
                    return false;
                }
                AddWavsToSourceControl(wavebankResource.DefaultParameters.Files);
            }
            else
            {
                var sourceControlService = ServiceManager.Instance.GetServiceInstance<ISourceControlService>();
                sourceControlService.TryEnsureResourcesUnderSourceControl(savedResources, "Add new wavebank resources to source control?", out success);
                if (!success)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns -1 when the ID is null or empty or the source resource has no Dependencies
        /// property; otherwise only the first listed dependency wav is inspected for its channel
        /// count.
        /// </summary>
        public static int GetNumChannels(ResourceID wavebankID)
        {
            int numChannels = -1;
            if (!wavebankID.IsNullOrEmpty() && Singleton<ResourceDatabase>.Instance.GetResourceProperties(wavebankID.SourceResourceID).TryGetValue("Dependencies", out string dependencies))
            {
                G2Debug.Assert(dependencies.Length > 0);
                string parentdir = string.Empty;
                string[] wavNameOfDependencies = null;
                // Dependencies is either "a.wav|b.wav" or "dir/#a.wav|b.wav". In the second form
                // the part before '#' is prefixed directly to the first file name, so
                // "dir/#a.wav|b.wav" yields the ID "dir/a.wav". Text after a second '#' is
                // ignored.
                var result = dependencies.Split('#');
                if (result.Length == 1)
                {
                    var filenames = result[0].Split('|');
                    wavNameOfDependencies = filenames;
                }
                else
                {
                    parentdir = result[0];
                    var filenames = result[1].Split('|');
                    wavNameOfDependencies = filenames;
                }
                ResourceID id = new ResourceID(parentdir + wavNameOfDependencies[0]);
                // If the wav lacks a Channels property, the result is 0, not -1.
                GetWavResourceProperties(id, out int sampleRate, out TimeSpan duration, out numChannels);
            }
            return numChannels;
        }

        /// <summary>
        /// Wraps the out-parameter overload, so properties that are absent give zero fields.
        /// </summary>
        public static WavLayerProperties GetWavResourceProperties(ResourceID id)
        {
            GetWavResourceProperties(id, out int sampleRate, out TimeSpan duration, out int channels);
            WavLayerProperties res = new WavLayerProperties();
            res.Channels = channels;
            res.Duration = duration;
            res.Samplerate = sampleRate;
            return res;
        }

        /// <summary>
        /// Each property is optional and stays 0 when absent, but present values are parsed
        /// strictly, so malformed text throws. Duration is stored as seconds, e.g. "1.5" becomes
        /// 1.5 s, and is parsed with the invariant culture so a '.' decimal point reads the same
        /// everywhere; the integer properties use the current culture.
        /// </summary>
        public static void GetWavResourceProperties(ResourceID id, out int sampleRate, out TimeSpan duration, out int channels)
        {
            sampleRate = 0;
            duration = new TimeSpan(0, 0, 0);
            channels = 0;

            var properties = Singleton<ResourceDatabase>.Instance.GetResourceProperties(id);
            if (properties.TryGetValue("SampleRate", out string sampleRateProperty))
            {
                sampleRate = Int32.Parse(sampleRateProperty);
            }
            if (properties.TryGetValue("Duration", out string durationProperty))
            {
                duration = TimeSpan.FromSeconds(float.Parse(durationProperty, System.Globalization.CultureInfo.InvariantCulture));
            }
            if (properties.TryGetValue("Channels", out string channelsProperty))
            {
                channels = Int32.Parse(channelsProperty);
            }
        }

        /// <summary>
        /// Writes the bank as ASCII XML under a root element named "root". Only IOException and
        /// ArgumentException are turned into a reported error and false; any other exception
        /// propagates to the caller.
        /// </summary>
        static bool WriteEnglishWavebankFile(ResourceID wavebankResourceID, WaveBankResource wavebankResource, IErrorContext errorContext)
        {
            try
            {
                using (XmlWriter xml = new XmlTextWriter(Singleton<ResourceDatabase>.Instance.CreateResource(wavebankResourceID), Encoding.ASCII))
                {
                    G2XmlSerializer.DefaultInstance.SerializeWithName(typeof(WaveBankResource), wavebankResource, "root", xml);
                    return true;
                }
            }
            catch (IOException ex)
            {
                string errorMessage = String.Format("Failed to write English wavebank '{0}': {1}", wavebankResourceID, ex.Message);
                errorContext.ReportError(errorMessage);
                return false;
            }
            catch (ArgumentException ex)
            {
                string errorMessage = String.Format("Failed to write English wavebank '{0}': {1}", wavebankResourceID, ex.Message);
                errorContext.ReportError(errorMessage);
                return false;
            }
        }

        /// <summary>
        /// Returns each ID it wrote or referenced: the localized-wavebank index, the English bank
        /// and each per-language bank that was written. The list is empty when the bank is not
        /// localizable. A language is listed in the index only when WriteLocalizedVersionOfWavebank
        /// returns true, i.e. when at least one of its translated wavs exists. Languages without
        /// recordings are therefore left out rather than pointed at the English bank.
        /// </summary>
        public static IEnumerable<ResourceID> WriteLocalizedWavebankFiles(ResourceID localizableWavebankResourceID, WaveBankResource sourceWavebankResource, bool autoSourceControl, IErrorContext errorContext)
        {
            List<ResourceID> savedResources = new List<ResourceID>();

            if (IsLocalizable(localizableWavebankResourceID) && ContainsLocalizableWaveFiles(sourceWavebankResource))
            {
                // The index shares the bank's path and differs only by extension, e.g. Bank.<ext>
                // becomes Bank.localized-wavebank.
                ResourceID localizedWavebankResourceID = localizableWavebankResourceID.ReplaceExtension("localized-wavebank");

                savedResources.Add(localizedWavebankResourceID);

                List<KeyValuePair<LocaleInfo, ResourceID>> localizedPathsToWriteToLocalizedBank = new List<KeyValuePair<LocaleInfo, ResourceID>>();

                // Single throws unless exactly one locale has the default language ID; that locale
                // maps to the English bank itself rather than to a derived copy.
                LocaleInfo defaultLanguage = LocalizedResource.GetLocaleInfos().Where(li => li.ID == LocalizedResource.DEFAULT_LANGUAGE).Single();
                List<LocaleInfo> translateLanguages = LocalizedResource.GetLocaleInfos().Where(li => (li.ID != LocalizedResource.DEFAULT_LANGUAGE)).ToList();

                localizedPathsToWriteToLocalizedBank.Add(new KeyValuePair<LocaleInfo, ResourceID>(defaultLanguage, localizableWavebankResourceID));

                foreach (var localeInfo in translateLanguages)
                {
                    // The bank's own path lies in the English dialogue folder, so it is mapped
                    // like a wav path, e.g. .../Dialogue/English/Bank becomes
                    // .../Dialogue/French/Bank. No existence check is made here because this file
                    // is about to be created.
                    ResourceID destinationResourceID = GetLocalizedSoundPath(localizableWavebankResourceID, localeInfo);
                    if (WriteLocalizedVersionOfWavebank(localeInfo, sourceWavebankResource, destinationResourceID, autoSourceControl, errorContext))
                    {
                        localizedPathsToWriteToLocalizedBank.Add(new KeyValuePair<LocaleInfo, ResourceID>(localeInfo, destinationResourceID));
                    }
                }

                LocalizedResource.WriteLocalizedResource(localizedWavebankResourceID, localizedPathsToWriteToLocalizedBank);

                savedResources.AddRange(localizedPathsToWriteToLocalizedBank.Select(pair => pair.Value));
            }

            return savedResources;
        }

        /// <summary>
        /// Builds a copy of the bank for one locale. Its file list replaces each English wav with
        /// the locale version where that file exists on disk and keeps the English ID otherwise.
        /// Returns false without writing when none of the mapped files is a translated dialogue wav
        /// present in the database, and false with a reported error when the destination stream
        /// cannot be created or written.
        /// </summary>
        public static bool WriteLocalizedVersionOfWavebank(LocaleInfo localeInfo, WaveBankResource wavebankResource, ResourceID destinationResourceID, bool autoSourceControl, IErrorContext errorContext)
        {
            // With checkExists true, GetLocalizedSoundPath returns null for a missing translation
            // and the ?? falls back to the English ID; paths outside the English dialogue folder
            // come back unchanged.
            List<ResourceID> fileResourceIDs = wavebankResource.DefaultParameters.Files.Select(enWavResID => GetLocalizedSoundPath(enWavResID, localeInfo, true) ?? enWavResID).ToList();

            IEnumerable<ResourceID> translatedFiles = fileResourceIDs.Where(IsTranslated);
            // Existence is checked twice: once on disk inside GetLocalizedSoundPath and once here
            // through the resource database. Only files that pass both checks are later added to
            // source control.
            List<ResourceID> existingTranslatedFiles = translatedFiles.Where(Singleton<ResourceDatabase>.Instance.IsExistingFile).ToList();

            if (existingTranslatedFiles.IsEmpty())
                return false;

            WaveBankResource resource = new WaveBankResource();
            // The new bank keeps the source's other default parameters and gets the mapped file
            // list, in the same order as the English list.
            resource.DefaultParameters = wavebankResource.DefaultParameters.CloneExceptFiles();
            resource.DefaultParameters.Files = fileResourceIDs;

            Stream stream = null;
            try
            {
                stream = Singleton<ResourceDatabase>.Instance.CreateResource(destinationResourceID);
            }
            catch (IOException ex)
            {
                string errorMessage = string.Format("Failed to create new wavebank resource '{0}': {1}", destinationResourceID, ex.Message);
                errorContext.ReportError(errorMessage);
                return false;
            }
            // Covers a null or non-writable stream, which the catch above does not.
            if (stream == null || !stream.CanWrite)
            {
                string errorMessage = string.Format("Failed to create new wavebank resource '{0}'", destinationResourceID);
                errorContext.ReportError(errorMessage);
                return false;
            }
            using (XmlTextWriter xml = new XmlTextWriter(stream, Encoding.ASCII))
            {
                G2XmlSerializer.DefaultInstance.SerializeWithName(typeof(WaveBankResource), resource, "root", xml);
            }

            // Only existing translated wavs are added; English fallbacks in the list are not added
            // here.
            if (autoSourceControl)
            {
                AddWavsToSourceControl(existingTranslatedFiles);
            }

            return true;
        }

        /// <summary>
        /// True when at least one file sits in the English dialogue folder; an empty file list
        /// gives false.
        /// </summary>
        public static bool ContainsLocalizableWaveFiles(WaveBankResource waveBankResource)
        {
            return waveBankResource.DefaultParameters.Files.Any(IsLocalizable);
        }

        /// <summary>
        /// Matches the English dialogue prefix case-insensitively, e.g.
        /// ASSEMBLY:/sound/localization/dialogue/english/a.wav counts.
        /// </summary>
        public static bool IsLocalizable(ResourceID id)
        {
            string actualName = id.ToString();
            return (actualName.StartsWith("assembly:/Sound/Localization/Dialogue/English/", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A path in any other subfolder of the dialogue folder, e.g. .../Dialogue/German/a.wav,
        /// counts as translated; a path in the English folder does not.
        /// </summary>
        public static bool IsTranslated(ResourceID id)
        {
            return id.ToString().StartsWith("assembly:/Sound/Localization/Dialogue/", StringComparison.OrdinalIgnoreCase) && !IsLocalizable(id);
        }

        /// <summary>
        /// Get a wav resource in the localized dialog folder for the specific language.
        /// Return null if the localized version does not exist.
        /// </summary>
        /// <param name="wavResID">English version of the resource ID</param>
        /// <param name="localeInfo">Locale to localize to</param>
        /// <param name="checkExists">True to return the localized resource ID only if it exists on the file system</param>
        public static ResourceID GetLocalizedSoundPath(ResourceID wavResID, LocaleInfo localeInfo, bool checkExists = false)
        {
            // Group 1 is the dialogue prefix, group 2 the English folder and group 3 the rest of
            // the path. The result joins groups 1 and 3 around the locale's display name, e.g.
            // .../Dialogue/English/Scene/a.wav with display name French gives
            // .../Dialogue/French/Scene/a.wav.
            Regex r = new Regex(@"(assembly:/Sound/Localization/Dialogue/)(English)(/.*)", RegexOptions.IgnoreCase);

            var inputStr = wavResID.ToString();

            Match m = r.Match(inputStr);

            // A path outside the English dialogue folder is returned unchanged even when
            // checkExists is true, so the caller receives the input rather than null.
            if (!m.Success)
            {
                return wavResID;
            }

            ResourceID localizedID = new ResourceID(string.Format("{0}{1}{2}", m.Groups[1], localeInfo.DisplayName, m.Groups[3]));

            if (checkExists)
            {
                // Existence is tested on the file system path, not in the resource database.
                var path = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(localizedID);
                if (!System.IO.File.Exists(path))
                    return null;
            }
            
            return localizedID;
        }

        /// <summary>
        /// Checks out the localized-wavebank index and the existing per-language copies of each
        /// bank, but not the English bank itself.
        /// </summary>
        public static bool EnsureLocalizedWavebankFilesCheckedOut(ResourceID localizableWavebankResourceID, bool autoSourceControl)
        {
            return EnsureLocalizedWavebankFilesCheckedOut(new ResourceID[] { localizableWavebankResourceID }, autoSourceControl);
        }

        public static bool EnsureLocalizedWavebankFilesCheckedOut(IEnumerable<ResourceID> localizableWavebankResourceIDs, bool autoSourceControl)
        {
            return EnsureWavebankFilesCheckedOut(localizableWavebankResourceIDs, false, autoSourceControl);
        }

        public static bool EnsureAllRelatedWavebankFilesCheckedOut(ResourceID wavebankResourceID, bool autoSourceControl)
        {
            return EnsureAllRelatedWavebankFilesCheckedOut(new ResourceID[] { wavebankResourceID }, autoSourceControl);
        }

        /// <summary>
        /// Like the localized variant, but also checks out the English bank; SaveWavebank uses this
        /// form before writing.
        /// </summary>
        public static bool EnsureAllRelatedWavebankFilesCheckedOut(IEnumerable<ResourceID> wavebankResourceIDs, bool autoSourceControl)
        {
            return EnsureWavebankFilesCheckedOut(wavebankResourceIDs, true, autoSourceControl);
        }
    
        /// <summary>
        /// Returns true when nothing needs checking out. The English bank is added even when it is
        /// not localizable, while the index and per-language copies are gathered only for banks in
        /// the English dialogue folder. Per-language copies come from GetLocalizedSoundPath with
        /// checkExists, so only copies that exist on disk are included.
        /// </summary>
        private static bool EnsureWavebankFilesCheckedOut(IEnumerable<ResourceID> wavebankResourceIDs, bool includeEnglishWavebank, bool autoSourceControl)
        {
            var sourceControl = ServiceManager.Instance.GetServiceInstance<ISourceControlService>();

            var sourceControlResourceIDs = new List<ResourceID>();
            using (WaitCursor.Show())
            {
                var languages = LocalizedResource.GetLocaleInfos().Where(li => (li.ID != LocalizedResource.DEFAULT_LANGUAGE)).ToList();

                foreach (var resourceID in wavebankResourceIDs)
                {
                    bool isLocalizable = IsLocalizable(resourceID);

                    if (isLocalizable)
                    {
                        sourceControlResourceIDs.Add(resourceID.ReplaceExtension("localized-wavebank"));
                    }

                    if (includeEnglishWavebank) sourceControlResourceIDs.Add(resourceID);

                    if (isLocalizable)
                    {
                        sourceControlResourceIDs.AddRange(languages.Select(locale => GetLocalizedSoundPath(resourceID, locale, true)).ExceptNull());
                    }
                }
                // Removes IDs that are not under source control or are already checked out, so
                // files new to source control and files already checked out never trigger a
                // checkout.
                sourceControlResourceIDs.RemoveWhere(id => !sourceControl.IsUnderSourceControl(id) || sourceControl.IsCheckedOut(id));
            }

            if (sourceControlResourceIDs.Count > 0)
            {

                // This Failed value is always overwritten, because the list is non-empty here.
                CheckoutState checkoutState = CheckoutState.Failed;

                if (autoSourceControl)
                {
                    using (WaitCursor.Show())
                    {
                        foreach (ResourceID resID in sourceControlResourceIDs)
                        {
                            // Checks out one file at a time and stops at the first error. After
                            // the loop, only the last state is tested, so a Cancelled result on
                            // the last file also fails.
                            checkoutState = sourceControl.TryCheckOutResource(resID, true);
                            if (checkoutState == CheckoutState.Failed)
                                break;
                        }
                    }
                }
                else
                {
                    // The manual path hands the whole list to the service in one call, together
                    // with a prompt text.
                    checkoutState = sourceControl.TryEnsureResourcesCheckedOut(sourceControlResourceIDs, "Checkout resources?", true);
                }

                if (checkoutState == CheckoutState.Failed)
                {
                    DialogQuestion question = new DialogQuestion("Check out failed", "Check out failed for one or more resources.", new string[] { DialogQuestion.OK }, DialogQuestion.OK);
                    Dialog.Ask(question);
                    return false;
                }
                else if (checkoutState == CheckoutState.Cancelled)
                {
                    // Cancelled counts as failure, but shows no dialog.
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Sets parameters.DefaultType from the listed wavs and returns false with a reason when
        /// the pack settings do not suit them. Mono-only banks, including an empty file list, get
        /// the 3D type, and any file with two or more channels switches the type to 2D. A file with
        /// more than two channels rules out a compressed format unless the load type is one of the
        /// two stream types. The remaining checks apply only when the bank is packed interleaved
        /// and streamed.
        /// </summary>
        public static bool CheckParameterConsistency(ref WaveBankPackParameters parameters, out string reason)
        {
            const int MAX_NUM_CHANNELS = 8;
            reason = string.Empty;

            int channels = -1;
            int totalChannels = 0;
            int sampleRate = -1;
            double duration = -1;
            bool samplerateDiff = false;
            bool durationDiff = false;
            bool channelsDiff = false;

            bool allMono = true;
            bool hasMoreThanStereo = false;

            bool success = true;

            // default to 3d
            parameters.DefaultType = WaveBankSoundType.WAVEBANK_SOUNDTYPE_3D;

            // These are with regard to the wavebank
            bool streamToMem = (parameters.LoadType == WaveBankLoadType.WAVEBANK_STREAM || parameters.LoadType == WaveBankLoadType.WAVEBANK_STREAMFROMMEMORY);
            bool compressed = parameters.Format == WaveBankFormat.WAVEBANK_FORMAT_COMPRESSED;
            bool packinterleaved = parameters.PackInterleaved;

            int curwavchannel;
            TimeSpan curwavduration;

            // Differences are detected by comparing each file with the one before it, e.g.
            // durations 2.0, 2.0 and 2.5 s set durationDiff on the third file. Properties that are
            // absent read as 0 and take part in the comparison.
            foreach (ResourceID resid in parameters.Files)
            {
                GetWavResourceProperties(resid, out int curwavsamplerate, out curwavduration, out curwavchannel);
                if ((channels != -1) && (curwavchannel != channels)) channelsDiff = true;
                channels = curwavchannel;
                totalChannels += curwavchannel;
                if (curwavchannel > 1) allMono = false;
                if (curwavchannel > 2) hasMoreThanStereo = true;
                if ((sampleRate != -1) && (curwavsamplerate != sampleRate)) samplerateDiff = true;
                sampleRate = curwavsamplerate;

                if ((duration >= 0) && (curwavduration.TotalSeconds != duration)) durationDiff = true;
                duration = curwavduration.TotalSeconds;
            }

            if (!allMono) parameters.DefaultType = WaveBankSoundType.WAVEBANK_SOUNDTYPE_2D;
            
            if (hasMoreThanStereo)
            {
                if (compressed && !streamToMem)
                {
                    reason = "FMOD cannot load multi-channel (more than stereo) compressed sounds into memory.\nPlease store it as uncompressed or load it as a stream.";
                    return false;
                }
            }

            // Past this point both packinterleaved and streamToMem are true, so the inner tests
            // below always pass and every detected difference is reported.
            if (!packinterleaved || !streamToMem)
            {
                return true;
            }

            StringBuilder Explain = new StringBuilder();
            // The channel limit counts all files together, e.g. four stereo layers give 8 channels
            // and pass, while five give 10 and fail.
            if (totalChannels > MAX_NUM_CHANNELS)
            {
                if (packinterleaved)
                {
                    Explain.AppendFormat("\nThere are {0} channels in all, maximum number is {1}.", totalChannels, MAX_NUM_CHANNELS);
                    success = false;
                }
            }
            if (durationDiff)
            {
                if (streamToMem)
                {
                    Explain.AppendFormat("\nThe different layers have different durations, they must be exactly the same.");
                    success = false;
                }
            }
            if (samplerateDiff)
            {
                if (streamToMem)
                {
                    Explain.AppendFormat("\nThe different layers have different sample rates, they must be exactly the same.");
                    success = false;
                }
            }
            if (channelsDiff)
            {
                if (packinterleaved)
                {
                    Explain.Append("\nThe different layers have number of channels, they must be exactly the same.");
                    success = false;
                }
            }

            // The reason lists each failed check on its own line; on success it stays empty.
            if (!success)
            {
                reason = string.Format("The wavebank parameters are not consistent with loading as a stream.\n{0}", Explain.ToString());
            }
            return success;
        }
    }
}
