/*
 * Carries a single integer value, fixed at construction and read-only afterwards, for
 * value-changed events.
 */
using System;

namespace RENNOTIX.Tools.ColorSelector
{
    internal delegate void ValueChangedEventHandler(Object sender, ValueChangedEventArgs e);

   internal sealed class ValueChangedEventArgs : EventArgs
    {
        private int m_value = 0;
        internal int Value
        {
            get { return m_value; }
        }

        internal ValueChangedEventArgs(int newValue)
        {
            this.m_value = newValue;
        }
    }
}
