/*
 * Enumerations shared by the library for colour channels, directions, arrow shapes, button, tab
 * and scrollbar options, pin sides and vertical alignment.
 */
using System;

namespace TelmeVex
{
    public enum ColorComponent
    {
        Alpha,
        Red,
        Green,
        Blue,
        Hue,
        Saturation,
        Lightness
    }

    public enum Direction
    {
        Left,
        Right,
        Up,
        Down
    }

    public enum NxArrowType
    {
        Simple,
        ToLine,
        FromLine,
        Double,
        Long,
        /// <summary>
        /// SingleArrow and DoubleArrow are aliases with the same values as Simple and Double, so
        /// they compare equal to them.
        /// </summary>
        SingleArrow = Simple,
        DoubleArrow = Double
    }

    /// <summary>
    /// Members are separate bits that can be combined, for example Focused | MouseOver gives 12,
    /// and Normal (0) means no bit is set.
    /// </summary>
    [Flags]
    public enum NxButtonState
    {
        Normal = 0,
        Disabled = 1,
        Down = 2,
        Focused = 4,
        MouseOver = 8,
        Pushed = 16,
        /// <summary>
        /// Pressed is an alias for Down and has the value 2.
        /// </summary>
        Pressed = Down
    }

    public enum NxButtonTextStyle
    {
        Singleline,
        Multiline,
        Vertical
    }

    public enum NxButtonType
    {
        Press,
        Switch
    }

    /// <summary>
    /// Default is the zero value, so a field of this type that is never assigned reads as Default.
    /// </summary>
    public enum TelmeVextyle
    {
        Default,
        Windows,
        Flat,
        Ctrl3D,
        Gradient1,
        Gradient2,
        Plastic,
        Glass
    }


    /// <summary>
    /// This enum has no Flags attribute and Bottom has the value 3, so each value stands on its
    /// own.
    /// </summary>
    public enum NxPinSide
    {
        None = 0,
        Left = 1,
        Top = 2,
        Right = 4,
        Bottom = 3
    }

    /// <summary>
    /// The combined members are precomputed bit unions, for example FirstLast = First (1) | Last
    /// (4) = 5, and All = 7 sets all three bits.
    /// </summary>
    [Flags]
    public enum NxScrollbarButton
    {
        None = 0,
        First = 1,
        PrevNext = 2,
        FirstPrevNext = 3,
        Last = 4,
        FirstLast = 5,
        PrevNextLast = 6,
        All = 7
    }

    public enum NxScrollbarFocusBehavior
    {
        NeverFocus,
        FocusParent,
        Focus
    }

    public enum NxScrollbarVisibility
    {
        Never,
        WhenNeeded,
        Always
    }

    public enum NxTabCloseButtonMode
    {
        DontDraw,
        OnSelectedTab,
        OnEveryTab
    }

    public enum NxTabSide
    {
        Top,
        Bottom
    }

    public enum Side
    {
        Left,
        Top,
        Right,
        Bottom
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom
    }
}
