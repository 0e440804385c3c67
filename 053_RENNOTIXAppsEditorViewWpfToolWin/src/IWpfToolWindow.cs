/*
 * Contract for a WPF control used as a tool window: show, hide, title and user settings.
 */
using System;
using RENNOTIX.Editor.Services;

namespace RENNOTIX.Apps.Editor.View.WpfToolWindow
{
    public interface IWpfToolWindow : IDisposable, IUserCustomizable
    {
        void Show();

        void Hide();

        string Title { get; }
    }
}
