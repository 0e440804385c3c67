/*
 * Connects an enum-typed property to a ContextToolbarComboBox that lists every value of the enum.
 * The value is read from and written to either a single handler object or each object in the
 * toolbar's current targets. Update loads the current value with mUpdating set, so that setting
 * the combo does not write back through SelectionChanged. When the values disagree, or the handler
 * reports them as mixed, the combo shows no selection.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;

namespace TelmeVex.ContextTools
{
    class ContextToolbarComboItem : ContextToolbarItem
    {
        object mHandler;
        PropertyInfo mProperty;
        MethodInfo mCheckMixedFunc;
        ContextToolbarComboBox mCombo;
        string mTooltip = "";
        /// <summary>
        /// Set during Update so that SelectionChanged changes made by code are not written back to
        /// the targets.
        /// </summary>
        bool mUpdating;

        public ContextToolbarComboItem(PropertyInfo prop)
        {
            mProperty = prop;
            // Only enum properties are accepted, because the combo is filled from Enum.GetValues.
            if (!mProperty.PropertyType.IsEnum)
                throw new ArgumentException("Property must be an enumeration type for ContextToolbarComboItem");
            // get attributes
            ContextPropertyAttribute cpAttr = NxCommon.GetPropAttribute<ContextPropertyAttribute>(prop);
            if (cpAttr != null)
                mTooltip = cpAttr.Tooltip;
        }
        public ContextToolbarComboItem(object handler, PropertyInfo prop)
        {
            mHandler = handler;
            mProperty = prop;
            if (!mProperty.PropertyType.IsEnum)
                throw new ArgumentException("Property must be an enumeration type for ContextToolbarComboItem");
            // get attributes
            ContextPropertyAttribute cpAttr = NxCommon.GetPropAttribute<ContextPropertyAttribute>(prop);
            if (cpAttr != null)
                mTooltip = cpAttr.Tooltip;
            // locate the check mixed function
            string fname = "Get" + mProperty.Name + "Mixed";
            MethodInfo func = mHandler.GetType().GetMethod(fname);
            if (func != null && func.IsPublic && !func.IsAbstract && func.ReturnType == typeof(bool))
                mCheckMixedFunc = func;
        }
        public override void Initialize(ContextToolbar toolbar)
        {
            base.Initialize(toolbar);
            mCombo = new ContextToolbarComboBox();
            mCombo.NormalColor = mToolbar.BaseColor;
            mCombo.BackColor = mToolbar.EditBackColor;
            mCombo.ForeColor = mToolbar.EditForeColor;
            Array items = Enum.GetValues(mProperty.PropertyType);
            // Enum.GetValues returns a typed array, so the values are copied into an object[] for
            // Items. The boxed values still compare equal by value in SelectedItem's
            // Array.IndexOf.
            object[] copy = new object[items.Length];
            items.CopyTo(copy, 0);
            mCombo.Items = copy;
            mCombo.Font = mToolbar.Font;
            mCombo.Parent = mToolbar;
            mCombo.Visible = true;
            mCombo.SelectionChanged += new EventHandler(mCombo_SelectionChanged);
        }

        void mCombo_SelectionChanged(object sender, EventArgs e)
        {
            if (mUpdating)
                return;
            object val = mCombo.SelectedItem;
            if (mHandler != null)
            {
                // With a handler, only the handler gets the value; otherwise every target gets it.
                mProperty.SetValue(mHandler, val, null);
            }
            else
            {
                foreach (object obj in mTargets)
                    mProperty.SetValue(obj, val, null);
            }
        }

        public override int CalculateWidth(Graphics g)
        {
            return mCombo.CalculateNeededWidth();
        }
        public override Control ContainedControl
        {
            get { return mCombo; }
        }
        public override void SetBounds(Rectangle bounds)
        {
            base.SetBounds(bounds);
            // Places the combo at the bounds stored by base.SetBounds.
            mCombo.Bounds = mBounds;
        }
        public override void Update(System.Collections.IEnumerable targets)
        {
            mUpdating = true;
            base.Update(targets);
            object val = null;
            if (mHandler != null)
            {
                // The handler's mixed check, when present, takes precedence over reading the
                // property.
                if (mCheckMixedFunc != null && (bool)mCheckMixedFunc.Invoke(mHandler, null))
                    val = null;
                else
                    val = mProperty.GetValue(mHandler, null);
            }
            else
            {
                foreach (object targ in mTargets)
                {
                    object propVal = mProperty.GetValue(targ, null);
                    // Takes the first target's value, then clears it at the first target that
                    // differs: values A, A, B give null, so the combo shows no selection.
                    if (val == null) // first time
                        val = propVal;
                    else if (!val.Equals(propVal))
                    {
                        val = null;
                        break;
                    }
                }
            }
            // A null value clears the selection; mUpdating is still set, so the resulting
            // SelectionChanged is ignored.
            mCombo.SelectedItem = val;
            mUpdating = false;
        }
        public override string Tooltip
        {
            get { return mTooltip; }
        }
    }
}
