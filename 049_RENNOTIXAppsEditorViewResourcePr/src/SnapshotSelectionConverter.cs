/*
 * Converts between path text in the UI and ISnapshotSelection objects, and validates that text.
 * CreateCustomSelection tries the kinds of selection in order: memory tracker snapshots, which may
 * carry a "*" marker, then a build made of parsed snapshot paths, then resource graph documents,
 * and otherwise an InvalidSnapshotSelection. ConvertBack joins the paths with ';' and puts the
 * marker back in front when not all states are present, so a round trip keeps that flag. The
 * validation rule runs the same creation step and returns only its ValidationResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Controls;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile;
using JetBrains.Annotations;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
    [ValueConversion(typeof(string), typeof(ISnapshotSelection))]
    sealed class SnapshotSelectionConverter : IValueConverter
    {
        /// <summary>
        /// When this marker appears among the paths, the memory tracker selection is built with
        /// AllStatesPresent set to false.
        /// </summary>
        public static readonly string EXTRA_STATE_NAME = "*";

        public static bool IsMemoryTrackerSnapshot(string path)
        {
            // Matching ignores case and also accepts the gzip-compressed form.
            return path.EndsWith(".mtsnapshot", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".mtsnapshot.gz", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsResourceGraphDocument(string path)
        {
            return path.EndsWith(".info", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".info.gz", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The validation result is discarded here, so text that cannot be used still yields an
        /// InvalidSnapshotSelection rather than an error.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string pathsAsString = (string)value;

            ValidationResult validationResult;
            return CreateCustomSelection(InfoFileSelector.GetPaths(pathsAsString), out validationResult);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ISnapshotSelection snapshotSelection = (ISnapshotSelection)value;
            string pathsAsString = StringUtil.Join(";", snapshotSelection.Paths);

            var memoryTrackerSnapshotSelection = snapshotSelection as MemoryTrackerSnapshotSelection;
            if (memoryTrackerSnapshotSelection != null && !memoryTrackerSnapshotSelection.AllStatesPresent)
            {
                pathsAsString = EXTRA_STATE_NAME + ";" + pathsAsString;
            }

            return pathsAsString;
        }

        public static ISnapshotSelection CreateCustomSelection(IEnumerable<string> paths, out ValidationResult validationResult)
        {
            // Example: ["*", "a.mtsnapshot"] gives a selection with the single path "a.mtsnapshot"
            // and allStates false. A list containing only "*" also passes and yields no paths.
            if (!paths.IsNullOrEmpty() && paths.All(path => IsMemoryTrackerSnapshot(path) || path == EXTRA_STATE_NAME))
            {
                validationResult = ValidationResult.ValidResult;
                bool allStates = !paths.Contains(EXTRA_STATE_NAME);
                var actualPaths = paths.Where(path => path != EXTRA_STATE_NAME);
                return new MemoryTrackerSnapshotSelection(actualPaths, allStates);
            }

            // CreateBuildInfo always sets validationResult. If the document check below also
            // fails, the message from the build parse is the one that is reported.
            ISnapshotSelection buildInfo = CreateBuildInfo(paths, out validationResult);
            if (buildInfo != null)
            {
                return buildInfo;
            }

            if (!paths.IsNullOrEmpty() && paths.All(IsResourceGraphDocument))
            {
                validationResult = ValidationResult.ValidResult;
                return new ResourceGraphDocumentSnapshotSelection(paths);
            }

            return new InvalidSnapshotSelection(paths);
        }

        /// <summary>
        /// The label is the name of the folder that holds the first path, so "builds/nightly/x"
        /// gives "nightly". A later path is rejected if its target platform is already present,
        /// checked before the scene, or if its scene differs from the first. An empty list returns
        /// null with a valid result.
        /// </summary>
        private static BuildInfo CreateBuildInfo(IEnumerable<string> paths, out ValidationResult validationResult)
        {
            // Each path parses into its own match, which AddMatch keeps.
            SnapshotMatch match = new SnapshotMatch();

            BuildInfo buildInfo = null;
            foreach (string path in paths)
            {
                bool parse = SnapshotMatch.TryParse(path, out match);
                if (!parse)
                {
                    validationResult = new ValidationResult(false, string.Format("\"{0}\" is not a valid snapshot path.", path));
                    return null;
                }
                else
                {
                    if (buildInfo == null)
                    {
                        string label = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(path));
                        buildInfo = new BuildInfo(label, match.SceneName);
                    }
                    else
                    {
                        if (buildInfo.ContainsTargetPlatform(match.TargetPlatform.ID))
                        {
                            validationResult = new ValidationResult(false, string.Format("Target platform {0} occurs more than once.", match.TargetPlatform.ID));
                            return null;
                        }
                        else if (buildInfo.SceneName != match.SceneName)
                        {
                            validationResult = new ValidationResult(false, string.Format("Snapshots are from more than once scene."));
                            return null;
                        }
                    }

                    buildInfo.AddMatch(match);
                }
            }

            validationResult = ValidationResult.ValidResult;
            return buildInfo;
        }
    }

    [UsedImplicitly]
    sealed class SnapshotSelectionValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string pathsAsString = value.ToString();
            ValidationResult validationResult;
            SnapshotSelectionConverter.CreateCustomSelection(InfoFileSelector.GetPaths(pathsAsString), out validationResult);
            return validationResult;
        }
    }
}
