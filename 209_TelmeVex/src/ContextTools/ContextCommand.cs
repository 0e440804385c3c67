/*
 * Callback signatures for checking and running a context command on untyped targets.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TelmeVex.ContextTools
{
    public delegate bool AppliableForDelegate( ContextCommand command, IEnumerable targets );
    public delegate void InvokeDelegate( ContextCommand command, IEnumerable targets );
}
