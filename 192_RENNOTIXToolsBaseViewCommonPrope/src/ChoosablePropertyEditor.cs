/*
 * Two WinForms editors that bind a property wrapper to a control: a drop-down list whose entries a
 * subclass supplies, and a text box whose text is converted to and from values. Each refreshes its
 * control when the wrapper raises ValueChanged, and writes user edits back through the wrapper's
 * Set. A ScopeFlag named updating is held open while the editor itself changes the control or the
 * value, so the change events this causes are ignored instead of looping back. Values equal to the
 * wrapper's default use the normal font and all others the changed font. Disposing clears Target
 * to detach from the wrapper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
	/// <summary>
	/// IPropertyEditorControl implementation based on a ComboBox.
	/// </summary>
	public class ChoosablePropertyEditor : IPropertyEditorControl, IDisposable
	{
		private ComboBox                control;
		private IPropertyWrapper        target;
		/// <summary>
		/// Held open while the editor sets the selection or writes the value, so the
		/// SelectedIndexChanged and ValueChanged events this raises are skipped.
		/// </summary>
		private readonly ScopeFlag      updating                        = new ScopeFlag();
		/// <summary>
		/// Items from the last CreateItems call, in the same order as the ComboBox entries, so a
		/// selected index maps straight to a value; null when the subclass supplies none.
		/// </summary>
		private List<ComboItem>         items                           = null;
        private EPGFonts                fonts;

        #region Construction/Destruction

        /// <summary>
        /// Protected, so only subclasses can create an instance. The list-only style stops free
        /// typing, so any selection comes from the item list.
        /// </summary>
        protected ChoosablePropertyEditor()
        {
            this.fonts = new EPGFonts();
            this.control                      = new NoWheelComboBox();
            this.control.FlatStyle            = FlatStyle.Flat;
            this.control.DropDownStyle        = ComboBoxStyle.DropDownList;
            this.control.SelectedIndexChanged+= new EventHandler(control_SelectedIndexChanged);
            this.control.Font                 = fonts.Normal;
            this.control.SizeChanged += new EventHandler(control_SizeChanged);
            this.control.MouseDown += new MouseEventHandler(control_MouseDown);
        }

        #endregion

        #region IPropertyEditor implementation

        public IPropertyWrapper Target
        {
            get
            {
                return this.target;
            }
            // Unhooks the old wrapper before switching. For a non-null wrapper it fills the list
            // and selection first and subscribes afterwards. Setting null only unhooks, and the
            // control keeps its last contents.
            set
            {
                if( this.target != null )
                    this.target.ValueChanged -= new ValueChangedHandler(target_ValueChanged);

                this.target = value;

                if( this.target != null )
                {
                    UpdateControlFromTarget();
                    this.target.ValueChanged += new ValueChangedHandler(target_ValueChanged);
                }
            }
        }

        public Control Control
        {
            get { return this.control; }
        }

        public void EndEdit()
        {
            // Nothing to do here
        }

        #endregion

        #region IDispose Members

        /// <summary>
        /// Dispose of unmanaged resources
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destructor
        /// </summary>
		~ChoosablePropertyEditor()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// With disposing true, clearing Target first removes the handler from the wrapper's
        /// ValueChanged, so the wrapper stops calling into the disposed control. The finalizer
        /// passes false and releases nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                IPropertyWrapper propertyWrapper = this.Target;
                if(propertyWrapper != null)
                    // Dispose of trailing events
                    this.Target = null;
                DisposableUtil.DisposeAndNull(ref this.control);
                DisposableUtil.DisposeAndNull(ref this.fonts);
            }
        }

        #endregion

        #region Item class

		/// <summary>
		/// One list entry: the value written to the target and the text the ComboBox shows, taken
		/// from ToString.
		/// </summary>
		protected struct ComboItem
		{
			public readonly object Value;
			public readonly string DisplayText;

			public ComboItem(object value, string displayText)
			{
				Value        = value;
				DisplayText  = displayText;
			}

			public override string ToString()
			{
				return DisplayText;
			}
		}

		#endregion

		#region Child interface

		/// <summary>
		/// Subclasses return the choices here. It is called each time a non-null Target is set.
		/// Returning null or an empty list leaves the box empty and skips selection.
		/// </summary>
		protected virtual List<ComboItem> CreateItems()
		{
			return null;
		}

		#endregion
		#region Target event handling

		private void target_ValueChanged(IEnumerable<RENNOTIX.Tools.Editor.Model.Entity> entities)
		{
			if( !this.updating )
			{
                SetSelectedIndex();
			}
		}

        #endregion

        #region Control event handling

        private void control_MouseDown(object sender, MouseEventArgs e)
        {
            control.Focus();
            control.DroppedDown = true;
        }

        private void control_SizeChanged(object sender, EventArgs e)
        {
            control.Invalidate();
        }

        #endregion

		/// <summary>
		/// With a single value, selects the first item whose value equals it, with two nulls
		/// counted as equal; for items (null, 1, 2) and a value of 2, index 2 is chosen. Multiple
		/// values or no item list clear the selection to -1, so the box shows blank.
		/// </summary>
		private void SetSelectedIndex()
		{
			using( updating.Set() )
			{
				// Linear search to find selected item
				if( this.target.SingleValue && this.items != null )
				{
					object value = target.Get();
					for( int j = 0; j < items.Count; j++ )
					{
						if( (value == null && items[j].Value == null) || (value != null && value.Equals(items[j].Value)))
						{
							control.SelectedIndex = j;
							break;
						}
					}
				}
				else
				{
					control.SelectedIndex = -1;
				}
				UpdateFont();
			}
		}

		#region SelectedIndexChanged

		/// <summary>
		/// A user choice writes the item's value to the target under updating, so the ValueChanged
		/// echo is ignored, and shows a wait cursor during the write.
		/// </summary>
		private void control_SelectedIndexChanged(object sender, EventArgs e)
		{
			if( updating ) return;

			if( items == null )
				return;

            using (updating.Set())
            {
                using (WaitCursor.Show(this.control))
                {
                    ComboItem item = items[control.SelectedIndex];
                    target.Set(item.Value);
                    UpdateFont();
                }
            }
		}

		#endregion

		#region UpdateControlFromTarget

        /// <summary>
        /// The normal font is used only when an item is selected and the target value equals
        /// GetDefaultValue under ObjectUtil.SafeEquals. A blank selection also gets the changed
        /// font.
        /// </summary>
        private void UpdateFont()
        {
			bool defaultValue = false;
            if (this.control.SelectedIndex >= 0 && this.items != null)
            {
                object value = target.Get();
				defaultValue = ObjectUtil.SafeEquals( value, target.GetDefaultValue());
            }
            this.control.Font = defaultValue ? this.fonts.Normal : this.fonts.Changed;
		}

		/// <summary>
		/// Rebuilds the list from CreateItems on every call, but applies selection and font only
		/// when there are items. The box is disabled for read-only targets whatever the items.
		/// </summary>
		private void UpdateControlFromTarget()
		{
			using( updating.Set() )
			{
				this.control.Items.Clear();

				items = CreateItems();

				if( items != null && items.Count > 0 )
				{
					foreach( ComboItem item in items )
						this.control.Items.Add(item);

					SetSelectedIndex();
				}
				control.Enabled = !target.ReadOnly;
			}
		}

		#endregion
	}

	/// <summary>
		/// A string-based property editor.
		/// 
		/// Values are presented as strings in a TextBox.  The contents of the textbox
		/// are parsed into values by a user-defined function or, by default, by the
		/// TypeConverter of the property type.
		/// 
		/// Rich formatting of value contents can happen across multiple dimensions:
		///
		/// * Formatting of values into human readable text, both when viewing and editing.
		///   By default relies on the TypeConverter, else on Object.ToString().
		///   Can override ConvertValueToString or provide custom valueToString.
		///
		/// * Parsing/validation of human-readable text into the value.
		///   By default relies on TypeConverter.  Can provide custom stringToValue.
		/// 
		/// Additionally, multiple values are displayed differently.
		/// </summary>
		public class TextualPropertyEditor : IPropertyEditorControl, IDisposable
		{
			#region Properties to be exposed

			/// <summary>
			/// Text last written by UpdateControlFromTarget; IsDirty compares the box against it to
			/// decide whether EndEdit must write.
			/// </summary>
			private string originalText       = null;
			private bool   isValid            = false;
			#endregion

			#region Private fields

			private TypeConverter    typeConverter = null;
			private Type             targetType;
			/// <summary>
			/// endingEdit stops EndEdit from nesting while its own write is running. updating is
			/// held while the editor sets the box text, so TextChanged and the target's
			/// ValueChanged are ignored.
			/// </summary>
			private readonly ScopeFlag     endingEdit       = new ScopeFlag();
			private readonly ScopeFlag     updating         = new ScopeFlag();
			private IPropertyWrapper target;

			private          TextBox textBox;
			private readonly PropertyValueConverter  valueToString;
			private readonly PropertyTextConverter   stringToValue;
			private EPGFonts fonts;
			/// <summary>
			/// Whether the text is wider than the box. Null means unknown and is measured on the
			/// next hover; text, font and size changes reset it to null.
			/// </summary>
			private bool? needTooltip = null;
			/// <summary>
			/// Static, so one tooltip is shared by every instance; each instance hides it for its
			/// own box on text change, mouse leave and disposal.
			/// </summary>
			private static readonly ToolTip tooltip = new ToolTip();
			private readonly bool isReadOnly;
			private readonly bool rightAligned;
			#endregion

			public enum Alignment
			{
				Left,
				Right
			}
			public enum Editing
			{
				Writable,
				Readonly
			}

			#region Construction

			public TextualPropertyEditor() : this(Editing.Writable, Alignment.Left, null, null)
			{
			}

			public TextualPropertyEditor(Editing editing) : this(editing, Alignment.Left, null, null)
			{
			}

			public TextualPropertyEditor(Editing editing, Alignment alignment) : this(editing, alignment, null, null)
			{
			}

			public TextualPropertyEditor(Editing editing, PropertyValueConverter valueToString,
			                             PropertyTextConverter stringToValue)
				: this(editing, Alignment.Left, valueToString, stringToValue)
			{
			}

			public TextualPropertyEditor(Editing editing, Alignment alignment, PropertyValueConverter valueToString,
				                  PropertyTextConverter stringToValue)
			{
				this.fonts = new EPGFonts();

				textBox = CreateTextBox();

				textBox.Enter += new EventHandler(textBox_Enter);
				textBox.Leave += new EventHandler(textBox_Leave);
				textBox.FontChanged += new EventHandler(textBox_FontChanged);
				textBox.TextChanged += new EventHandler(textBox_TextChanged);           
				isReadOnly=(editing == Editing.Readonly);
				textBox.Font = fonts.Normal;
                textBox.MouseHover += new EventHandler(textBox_MouseHover);
                textBox.MouseLeave += new EventHandler( textBox_MouseLeave );
                textBox.SizeChanged+= new EventHandler(textBox_SizeChanged);

				InitTextBox(textBox);

				this.valueToString = valueToString;
				this.stringToValue = stringToValue;
				this.rightAligned = alignment == Alignment.Right;
			}

			protected virtual void InitTextBox(TextBox newTextBox)
			{
			}
			#endregion

			#region IPropertyEditor implementation

			public IPropertyWrapper Target
			{
				get
				{
					return this.target;
				}
				// For a new wrapper with a known PropertyType, this picks the type converter, lets
				// subclasses react, and fills the box in the form that matches the current focus.
				// Only after that does it subscribe and call OnValueChanged. A null PropertyType
				// disables the box and shows an error text instead.
				set
				{
					if( this.target != null )
					{
						this.target.ValueChanged -= new ValueChangedHandler(target_ValueChanged);
						typeConverter = null;
						this.targetType  = null;

					}

					this.target = value;

					if( target != null )
					{
						targetType = target.PropertyType;

						if( targetType != null )
						{
							this.textBox.Enabled = true;
							typeConverter = TypeConverters.GetTypeConverter( targetType );
                            this.OnTargetChanged();
							UpdateControlFromTarget(this.textBox.Focused);
							target.ValueChanged += new ValueChangedHandler(target_ValueChanged);
							this.OnValueChanged();
						}
						else
						{
							this.textBox.Enabled = false;
							textBox.Text = "TypeInfo not found!!!";
						}

					}
				}
			}

			#endregion

			#region IPropertyEditor implementation

			public virtual Control Control
			{
				get { return textBox; }
			}

			/// <summary>
			/// Writes only when the text is dirty and parses. A FormatException from the second
			/// conversion also returns without writing, which leaves both the value and the text as
			/// they were.
			/// </summary>
			public void EndEdit()
			{
				if( endingEdit )
					return;

				using( endingEdit.Set() )
				{
					if(this.IsDirty && Validate(textBox.Text))
					{
						object newValue;
						try
						{
							newValue = ConvertStringToValue(textBox.Text);
						}
						catch(FormatException)
						{
							return;
						}
						SetValue(newValue);
					}
				}
			}

		    #endregion

		    #region IDispose Members

            /// <summary>
            /// Dispose of unmanaged resources
            /// </summary>
		    public void Dispose()
		    {
		        this.Dispose(true);
		        GC.SuppressFinalize(this);
		    }

            /// <summary>
            /// Destructor
            /// </summary>
		    ~TextualPropertyEditor()
		    {
		        this.Dispose(false);
		    }

            private void Dispose(bool disposing)
            {
                if (disposing)
                {
                    IPropertyWrapper propertyWrapper = this.Target;
                    if (propertyWrapper != null)
                        // Dispose of trailing events
                        this.Target = null;
                    this.DisposeTextBox();
                    this.textBox = null;
                    this.needTooltip = false;
                    DisposableUtil.DisposeAndNull(ref this.fonts);
                }
            }
		    #endregion

		    #region Possible child overrides

        protected System.Type TargetType
        {
            get { return this.targetType; }
        }

			protected virtual TextBox CreateTextBox()
			{
				TextBox newTextBox = new TextBox();
				newTextBox.BorderStyle = BorderStyle.None;
                return newTextBox;
            }

            protected virtual void DisposeTextBox()
            {
				if (textBox != null)
					tooltip.Hide(textBox);

                DisposableUtil.DisposeAndNull(ref textBox);
        }

		protected TextBox TextBox
		{
			get { return this.textBox; }
		}

		protected bool IsValid
		{
			get
			{
				return this.isValid;
			}
			set
			{
				// The color changes only when validity flips and the box is enabled: red for
				// invalid text, grey for a read-only box, window text otherwise.
				if(this.isValid != value)
				{
					this.isValid = value;

					if(this.textBox.Enabled == true)
						this.textBox.ForeColor = this.isValid ? (this.textBox.ReadOnly ? SystemColors.GrayText : SystemColors.WindowText) : Color.Red;
				}
			}
		}

		protected bool IsDirty
		{
			get
			{
				// A read-only editor is never dirty. Before the first refresh, when originalText
				// is null, any text counts as dirty.
				return !this.isReadOnly && (this.originalText == null || !this.textBox.Text.Equals(this.originalText));
			}
		}

		protected virtual bool ValidateDuringTyping
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Only a FormatException counts as invalid; the NotSupportedException raised when neither
		/// converter exists passes on to the caller.
		/// </summary>
		protected bool Validate(string text)
		{
			try
			{
				this.ConvertStringToValue(text);
				return true;
			}
			catch(FormatException)
			{
				return false;
			}
		}

		/// <summary>
		/// The custom stringToValue delegate comes first. Otherwise the type converter parses with
		/// the invariant culture, and any failure is rethrown as the FormatException that Validate
		/// and EndEdit treat as bad input.
		/// </summary>
		protected virtual object ConvertStringToValue(string text)
		{
			if(this.stringToValue != null)
			{
				return this.stringToValue(this.target, text);
			}
			else if(this.typeConverter != null)
			{
				try
				{
					return this.typeConverter.ConvertFromInvariantString(text);
				}
				catch( Exception ex )
				{
					throw new FormatException( "Type conversion failed.", ex );
				}
			}
			else
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Order of choice: the custom delegate, even for null. Then null or a null
		/// EntityReference, shown as empty text while editing and "[None]" otherwise. Then the
		/// invariant-culture type converter, and last ToString.
		/// </summary>
		protected virtual string ConvertValueToString(object value, bool editing)
		{
			if(this.valueToString != null)
			{
				return valueToString(this.target, value, editing);
			}
			else if(IsNull(value))
			{
				return editing ? "" : "[None]";
			}
			else if(this.typeConverter != null)
			{
				return this.typeConverter.ConvertToInvariantString(value);
			}
			else
			{
				return value.ToString();
			}
		}
		protected virtual void OnTargetChanged()
		{
		}

		protected virtual void OnValueChanged()
		{
		}

		protected virtual void OnTextChanged()
		{
		}

		protected virtual bool CanUpdateControl
		{
			get
			{
				return true;
			}
		}

		protected object GetValue()
		{
			return this.TransformValue(this.target.Get());
		}

		protected virtual object TransformValue(object originalValue)
		{
			return originalValue;
		}

		protected virtual void SetValue(object value)
		{
			target.Set(value);
		}
		#endregion

    #region Target event handling

    private void target_ValueChanged(IEnumerable<RENNOTIX.Tools.Editor.Model.Entity> entities)
    {
      if (!updating)
      {
        this.UpdateControlFromTarget(this.textBox.Focused);
        this.OnValueChanged();
      }
    }

	#endregion

	#region Control event handling

    /// <summary>
    /// EndEdit must run before the refresh, or the refresh would replace the typed text before it
    /// is written.
    /// </summary>
    private void textBox_Leave(object sender, EventArgs e)
	{
		EndEdit();
		UpdateControlFromTarget(false);
	}

	private void textBox_Enter(object sender, EventArgs e)
	{
		UpdateControlFromTarget(true);
	}

	/// <summary>
	/// Typing is validated live only while the box has focus. Text set by the editor itself skips
	/// validation and OnTextChanged. In both cases the tooltip decision is reset and the tooltip
	/// hidden.
	/// </summary>
	private void textBox_TextChanged(object sender, EventArgs e)
	{
        if (!updating)
        {
            if (textBox.Focused && ValidateDuringTyping)
                IsValid = Validate(textBox.Text);
            OnTextChanged();
        }
        this.needTooltip = null;
        tooltip.Hide(textBox);
	}

    private void textBox_FontChanged(object sender, EventArgs e)
    {
        this.needTooltip = null;
        UpdateAlignment(this.textBox.Focused);
        
    }

    private void textBox_SizeChanged(object sender, EventArgs e)
    {
        this.needTooltip = null;
        UpdateAlignment( this.textBox.Focused );
    }

    private void UpdateTooltipNeeded( )
    {
        using ( Graphics g = this.textBox.CreateGraphics( ) )
            {
            Size textSize = Size.Ceiling( g.MeasureString( this.textBox.Text, this.textBox.Font ) );
            Size controlSize = this.textBox.ClientSize;
            this.needTooltip = textSize.Width > controlSize.Width;
            }
        }

    private void textBox_MouseLeave( object sender, EventArgs e )
        {
        tooltip.Hide( this.textBox );
    }

    /// <summary>
    /// Text over 500 characters is cut to its first 500 plus " ...", so a 600-character value shows
    /// 504 characters. The tip appears 4 pixels below the box for up to 20000 ms.
    /// </summary>
    private void textBox_MouseHover( object sender, EventArgs e )
	{
            if ( !this.needTooltip.HasValue )
            {
                this.UpdateTooltipNeeded();
            }
            RENNOTIX.Tools.Base.G2Debug.Assert( this.needTooltip.HasValue );  // Cannot happen due to control flow

            if ( this.needTooltip.Value )
         {
            string shortenedText;
            if ( this.textBox.Text.Length > 500 )
            {
                shortenedText = this.textBox.Text.Substring( 0, 500 ) + " ...";
            }
            else
            {
                shortenedText = this.textBox.Text;
            }
            tooltip.Show( shortenedText, this.textBox, new Point(0,this.textBox.Height+4), 20000 );
        }
    }

    #endregion

    #region UpdateControlFromTarget

	/// <summary>
	/// While focused, null and multiple values show as empty text to type into; otherwise they show
	/// as "[None]" and "[Multiple values]". Multiple values never count as default, so they get the
	/// changed font. Recording originalText last and resetting IsValid leaves a fresh refresh
	/// neither dirty nor red.
	/// </summary>
	private void UpdateControlFromTarget(bool editing)
	{
		if( this.targetType == null || !CanUpdateControl)
			return;

		using( updating.Set() )
		{
			bool defaultValue =false;
			if( this.target.SingleValue )
			{
				object rawValue       = target.Get();
				object transformedValue = TransformValue(rawValue);
				this.textBox.Text     = ConvertValueToString(transformedValue, editing);
							defaultValue=ObjectUtil.SafeEquals(rawValue,target.GetDefaultValue());
					}
			else
			{
				this.textBox.Text     = editing ? "" : "[Multiple values]";
			}

			this.textBox.ReadOnly = this.isReadOnly || this.target.ReadOnly;
			this.textBox.ForeColor = this.textBox.ReadOnly ? SystemColors.GrayText : SystemColors.WindowText;

			this.textBox.Font     = defaultValue ? this.fonts.Normal : this.fonts.Changed;
			UpdateAlignment(editing);
			this.originalText = textBox.Text;
			IsValid = true;
		}
		}

        /// <summary>
        /// Only right-aligned editors move the caret, and only when unfocused; it goes after the
        /// last character.
        /// </summary>
        private void UpdateAlignment(bool focused)
        {
            if (rightAligned && !focused)
            {
                MoveToEnd();
            }
        }

        private void MoveToEnd()
        {
            textBox.SelectionStart = textBox.Text.Length;
            textBox.SelectionLength = 0;
        }

        #endregion

		/// <summary>
		/// Both a null reference and an EntityReference whose IsNull is set count as no value.
		/// </summary>
		private static bool IsNull(object value)
		{
			if (value == null)
			{
				return true;
			}

			if (value is RENNOTIX.Tools.EntityModel.EntityReference)
			{
				if (((RENNOTIX.Tools.EntityModel.EntityReference)value).IsNull)
				{
					return true;
				}
			}

			return false;
		}
}
}
