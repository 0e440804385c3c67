/*
 * Delegates that bracket edits: one receives a description and candidate objects and returns a
 * bool, the other signals the end.
 */
using System.Collections.Generic;

namespace RENNOTIX.Tools.SequenceEditorControl
{
  public  delegate bool BeginningChangesHandler(string description, IEnumerable<object> candidatesForChanges);
  public  delegate void EndedChangesHandler();
}
