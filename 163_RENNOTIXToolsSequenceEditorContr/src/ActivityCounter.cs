using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.SequenceEditorControl
{
    /// <summary>
    /// Simple counter which activates a user operation when it goes from zero to one activity,
    /// and deactivates the user operation when the number of activities goes back to zero.
    /// </summary>
    class ActivityCounter
    {
        int numActivities;
        Operation notIdleOperation;

        public void StartActivity(string activity)
        {
            // Only the first of several overlapping activities starts the user operation; its name
            // carries that first activity.
            if (numActivities == 0)
            {
                G2Debug.Require(notIdleOperation == null);
                notIdleOperation = Operation.StartUserOperation(string.Format("Sequence Editor awaiting user input - activity: {0}", activity));
            }

            ++numActivities;
        }

        public void EndActivity()
        {
            // StartActivity and EndActivity must be paired; the operation is disposed only when
            // the last open activity ends.
            --numActivities;

            if (numActivities == 0)
            {
                G2Debug.AssertNotNull(notIdleOperation);
                notIdleOperation.Dispose();
                notIdleOperation = null;
            }
        }
    }
}
