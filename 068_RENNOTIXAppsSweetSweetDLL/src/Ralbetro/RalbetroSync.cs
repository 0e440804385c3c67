/*
 * Syncs a Sweet script to Ralbetro in stages, driven from the UI thread. Sync will not start if
 * external file changes were ignored or the project is unsaved, and it warns when the default
 * changelist is not empty. It then runs the propagator's precondition check as a background task.
 * Each task's completion handler starts the next stage: a passing check launches propagation, and
 * a successful propagation may ask the user to confirm file operations. One propagator instance
 * carries the cancellation, success and issue state through every stage. Once propagation has
 * started, every outcome ends by reopening the project, either directly or through the
 * file-operation callback.
 */
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Apps.Sweet.SweetDLL.Exporter;
using RENNOTIX.Apps.Sweet.SweetDLL.MultiLineTextView;
using System.ComponentModel;
using System.Windows.Forms;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro
{
    public class RalbetroSync
    {
        /// <summary>
        /// The checks run in a fixed order, and any early return happens before the propagator is
        /// created. startFolder is passed to the propagator unchanged, and null is its default.
        /// </summary>
        public static void Sync(ScriptModel script, Folder startFolder = null)
        {
            var progressBar = new ProgressBarForm();
            // Marquee style shows activity without a percentage while the synchronous checks below
            // run.
            progressBar.ProgressBar.Style = ProgressBarStyle.Marquee;
            progressBar.Text = "Preparing...";
            progressBar.Show();

            if (script.ExternalFileChangesWereIgnoredByUser)
            {
                progressBar.Hide();
                MessageBox.Show(
                    "Sweet files were modified externally, but when this happened you chose not to reload the project. Please reload the project before proceeding.",
                    "External changes ignored", MessageBoxButtons.OK);
                return;
            }

            if (script.NeedsToBeSaved)
            {
                progressBar.Hide();
                MessageBox.Show("Your project is unsaved. Please save it first.", "Project unsaved", MessageBoxButtons.OK);
                return;
            }

            // Unlike the two checks above, this one is only a warning: OK shows the progress form
            // again and continues, while Cancel stops.
            if (!FileManager.IsChangelistEmpty())
            {
                progressBar.Hide();
                DialogResult result = MessageBox.Show("You have files on your default Perforce changelist. You can continue, but it may be harder to recover if something goes wrong.", "P4 default changelist is not empty", MessageBoxButtons.OKCancel);
                if (result == DialogResult.Cancel)
                    return;
                progressBar.Show();
            }

            var propagator = new SweetToRalbetroPropagator(script, startFolder, false);

            // The same value is passed to RunAsyncWithProgress and used to scale each progress
            // report. A report of 0.25 becomes 2500, and the int cast drops any fractional part.
            int progressScale = 10000;
            
            progressBar.Hide();
            MainForm.mainForm.RunAsyncWithProgress(
                delegate(object sender, DoWorkEventArgs args)
                {
                    BackgroundWorker worker = (BackgroundWorker) sender;
                    // When this task completes, control passes to PreconditionCheckFinished with
                    // the same propagator, which holds the outcome of the check.
                    worker.RunWorkerCompleted += delegate(object o, RunWorkerCompletedEventArgs eventArgs)
                    {
                        PreconditionCheckFinished(propagator);
                    };

                    // Each progress change is scaled by progressScale and forwarded through the
                    // worker's ReportProgress.
                    var progressMarshaller = new ProgressMarshaller {Verbose = false};
                    progressMarshaller.ProgressChanged +=
                        delegate(object o, ProgressMarshaller.ProgressChangedEventArgs eventArgs)
                        {
                            worker.ReportProgress((int)(eventArgs.Progress * progressScale));
                        };

                    propagator.CheckPreconditions(progressMarshaller, false);
                },
                ProgressBarStyle.Continuous, "Checking preconditions...",
                progressScale, true, "Cancel", propagator.Cancel, null);
        }

        /// <summary>
        /// Runs when the precondition task completes. A cancelled or failed check ends the sync
        /// without reopening the project. A passing check starts propagation as a second background
        /// task, set up like the first.
        /// </summary>
        private static void PreconditionCheckFinished(SweetToRalbetroPropagator propagator)
        {
            if (propagator.WasCancelled)
                return;

            //  Check the results of the Precondition check
            if ( ! propagator.Succeeded)
            {
                string issues = propagator.Issues.AllIssues();
                string topMessage = "Sweet is unable to propagate data to Ralbetro because of the following issues:";
                MultiLineTextView.MultiLineTextView.Show(issues, "Precondition check failed", topMessage);
            }
            else
            {
                // Preemptive checkout on folder or conversation change is turned off on the main
                // form's loaded script before propagation starts, and it is not turned back on
                // here.
                MainForm.mainForm.LoadedScript.ShouldPreemptivelyCheckoutOnFolderOrConversationChange = false;
                
                int progressScale = 10000;
                
                MainForm.mainForm.RunAsyncWithProgress(
                    delegate(object sender, DoWorkEventArgs args)
                    {
                        BackgroundWorker worker = (BackgroundWorker) sender;
                        worker.RunWorkerCompleted += delegate(object o, RunWorkerCompletedEventArgs eventArgs)
                        {
                            PropagatorFinished(propagator);
                        };

                        var progressMarshaller = new ProgressMarshaller { Verbose = false };
                        progressMarshaller.ProgressChanged +=
                            delegate(object o, ProgressMarshaller.ProgressChangedEventArgs eventArgs)
                            {
                                worker.ReportProgress((int)(eventArgs.Progress * progressScale));
                            };

                        propagator.Propagate(progressMarshaller);
                    },
                    ProgressBarStyle.Continuous, "Propagating to Ralbetro...",
                    progressScale, true, "Cancel", propagator.Cancel, null);
            }
        }

        /// <summary>
        /// Cancelled, failed and no-change outcomes, as well as a declined confirmation, all fall
        /// through to ReloadProject at the end.
        /// </summary>
        private static void PropagatorFinished(SweetToRalbetroPropagator propagator)
        {
            if (!propagator.WasCancelled)
            {
                if (!propagator.Succeeded)
                {
                    string issues = propagator.Issues.AllIssues();
                    string topMessage = "Sweet was unable to propagate data to Ralbetro because of the following issues:";
                    MultiLineTextView.MultiLineTextView.Show(issues, "Unable to propagate to Ralbetro", topMessage);
                }
                else
                {
                    // The user is asked to confirm only when file operations are pending. The
                    // dialog shows a heading line followed by the propagator's log.
                    if (propagator.NeedsFileOperations())
                    {
                        string title = "Propagate finished";
                        string text = "Update Sweet files with Ralbetro object Guids.\n" + propagator.Log.AllIssues();
                        string topMessage = "Propagate finished with no issues.\n\nFollowing is a list of changes that will be written to disk if you press OK.";
                        DialogResult result = new MultiLineTextView.MultiLineTextView(text, title, topMessage)
                        {
                            OtherButton = {Text = "Cancel", Visible = true}
                        }.ShowDialog();
                        if (result == DialogResult.OK)
                        {
                            // The completion callback does the reload, so this method returns
                            // early rather than also reaching ReloadProject below.
                            propagator.DoFileOperations(delegate(object sender1, RunWorkerCompletedEventArgs completedEventArgs)
                            {
                                PropagatorFileOperationsFinished(propagator);
                            });
                            return;
                        }
                    }
                    else
                        MessageBox.Show("Propagate finished with no issues. No changes needed to be made to Ralbetro or Sweet objects.", "Propagate finished", MessageBoxButtons.OK);
                }
            }

            ReloadProject(propagator);
        }

        /// <summary>
        /// Runs after the file operations complete. Succeeded is checked again so that a failure
        /// while saving is reported, and the project is reopened either way.
        /// </summary>
        private static void PropagatorFileOperationsFinished(SweetToRalbetroPropagator propagator)
        {
            if (!propagator.Succeeded)
            {
                string issues = propagator.Issues.AllIssues();
                string topMessage =
                    "Sweet was unable to save Ralbetro objects. You should revert your default changelist.\n\nThe following issues prevented saving Ralbetro objects:";
                MultiLineTextView.MultiLineTextView.Show(issues, "Unable to propagate to Ralbetro", topMessage);
            }
            ReloadProject(propagator);
        }

        /// <summary>
        /// Closes the project and reopens it from the path of the script the propagator holds. If
        /// there is no main form, nothing happens.
        /// </summary>
        private static void ReloadProject(SweetToRalbetroPropagator propagator)
        {
            MainForm form = MainForm.mainForm;
            if (form != null)
            {
                form.CloseProject();
                form.OpenProject(propagator.Script.ScriptPath);
            }
        }
    }
}
