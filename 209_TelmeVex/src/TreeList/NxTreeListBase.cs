/*
 * A generic tree-list node base whose members have empty bodies or return null. The lock methods
 * do nothing, Root and NextSibling give null, and both indexers return whatever TryGetData
 * produces. NxTreeListBase adds nothing to NxDataScroller.
 */
using System;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Drawing.Drawing2D;

using TelmeVex;

namespace TelmeVex.TreeList
{
    public class NxTreeListNodeBase<T> where T : NxTreeListNodeBase<T>, ITreeListNode, new()
    {
        internal NxTreeListBase mOwner;

        public EventHandler Changed;

        protected virtual void OnChanged(bool justData)
        {
        }

        public void Lock()
        {
        }

        public void Unlock()
        {
        }

        public INxTreeListNode Root
        {
            get { return null; }
        }

        public INxTreeListNode NextSibling
        {
            get { return null; }
        }

        public virtual object this[string columnName]
        {
            get { return TryGetData(columnName); }
        }

        public virtual object this[INxTreeListColumn column]
        {
            get { return TryGetData(column); }
        }

        public virtual object TryGetData(string columnName)
        {
            return null;
        }

        /// <summary>
        /// The column overload forwards the column name, so overriding the string overload serves
        /// both indexers. Passing a null column throws.
        /// </summary>
        public virtual object TryGetData(INxTreeListColumn column)
        {
            return TryGetData(column.Name);
        }
    }

    public class NxTreeListBase : NxDataScroller
    {
    }
}
