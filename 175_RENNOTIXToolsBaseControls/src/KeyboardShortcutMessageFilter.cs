/*
 * Intercepts keyboard messages application-wide before any control sees them and offers each key
 * press and release as a shortcut to the focused controls, then to a shared default scope.
 * PreFilterMessage decodes the message and combines the key with a static modifier buffer. It then
 * walks the focus chain through HandleKeyDownInScopes or HandleKeyUpInScopes. Per-type legacy
 * handlers, registered in the constructor, can stop the walk so a standard control keeps a key for
 * itself. A 100 ms timer resets the modifier buffer when another process takes the foreground.
 * Install adds the single instance to the message filter chain and removes it again on dispose.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using RENNOTIX.Tools.Base;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Controls
{
    public sealed class KeyboardShortcutMessageFilter : Singleton<KeyboardShortcutMessageFilter>, IMessageFilter
    {
        public void AddLegacyControlHandler(Type type, IKeyboardShortcutLegacyControlHandler handler)
        {
            // The check goes through GetLegacyControlHandler, which matches base types too. After
            // TextBox is registered, registering a TextBox subclass also trips the assert.
            G2Debug.Assert(GetLegacyControlHandler(type) == null, string.Format("Handler already registered for {0}", type));

            // Order matters: lookup returns the first entry whose type fits, so earlier
            // registrations win when types overlap.
            legacyControlHandlers.Add(new KeyValuePair<Type, IKeyboardShortcutLegacyControlHandler>(type, handler));
        }

        /// <summary>
        /// Convert the given key value if it as an eqivalent modifier value
        /// </summary>
        public Keys ConvertAsModifierKeys(Keys value)
        {
            // Only the three modifier virtual keys map to flags. For example, ShiftKey becomes
            // Shift, while the A key becomes None and so leaves the buffer unchanged when ORed in.
            switch(value)
            {
                case Keys.ShiftKey:
                    {
                        return Keys.Shift;
                    }
                case Keys.ControlKey:
                    {
                        return Keys.Control;
                    }
                case Keys.Menu:
                    {
                        return Keys.Alt;
                    }
            }

            return Keys.None;
        }

        #region IMessageFilter Overrides
        public bool PreFilterMessage(
            ref Message m)
        {
            bool isHandled = false;
            var keyMessage = (WindowsMessage)m.Msg;
            switch (keyMessage)
            {
                case WindowsMessage.WM_KEYFIRST:
                case WindowsMessage.WM_SYSKEYDOWN:
                    {
                        // In Win32 key messages, the low 16 bits of lParam hold the repeat count
                        // and bit 30 holds the previous key state. A set bit 30 means this is an
                        // auto-repeat of a key that was already down.
                        int repeatCount = (int)m.LParam & 0xFFFF;
                        bool wasKeyDown = (((int)m.LParam & (1 << 30)) > 0);
                        Keys keys = (Keys)((int)m.WParam & 0xFFFF);
                        if(EnableKeyBuffering && !IsDebuggerConnected)
                        {
                            // Pressing a modifier adds its flag to the buffer. With Control held,
                            // a later S arrives as S | Control, and scopes see that as one
                            // combination.
                            ModifierKeysBuffer |= ConvertAsModifierKeys(keys);
                        }
                        else
                        {
                            // While a debugger is attached, buffered state is dropped for the live
                            // modifier state, because key releases can be lost when a breakpoint
                            // takes focus.
                            ResetModifier();
                        }
                        isHandled = HandleKeyDownInScopes(keys | ModifierKeysBuffer, repeatCount, wasKeyDown);

                        break;
                    }
                case WindowsMessage.WM_KEYUP:
                case WindowsMessage.WM_SYSKEYUP:
                    {
                        Keys keys = (Keys)((int)m.WParam & 0xFFFF);
                        if(EnableKeyBuffering && !IsDebuggerConnected)
                        {
                            // Releasing a modifier clears only its own flag. A non-modifier key
                            // converts to None, so ~None leaves the buffer as it was.
                            ModifierKeysBuffer &= ~ConvertAsModifierKeys(keys);
                        }
                        else
                        {
                            ResetModifier();
                        }
                        isHandled = HandleKeyUpInScopes(keys | ModifierKeysBuffer);
                        break;
                    }
            }
            // The buffer is reloaded from Control.ModifierKeys after every message, including ones
            // that are not key messages, so the next message starts from the live modifier state.
            ResetModifier();
            // Returning true consumes the message, so the focused control never receives it.
            return isHandled;
        }
        #endregion


        /// <summary>
        /// Explicitly constructs the default handlers
        /// </summary>
        KeyboardShortcutMessageFilter()
        {
            AddLegacyControlHandler(typeof(TextBox), new TextBoxKeyboardShortcutLegacyControlHandler());
            AddLegacyControlHandler(typeof(ListBox), new ListBoxKeyboardShortcutLegacyControlHandler());
            AddLegacyControlHandler(typeof(ComboBox), new ComboBoxKeyboardShortcutLegacyControlHandler());
            AddLegacyControlHandler(typeof(TreeView), new TreeViewKeyboardShortcutLegacyControlHandler());
            AddLegacyControlHandler(typeof(ElementHost), new ElementHostKeyboardShortcutLegacyControlHandler());

            // A Windows Forms timer ticks on the UI thread, so the tick handler shares the static
            // buffer with PreFilterMessage without locking.
            checkActiveWindowTimer = new Timer();
            checkActiveWindowTimer.Interval = 100;
            checkActiveWindowTimer.Tick += checkActiveWindowTimer_Tick;
            checkActiveWindowTimer.Start();
        }


        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern IntPtr GetWindowThreadProcessId(
            IntPtr hWnd,
            out uint ProcessId);

        private void checkActiveWindowTimer_Tick(object sender, EventArgs e)
        {
            IntPtr hwnd;
            try
            {
                hwnd = GetForegroundWindow();
            }
            catch (EntryPointNotFoundException)
            {
                // No user32 on this platform (Mono on X11): the foreground window cannot be polled.
                checkActiveWindowTimer.Stop();
                return;
            }
            // The owning process is looked up only when the foreground window changes. Modifiers
            // held while another process was active are then replaced by the current state rather
            // than left stuck in the buffer.
            if(hwnd != lastActiveWindow)
            {
                lastActiveWindow = hwnd;
                uint processId;
                GetWindowThreadProcessId(hwnd, out processId);
                if(processId != lastActiveProcess)
                {
                    ResetModifier();
                    lastActiveProcess = processId;
                }
            }
        }

        /// <summary>
        /// Checks to see if the scope is valid for the current operation,
        /// i.e. if it is not null and has the proper operation enabled.
        /// </summary>
        static bool IsEventValidForScope(
            IKeyboardShortcutScope scope,
            KeyboardShortcutScopeEventType eventType)
        {
            // This is a flag test: every bit of eventType must be set in SupportedEvents. A
            // control that does not implement the scope interface arrives here as null and fails.
            return (scope != null && (scope.SupportedEvents & eventType) == eventType);
        }

        static bool HandleKeyUpInScopes(Keys keys)
        {
            // The focus chain is offered in the order KeyboardFocusTracker returns it, and the
            // first scope that handles the key ends the search.
            foreach(Control control in KeyboardFocusTracker.GetFocusChain())
            {
                var scope = control as IKeyboardShortcutScope;
                if(IsEventValidForScope(scope, KeyboardShortcutScopeEventType.eKEY_UP) && scope.HandleShortcutKeyUp(keys))
                {
                    return true;
                }
            }

            // The default scope is consulted only when something in the application has focus, and
            // only after no scope in the chain took the key.
            if(!KeyboardFocusTracker.GetFocusChain().IsEmpty() && IsEventValidForScope(DefaultScope, KeyboardShortcutScopeEventType.eKEY_UP) && DefaultScope.HandleShortcutKeyUp(keys))
            {
                return true;
            }

            return false;
        }

        static bool HandleKeyDownInScopes(
            Keys keys,
            int repeatCount,
            bool wasKeyDown)
        {
            foreach(Control control in KeyboardFocusTracker.GetFocusChain())

            {
                var scope = control as IKeyboardShortcutScope;
                if(IsEventValidForScope(scope, KeyboardShortcutScopeEventType.eKEY_DOWN) && scope.HandleShortcutKeyDown(keys, repeatCount, wasKeyDown))
                {
                    return true;
                }

                var handler = GetLegacyControlHandler(control.GetType());
                // When a standard control such as a TextBox consumes the key itself, the filter
                // returns false. The message then reaches that control, and scopes further up the
                // chain and the default scope never see it. Key-up has no such check.
                if(handler != null && handler.IsHandledDirectly(control, keys))
                {
                    return false;
                }
            }

            if(!KeyboardFocusTracker.GetFocusChain().IsEmpty() && IsEventValidForScope(DefaultScope, KeyboardShortcutScopeEventType.eKEY_DOWN) && DefaultScope.HandleShortcutKeyDown(keys, repeatCount, wasKeyDown))
            {
                return true;
            }

            return false;
        }

        static IKeyboardShortcutLegacyControlHandler GetLegacyControlHandler(Type type)
        {
            foreach(var keyValuePair in legacyControlHandlers)
            {
                // IsAssignableFrom lets one registration cover derived controls, so a subclass of
                // ComboBox uses the ComboBox handler.
                if(keyValuePair.Key.IsAssignableFrom(type))
                {
                    return keyValuePair.Value;
                }
            }

            return null;
        }

        static void ResetModifier()
        {
            ModifierKeysBuffer = Control.ModifierKeys;
        }

        #region Helper Classes

        /// <summary>
        /// Automates the process to add and remove the shortcut filter
        /// </summary>
        sealed class Installer : IDisposable
        {
            public Installer()
            {
                // Instance is the singleton, so the first Install also constructs it, which
                // registers the default handlers and starts the timer.
                Application.AddMessageFilter(Instance);
            }

            public void Dispose()
            {
                Application.RemoveMessageFilter(Instance);
            }
        }

        #endregion


        /// <summary>
        /// The returned object should be disposed, for example in a using block, to take the filter
        /// out of the application's message chain again.
        /// </summary>
        public static IDisposable Install()
        {
            return new Installer();
        }

        Timer checkActiveWindowTimer;
        IntPtr lastActiveWindow;

        static bool IsDebuggerConnected
        {
            get
            {
                return EnableDebuggerDetection && System.Diagnostics.Debugger.IsAttached;
            }
        }
        static Keys ModifierKeysBuffer = Keys.None;
        static bool EnableKeyBuffering = true;
        static bool EnableDebuggerDetection = true;
        static readonly List<KeyValuePair<Type, IKeyboardShortcutLegacyControlHandler>> legacyControlHandlers = new List<KeyValuePair<Type, IKeyboardShortcutLegacyControlHandler>>();

        public static IKeyboardShortcutScope DefaultScope { get; set; }

        uint lastActiveProcess;
    }
}
