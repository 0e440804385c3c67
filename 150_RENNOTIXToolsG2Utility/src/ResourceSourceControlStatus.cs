/*
 * Holds one file's source-control state as a serializable struct whose fields map by G2Name to an
 * external record, and derives exclusive-lock facts from its file type strings. A file type is a
 * base type followed by zero or more '+attribute' parts, and the 'l' attribute in the working type
 * or head type decides the lock properties. ToString flattens the fields and the derived lock
 * values into one line for logging.
 */
using System;
using System.Linq;
using System.Collections;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Text.RegularExpressions;
using RENNOTIX.Tools.Base;


namespace RENNOTIX.Tools.G2Utility {
	[Serializable]
	[G2Type("SResourceSourceControlStatus")]
	public struct ResourceSourceControlStatus {

		public static readonly string ADD = "add";
		public static readonly string EDIT = "edit";
		public static readonly string DELETE = "delete";
		public static readonly string BRANCH = "branch";
		public static readonly string INTEGRATE = "integrate";

		[G2Name("clientFile")]
		public string clientFile;

		[G2Name("depotFile")]
		public string depotFile;

		[G2Name("headAction")]
		public string headAction;

		[G2Name("headType")]
		public string headType;

		[G2Name("action")]
		public string action;

		[G2Name("type")]
		public string type;

		[G2Name("otherOpenUser")]
		public string otherOpenUser;

		[G2Name("changeList")]
		public string changeList;

		[G2Name("nHeadChange")]
		public int headChange;

		[G2Name("nHeadRevision")]
		public int headRevision;

		[G2Name("nHaveRevision")]
		public int haveRevision;

		[G2Name("bValid")]
		public bool valid;

		[G2Name("bInChangeList")]
		public bool inChangeList;

		[G2Name("bInOurChangeList")]
		public bool inOurChangeList;

		[G2Name("bLocked")]
		public bool locked;

		[G2Name("bOurLock")]
		public bool ourLock;

		[G2Name("otherLockUser")]
		public string otherLockUser;

		[G2Name("bSubmitLocked")]
		public bool submitLocked;

		[G2Name("bOurSubmitLock")]
		public bool ourSubmitLock;

		[G2Name("otherSubmitLockUser")]
		public string otherSubmitLockUser;

		[G2Name("sErrorMessage")]
		public string errorMessage;

		/// <summary>
		/// Boolean fields print as one of two words, such as Locked or Unlocked, and the
		/// exclusive-lock entries come from the derived properties rather than from stored fields.
		/// </summary>
		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("HeadRev({0}) ", headRevision);
			sb.AppendFormat("HaveRev({0}) ", haveRevision);
			sb.AppendFormat("HeadAction({0}) ", headAction);
			sb.AppendFormat("Action({0}) ", action);
			sb.AppendFormat("ChangeList({0}) ", changeList);
			sb.AppendFormat("{0} ", inChangeList ? "InChangeList" : "NotInChangeList");
			sb.AppendFormat("{0} ", inOurChangeList ? "InOurChangeList" : "NotInOurChangeList");
			sb.AppendFormat("OtherOpenUser({0}) ", otherOpenUser);
			sb.AppendFormat("{0} ", locked ? "Locked" : "Unlocked");
			sb.AppendFormat("{0} ", ourLock ? "OurLock" : "OtherLock");
			sb.AppendFormat("OtherLockUser({0}) ", otherLockUser);
			sb.AppendFormat("{0} ", submitLocked ? "SubmitLocked" : "SubmitUnlocked");
			sb.AppendFormat("{0} ", ourSubmitLock ? "OurSubmitLock" : "OtherSubmitLock");
			sb.AppendFormat("OtherSubmitLockUser({0}) ", otherSubmitLockUser);
			sb.AppendFormat("{0} ", ExclusiveLocked ? "ExclusiveLocked" : "ExclusiveUnlocked");
			sb.AppendFormat("{0} ", OurExclusiveLock ? "OurExclusiveLock" : "OtherExclusiveLock");
			sb.AppendFormat("OtherExclusiveLockUser({0}) ", OtherExclusiveLockUser);
			sb.AppendFormat("ErrorMessage({0}) ", errorMessage);

			return sb.ToString();
		}

		public bool OurExclusiveLock {
			get {
				// For an add, the file's opened type is checked; for any other non-empty action
				// the head type is checked. Example: action 'add' with type 'text+l' gives true,
				// while an empty or null action gives false.
				if (action == ResourceSourceControlStatus.ADD && Attributes.Contains("l"))
					return true;
				else if (!string.IsNullOrEmpty(action) && HeadAttributes.Contains("l"))
					return true;
				else
					return false;
			}
		}

		public bool ExclusiveLocked {
			get {
				return OtherExclusiveLock || OurExclusiveLock;
			}
		}

		public bool OtherExclusiveLock {
			get {
				// True only when the file is open in a change list that is not ours and the head
				// type carries 'l'; the opened type is not consulted.
				return inChangeList && !inOurChangeList && HeadAttributes.Contains("l");
			}
		}

		public string OtherExclusiveLockUser {
			get {
				// Null whenever OtherExclusiveLock is false, even if otherOpenUser is set.
				if (!OtherExclusiveLock)
					return null;
				else
					return otherOpenUser;
			}
		}

		public IEnumerable<string> HeadAttributes {
			get {
				return GetAttributes(this.headType);
			}
		}

		public IEnumerable<string> Attributes {
			get {
				return GetAttributes(this.type);
			}
		}

		public static IEnumerable<string> GetAttributes(string fileType) {
			// A null or empty type yields no attributes without reaching the regex.
			if (String.IsNullOrEmpty(fileType))
				return new string[] { };

			// Each repeated '+attribute' match is a separate capture of the one group. Example:
			// 'binary+l+x' gives 'l' and then 'x'.
			return ParseFileType(fileType).Groups["attribute"].Captures.Cast<Capture>().Select(capture => capture.Value);
		}

		public static string GetBaseType(string fileType) {
			return ParseFileType(fileType).Groups["basetype"].Value;
		}

		/// <summary>
		/// Anchored at both ends, so a type containing any character other than letters, digits and
		/// '+' separators fails to match.
		/// </summary>
		private static readonly Regex fileTypeExpression = new Regex("^(?<basetype>[a-zA-Z0-9]+)(\\+(?<attribute>[a-zA-Z0-9]+))*$");
		private static Match ParseFileType(string fileType) {
			Match match = fileTypeExpression.Match(fileType);

			// If the assertion does not stop execution, a failed match is still returned; its
			// groups are empty, giving no attributes and an empty base type.
			G2Debug.Assert(match.Success, String.Format("Cannot parse file type '{0}'.", fileType));
			return match;
		}

	} // struct ResourceSourceControlStatus

} // namespace RENNOTIX.Tools.G2Utility
