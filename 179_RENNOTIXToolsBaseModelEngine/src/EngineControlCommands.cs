/*
 * Groups two nested enums for engine control: a combinable set of axis constraints and the six
 * standard view directions.
 */
using System;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.Engine
{
    public static class EngineControlCommands
    {

        /// <summary>
        /// The values are single bits, so constraints combine: X | Z is 5.
        /// </summary>
        [Flags]
        public enum AxisConstraints
        {
            None = 0,
            X = 1,
            Y = 2,
            Z = 4
        }

        public enum StandardViews
        {
            Left,
            Right,
            Top,
            Front,
            Bottom,
            Back
        }
    }
}
