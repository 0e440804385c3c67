/*
 * Defines an Origin enumeration with fixed numeric values, and a contract for objects that can
 * take focus.
 */
using System;

namespace RENNOTIX.Tools.G2Utility
{
    /// <summary>
    /// ProgressContext is an alias, so it and PROGRESSCONTEXT share the value 2.
    /// </summary>
    public enum Origin {NOT_SPECIFIED = 0, EDITOR = 1, PROGRESSCONTEXT = 2, REMOTE = 3, ENGINE = 4, EDITOR_ONLINESERVICE = 5, ResourceServer = 6, ProgressContext = PROGRESSCONTEXT}

    public interface IFocusTarget
    {
        Boolean DoesAcceptFocus();
        void Focus();
    }
}
