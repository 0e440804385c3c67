/*
 * Delegate signatures shared across the library for folding values, yes-or-no confirmations,
 * notifications, custom painting and collection callbacks.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TelmeVex
{
    /// <summary>
    /// Takes one item and the previous accumulated value and returns the new accumulated value.
    /// </summary>
    public delegate V AggregateFunc<T, V>( T item, V previous );

    /// <summary>
    /// The returned bool carries the handler's yes-or-no answer back to the caller.
    /// </summary>
    public delegate bool ConfirmHandler( object sender );
    public delegate bool ConfirmHandler<T>( T sender );

    /// <summary>
    /// Passes the clip rectangle along with the Graphics so a handler can limit its drawing to that
    /// area.
    /// </summary>
    public delegate void ControlPaintEventHandler( Control sender, Graphics g, Rectangle cliprect );

    public delegate void NotifyHandler( object Sender );
    public delegate void NotifyHandler<T>( T sender );

    /// <summary>
    /// These three collection delegates only accept reference types for T.
    /// </summary>
    public delegate void NxCollectionEventHandler<T>( INxCollection<T> pColl ) where T : class;
    public delegate bool NxCollectionItemChecker<T>( INxCollection<T> pColl, T pItem ) where T : class;
    public delegate void NxCollectionItemHandler<T>( INxCollection<T> pColl, T pItem ) where T : class;

    public delegate void SimpleDelegate();

    public delegate void TooltipPainter( Graphics g, Rectangle bounds, object data );
}
