/*
 * Shows word and dialog item counts for a set of conversations in a small Windows Forms control.
 * Both count labels read "counting..." until UpdateStatisticsAsync is awaited. That method runs a
 * StatisticsCollector over the conversations, then fills the labels with one of two formats,
 * adding not-recorded counts only when the active language is not the default one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;

namespace RENNOTIX.Apps.Sweet.SweetDLL.SolutionExplorer
{
    public class StatisticsControl : UserControl
    {
        private System.ComponentModel.IContainer components;
        private Label statisticsTitleLabel;
        private Label wordCountLabel;
        private Label dialogItemCountLabel;

        /// <summary>
        /// Exposes the title label itself so its text, which starts as "Language:", can be set from
        /// outside.
        /// </summary>
        public Label TitleLabel { get { return this.statisticsTitleLabel; } }

        public StatisticsControl()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.statisticsTitleLabel = new Label();
            this.wordCountLabel = new Label();
            this.dialogItemCountLabel = new Label();
            this.SuspendLayout();
            // 
            // statisticsTitleLabel
            // 
            this.statisticsTitleLabel.AutoSize = true;
            this.statisticsTitleLabel.Location = new System.Drawing.Point(3, 0);
            this.statisticsTitleLabel.Name = "statisticsTitleLabel";
            this.statisticsTitleLabel.Size = new System.Drawing.Size(58, 13);
            this.statisticsTitleLabel.TabIndex = 9;
            this.statisticsTitleLabel.Text = "Language:";
            // 
            // wordCountLabel
            // 
            this.wordCountLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.wordCountLabel.AutoSize = true;
            this.wordCountLabel.Location = new System.Drawing.Point(77, 0);
            this.wordCountLabel.Name = "wordCountLabel";
            this.wordCountLabel.Size = new System.Drawing.Size(57, 13);
            this.wordCountLabel.TabIndex = 10;
            this.wordCountLabel.Text = "counting...";
            // 
            // dialogItemCountLabel
            // 
            this.dialogItemCountLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.dialogItemCountLabel.AutoSize = true;
            this.dialogItemCountLabel.Location = new System.Drawing.Point(77, 13);
            this.dialogItemCountLabel.Name = "dialogItemCountLabel";
            this.dialogItemCountLabel.Size = new System.Drawing.Size(57, 13);
            this.dialogItemCountLabel.TabIndex = 11;
            this.dialogItemCountLabel.Text = "counting...";
            // 
            // StatisticsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.dialogItemCountLabel);
            this.Controls.Add(this.statisticsTitleLabel);
            this.Controls.Add(this.wordCountLabel);
            this.Name = "StatisticsControl";
            this.Size = new System.Drawing.Size(279, 72);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public async Task UpdateStatisticsAsync
        (
            IEnumerable<ConversationModel> conversations,
            string languageCode,
            string languageName,
            string defaultLanguageCode
        )
        {
            var statsCollector = new StatisticsCollector(conversations, languageCode, languageName, defaultLanguageCode);
            // The label writes below run after this await, so they reach the UI thread only if
            // this method is awaited from UI code, where await resumes on the Windows Forms
            // synchronization context.
            StatisticsCollector.Statistics stats = await statsCollector.RunAsync();
            // The branch compares the global Settings.ActiveLanguageCode, not the languageCode
            // argument, against defaultLanguageCode.
            if (Settings.ActiveLanguageCode == defaultLanguageCode)
            {
                this.UpdateStatisticsLabelForDefaultLanguage
                (
                    stats.WordCount,
                    stats.DialogItemCount
                );
            }
            else
            {
                this.UpdateStatisticsLabelForNonDefaultLanguage
                (
                    stats.WordCount,
                    stats.WordCountNotRecorded,
                    stats.DialogItemCount,
                    stats.DialogItemCountNotRecorded
                );

            }
        }

        private void UpdateStatisticsLabelForDefaultLanguage(int totalWordCount, int dialogItemCount)
        {
            // For example, 1 word gives "1 word." and 0 words give "0 words.".
            this.wordCountLabel.Text = String.Format("{0} word{1}.", totalWordCount, this.MultipleItemSuffix(totalWordCount));
            this.dialogItemCountLabel.Text = String.Format("{0} dialog item{1}.", dialogItemCount, MultipleItemSuffix(dialogItemCount));
        }

        private void UpdateStatisticsLabelForNonDefaultLanguage
        (
            int totalWordCount,
            int notRecordedWordCount,
            int dialogItemCount,
            int notRecordedDialogItemCount
        )
        {
            this.wordCountLabel.Text = String.Format
            (
                "{0} word{1}, {2} not recorded word{3}.",
                totalWordCount,
                this.MultipleItemSuffix(totalWordCount),
                notRecordedWordCount,
                this.MultipleItemSuffix(notRecordedWordCount)
            );
            // Only the total gets a plural suffix, so 3 items with 1 not recorded reads "3 dialog
            // items (1 not recorded).".
            this.dialogItemCountLabel.Text = String.Format
            (
                "{0} dialog item{1} ({2} not recorded).",
                dialogItemCount,
                this.MultipleItemSuffix(dialogItemCount),
                notRecordedDialogItemCount
            );
        }

        private string MultipleItemSuffix(int count)
        {
            // Only a count of exactly 1 is singular, so 0 and negative counts get "s".
            return count == 1 ? "" : "s";
        }
    }
}
