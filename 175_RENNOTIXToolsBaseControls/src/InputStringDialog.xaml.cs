/*
 * Modal WPF prompt for a single string, with the window bound to itself as DataContext. It shows a
 * caption and a text, offers a list of choices when any are given, and keeps the entered value in
 * Input. Clicking OK reports acceptance through DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Controls
{
    public partial class InputStringDialog : Window
    {
        public static readonly DependencyProperty InputProperty = DependencyProperty.Register
        (
            "Input",
            typeof(String),
            typeof(InputStringDialog),
            new PropertyMetadata("")
        );

        public static readonly DependencyPropertyKey ChoicesPropertyKey = DependencyProperty.RegisterReadOnly
        (
            "Choices",
            typeof(ObservableCollection<String>),
            typeof(InputStringDialog),
            new PropertyMetadata(new ObservableCollection<String>())
        );

        private static readonly DependencyProperty ChoicesProperty = ChoicesPropertyKey.DependencyProperty;

        public InputStringDialog(string caption, string text, IEnumerable<string> choices = null)
        {
            Caption = caption;
            Text = text;

            // Choices is never assigned, so it returns the metadata default collection, which
            // every dialog instance shares. Clearing it first drops entries added by an earlier
            // dialog.
            Choices.Clear();
            if (choices != null)
            {
                Choices.AddRange(choices);
            }

            InitializeComponent();
            // Bindings in the XAML resolve against this window's own properties.
            DataContext = this;

            // SourceInitialized is raised once the native window handle exists.
            SourceInitialized += (x, y) => WindowsUtil.HideMinimizeAndMaximizeButtons(this);
        }
        public string Caption
        {
            get;
            private set;
        }
        public string Text
        {
            get;
            private set;
        }
        public bool HasChoices
        {
            get
            {
                return Choices.Count > 0;
            }
        }
        public String Input
        {
            get
            {
                return (String) GetValue(InputProperty);
            }
            set
            {
                SetValue(InputProperty, value);
            }
        }
        public ObservableCollection<String> Choices
        {
            get
            {
                return (ObservableCollection<String>) GetValue(ChoicesProperty);
            }
            private set
            {
                SetValue(ChoicesPropertyKey, value);
            }
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog and makes ShowDialog return true.
            DialogResult = true;
        }
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // The size after the first layout becomes the minimum, and the height also becomes the
            // maximum, so the user can only make the dialog wider.
            MinWidth = ActualWidth;
            MinHeight = ActualHeight;
            MaxHeight = ActualHeight;

            if (HasChoices)
            {
                cboCategory.Focus();
            }
            else
            {
                txtCategory.Focus();
            }
        }
    }
}
