/*
 * Collects the outcome of a constraint check: whether an edit is allowed, the error and warning
 * messages gathered so far, and the entity files and resources the edit would need checked out or
 * removed. Checkers call Disallow or Warning to record problems and the Add methods to queue
 * files. Once a result is disallowed, its queued file sets are emptied and any further additions
 * are ignored. Static events let listeners observe every instance being initialized, disallowed or
 * warned, and a static switch suppresses soft-category disallows for all instances at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.Editor.Model.Files;

namespace RENNOTIX.Tools.Editor.Model.Constraints
{
    public class ConstraintResult
    {
        public delegate void DisableSoftConstraintsChangedHandler(bool disabled);
        public delegate void DisallowedHandler(ConstraintResult result, string reason);
        public delegate void InitializedHandler(ConstraintResult result);

        private static DisableSoftConstraintsChangedHandler mDisableSoftConstraintsChanged;
        private static InitializedHandler mInitialized;
        private static DisallowedHandler mDisallowed;
        private static DisallowedHandler mWarning;

        /// <summary>
        /// Character and line caps passed to Limit when ErrorText and WarningText are built.
        /// </summary>
        private const int TEXT_CHAR_LIMIT = 8192;
        private const int TEXT_LINE_LIMIT = 23;
        /// <summary>
        /// Trimmed from both ends of the reported text before limiting, so leading or trailing
        /// blank lines and spaces do not count toward the caps.
        /// </summary>
        private static readonly char[] NEWLINES_AND_WHITESPACES = "\r\n \t".ToCharArray();

        /// <summary>
        /// Sets, so adding the same file twice queues it once; Disallow clears both file sets.
        /// </summary>
        private readonly HashSet<EntityFile> filesToCheckOut = new HashSet<EntityFile>();
        private readonly HashSet<EntityFile> filesToRemove = new HashSet<EntityFile>();
        /// <summary>
        /// Unlike the two file sets, this set is left untouched by Disallow.
        /// </summary>
        private readonly HashSet<ResourceID> resourcesToCheckOut = new HashSet<ResourceID>();

        /// <summary>
        /// A new result starts allowed, with no warnings and with empty error and warning contexts.
        /// </summary>
        public ConstraintResult()
        {
            IsAllowed = true;
            ErrorContext = new StringErrorContext(0, "  ");
            HasWarnings = false;
            WarningContext = new StringErrorContext(0, "  ");
            CheckFailed = false;
        }

        /// <summary>
        /// Passing an existing result reuses it, but only CheckFailed is reset, so its IsAllowed
        /// flag, warnings, messages and queued files carry over. The Initialized event fires for
        /// both new and reused results before the result is returned.
        /// </summary>
        public static ConstraintResult Initialize(ConstraintResult result = null)
        {
            result = result != null ? result : new ConstraintResult();
            result.CheckFailed = false;
            RaiseInitialized(result);
            return result;
        }

        /// <summary>
        /// Process-wide switch shared by all results; setting it to the value it already has raises
        /// no event.
        /// </summary>
        public static bool DisableSoftConstraints
        {
            get { return disableSoftConstraints; }
            set
            {
                if (disableSoftConstraints == value)
                    return;
                disableSoftConstraints = value;
                if (mDisableSoftConstraintsChanged != null)
                    mDisableSoftConstraintsChanged(disableSoftConstraints);
            }
        }
        private static bool disableSoftConstraints = false;

        public static event DisableSoftConstraintsChangedHandler DisableSoftConstraintsChanged
        {
            add { mDisableSoftConstraintsChanged += value; }
            remove { mDisableSoftConstraintsChanged -= value; }
        }

        public bool IsAllowed { get; private set; }
        public bool HasWarnings { get; private set; }
        public bool CheckFailed { get; private set; }
        /// <summary>
        /// When true, Disallow and Warning also send the reason to TraceSink at Error or Warning
        /// level.
        /// </summary>
        public bool SendToTraceSink { get; set; }

        public IEnumerable<EntityFile> FilesToCheckOut
        {
            get { return filesToCheckOut; }
        }

        public IEnumerable<EntityFile> FilesToRemove
        {
            get { return filesToRemove; }
        }

        /// <summary>
        /// Builds a new set on each call that holds only the queued files of type T, so changing
        /// the returned set does not affect this result.
        /// </summary>
        public ISet<T> GetFilesToCheckOut<T>()
            where T : EntityFile
        {
            return FilesToCheckOut.OfType<T>().ToHashSet();
        }
        public ISet<T> GetFilesToRemove<T>()
            where T : EntityFile
        {
            return FilesToRemove.OfType<T>().ToHashSet();
        }

        public IEnumerable<ResourceID> ResourcesToCheckOut
        {
            get { return resourcesToCheckOut; }
        }

        /// <summary>
        /// All error messages as one string, with surrounding whitespace and newlines trimmed and
        /// then passed to Limit with the character and line caps.
        /// </summary>
        public string ErrorText
        {
            get
            {
                var s = ErrorContext.ToString();
                s = s.Trim(NEWLINES_AND_WHITESPACES);
                s = s.Limit(TEXT_CHAR_LIMIT, TEXT_LINE_LIMIT);
                return s;
            }
        }

        public string WarningText
        {
            get
            {
                var s = WarningContext.ToString();
                s = s.Trim(NEWLINES_AND_WHITESPACES);
                s = s.Limit(TEXT_CHAR_LIMIT, TEXT_LINE_LIMIT);
                return s;
            }
        }

        /// <summary>
        /// Records nothing when soft constraints are globally disabled and the category is SOFT.
        /// Otherwise each call appends its reason to ErrorContext, so several disallows produce
        /// several messages.
        /// </summary>
        public void Disallow(ConstraintCategory category, string reason)
        {
            if (DisableSoftConstraints && category == ConstraintCategory.SOFT)
                return;

            IsAllowed = false;
            if (SendToTraceSink)
                TraceSink.Trace(TraceMessage.TraceLevel.Error, "Constraint", reason);
            ErrorContext.ReportMessage(reason);
            // Emptying the queued files means a disallowed result offers nothing to check out or
            // remove, and the IsAllowed checks in the Add methods keep both sets empty from here
            // on.
            filesToCheckOut.Clear();
            filesToRemove.Clear();
            CheckFailed = true;
            RaiseDisallowed(this, reason);
        }

        /// <summary>
        /// The reason is built with String.Format, so a format string that does not match its
        /// arguments throws before anything is recorded.
        /// </summary>
        public void Disallow(ConstraintCategory category, string format, params object[] args)
        {
            Disallow(category, String.Format(format, args));
        }

        /// <summary>
        /// A warning never changes IsAllowed or the queued files, and it is recorded regardless of
        /// DisableSoftConstraints.
        /// </summary>
        public void Warning(string reason)
        {
            HasWarnings = true;
            if (SendToTraceSink)
                TraceSink.Trace(TraceMessage.TraceLevel.Warning, "Constraint", reason);
            WarningContext.ReportMessage(reason);
            RaiseWarning(this, reason);
        }

        public void Warning(string format, params object[] args)
        {
            Warning(String.Format(format, args));
        }

        public static event InitializedHandler Initialized
        {
            add { mInitialized += value; }
            remove { mInitialized -= value; }
        }
        public static event DisallowedHandler OnDisallowed
        {
            add { mDisallowed += value; }
            remove { mDisallowed -= value; }
        }
        public static event DisallowedHandler OnWarning
        {
            add { mWarning += value; }
            remove { mWarning -= value; }
        }

        protected IErrorContext ErrorContext { get; private set; }
        protected IErrorContext WarningContext { get; private set; }

        /// <summary>
        /// The null check avoids invoking a static event that has no subscribers.
        /// </summary>
        private static void RaiseInitialized(ConstraintResult result)
        {
            if (mInitialized != null)
                mInitialized(result);
        }

        private static void RaiseDisallowed(ConstraintResult result, string reason)
        {
            if (mDisallowed != null)
                mDisallowed(result, reason);
        }

        private static void RaiseWarning(ConstraintResult result, string reason)
        {
            if (mWarning != null)
                mWarning(result, reason);
        }

        /// <summary>
        /// Ignored once the result is disallowed; the non-null requirement is only asserted.
        /// </summary>
        public void AddFilesToCheckOut(EntityFile entityFile)
        {
            if (!IsAllowed)
                return;
            G2Debug.Assert(entityFile != null);
            filesToCheckOut.Add(entityFile);
        }

        public void AddFilesToCheckOut(IEnumerable<EntityFile> entityFiles)
        {
            if (!IsAllowed)
                return;
            G2Debug.Assert(entityFiles.All(entityFile => entityFile != null));
            filesToCheckOut.AddRange(entityFiles);
        }

        public void AddFilesToRemove(EntityFile entityFile)
        {
            if (!IsAllowed)
                return;
            G2Debug.Assert(entityFile != null);
            filesToRemove.Add(entityFile);
        }

        public void AddFilesToRemove(IEnumerable<EntityFile> entityFiles)
        {
            if (!IsAllowed)
                return;
            G2Debug.Assert(entityFiles.All(entityFile => entityFile != null));
            filesToRemove.AddRange(entityFiles);
        }

        /// <summary>
        /// Each resource is expected to be valid and not derived, but this is only asserted.
        /// </summary>
        public void AddResourcesToCheckOut(IEnumerable<ResourceID> resources)
        {
            if (!IsAllowed)
                return;
            G2Debug.Assert(resources.All(resource => !resource.IsDerived && resource.IsValid));
            resourcesToCheckOut.AddRange(resources);
        }
    }
}
