/*
 * Returns to the raising document whether its checkout request succeeded.
 */
using System;

namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
    public class RequestCheckoutArg : EventArgs
    {
        public bool CheckedOut { get; set; }
    }
}
