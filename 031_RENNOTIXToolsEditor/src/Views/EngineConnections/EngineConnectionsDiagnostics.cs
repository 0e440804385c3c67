/*
 * Builds the diagnostics shown for one engine connection entry and returns them sorted.
 * GetErrorMessages runs a lazy iterator over several checks. Some come from the entry's own flags:
 * a removed or unsupported target, a failed ping, or an invalid game address. Others are errors
 * from the target manager status checker and from the controller list's connection, kept only when
 * their subject identifies this entry. The result is then ordered by severity, subject name and
 * description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.WikiHelp;
using RENNOTIX.ToolsBase.Model.ConsoleAutomation;
using RENNOTIX.ToolsBase.Model.EngineInterface;



namespace RENNOTIX.Tools.Editor.Views.EngineConnections
{
 internal sealed class EngineConnectionsDiagnostics
    {
		/// <summary>
		/// Supplies the connection whose TargetErrors are scanned for errors about each entry.
		/// </summary>
		private readonly IEngineControllerList engineControllerList;





		internal EngineConnectionsDiagnostics (IEngineControllerList engineControllerList)
		{
			this.engineControllerList = engineControllerList;
		}

		#region Errors

		/// <summary>
		/// Materializes the lazy sequence so it can be sorted; List.Sort is not stable, so messages
		/// equal in all three keys may come out in either order.
		/// </summary>
		internal IEnumerable<ErrorMessage> GetErrorMessages (EngineConnectionsEntry entry)
		{
			List<ErrorMessage> messages = GetErrorMessagesInternal (entry).ToList ();
			messages.Sort (CompareErrorMessages);
			return messages;
		}

		private IEnumerable<ErrorMessage> GetErrorMessagesInternal (EngineConnectionsEntry entry)
		{
			IErrorMessageOrigin origin;
			// Target-manager entries (targetType set) are identified by type, id and name, and
			// manual entries by their whole info; this origin goes on every message this method
			// creates itself.
			if (entry.Info.targetType != null) {
				origin = new TargetOrigin (entry.Info.targetType.Value, entry.Info.id, entry.Info.name);
			} else {
				origin = new PassiveEngineOrigin (entry.Info);
			}



			if (entry.IsDeletedTargetManagerTarget) {
				G2Debug.Assert (entry.Info.targetType != null);

				if (DisposableSingleton<TargetManager>.Instance.IsTargetTypeSupported (entry.Info.targetType)) {
					string targetManagerDescription = DisposableSingleton<TargetManager>.Instance.
						GetTargetManagerDescription (entry.Info.targetType.Value);
					// The subject text also forms the help topic path, "Engine Connections/"
					// followed by the subject, so rewording the message changes the linked help
					// page.
					string subjectName = string.Format ("Target missing in {0}.", targetManagerDescription);

					yield return new ErrorMessage (subjectName, origin, Severity.Error,
												   new HelpTopic ("Engine Connections/" + subjectName));
				} else {
					string subjectName = string.Format ("Target type '{0}' is not supported.",
														entry.Info.targetType.Value.ToString ());

					yield return new ErrorMessage (subjectName, origin, Severity.Error,
												   new HelpTopic ("Engine Connections/" + subjectName));
				}
			}

			// IsAvailableByPing is also false when the entry has no dev address, so such entries
			// get this error too; manual and target-manager entries link to different help pages.
			if (!entry.IsAvailableByPing) {
				if (entry.IsManual) {
					yield return new ErrorMessage ("Target unavailable.", origin, Severity.Error,
												   new HelpTopic ("Engine Connections/Manual Target Unavailable"));
				} else {
					yield return new ErrorMessage ("Target unavailable.", origin, Severity.Error,
												   new HelpTopic ("Engine Connections/Target Unavailable"));
				}
			}

			foreach (ErrorMessage error in DisposableSingleton<TargetManagerStatusChecker>.Instance.Errors.Concat (
				engineControllerList.Connection.TargetErrors)) {
				TargetOrigin targetErrorSubject = error.Subject as TargetOrigin;

				// Errors from both sources are matched to this entry by key: a TargetOrigin
				// subject through a key built from its type and id, a PassiveEngineOrigin subject
				// by its own key. The continue keeps one error from being yielded twice.
				if (targetErrorSubject != null && entry.Info.Key ==
					new PassiveEngineKey (targetErrorSubject.TargetType, targetErrorSubject.TargetID)) {
					yield return error;
					continue;
				}

				PassiveEngineOrigin passiveEngineErrorSubject = error.Subject as PassiveEngineOrigin;

				if (passiveEngineErrorSubject != null && entry.Info.Key == passiveEngineErrorSubject.Key) {
					yield return error;
					continue;
				}
			}

			// Downgraded to a warning when the address can still be detected from the target
			// manager.
			if (!entry.IsGameAddressValid) {
				yield return new ErrorMessage (
					"The game address is not a valid IP address or hostname.", origin,
					entry.IsPossibleToDetectGameAddress ? Severity.Warning : Severity.Error,
					new HelpTopic ("Engine Connections/Invalid game address"));
			}
		}

		/// <summary>
		/// Orders by the underlying order of the Severity enum, then SubjectName, then Description,
		/// each ascending.
		/// </summary>
		private static int CompareErrorMessages (ErrorMessage x, ErrorMessage y)
		{
			// ReSharper disable ConvertIfStatementToReturnStatement
			int severityDifference = x.Severity.CompareTo (y.Severity);

			if (severityDifference != 0) {
				return severityDifference;
			}

			int subjectDifference = x.SubjectName.CompareTo (y.SubjectName);

			if (subjectDifference != 0) {
				return subjectDifference;
			}

			return x.Description.CompareTo (y.Description);
			// ReSharper restore ConvertIfStatementToReturnStatement
		}

		#endregion
	}

}
