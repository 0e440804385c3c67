/*
 * Edits an IVector as a row of single-precision up/down editors, one per dimension, each in its
 * own grid column. Whenever Value changes, the editor list grows or shrinks to the dimension
 * count. Each editor reads its component through a one-way binding and writes edits back by
 * assigning a new vector to Value. Step, FormatString, BorderThickness and IsReadOnly are bound
 * from this control onto every editor, and DecimalPlaces drives FormatString.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RENNOTIX.Tools.G2Utility;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;

namespace RENNOTIX.Tools.WPF.DataSheet.Editors.Controls
{
    /// <summary>
    /// Interaction logic for VectorUpDown.xaml
    /// </summary>
    [TemplatePart(Name = GridPartName, Type = typeof(Grid))]
    public partial class VectorUpDown : UserControl
    {
        #region Dependency Properties
        /// <summary>
        /// Changing Value resizes the editor list through OnValueChanged; the default null means
        /// zero editors.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = 
            DependencyProperty.Register("Value", typeof(IVector), typeof(VectorUpDown), new PropertyMetadata(null, OnValueChanged));

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is VectorUpDown vud)
            {
                vud.OnValueChanged((IVector)e.OldValue, (IVector)e.NewValue);
            }
        }

        public IVector Value
        {
            get => (IVector)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }


        /// <summary>
        /// Adds or removes editors only at the end until their count matches the new dimension
        /// count; existing editors keep their bindings and show the new component values.
        /// </summary>
        protected virtual void OnValueChanged(IVector oldValue, IVector newValue)
        {
            // A null vector counts as zero dimensions, so every editor is removed.
            int dimensionCount = newValue == null ? 0 : newValue.DimensionCount;
            // generate editors if necessary
            while (_controls.Count < dimensionCount)
            {
                // Captured by both the binding path and the handler, this index ties the new
                // editor to one component; the third editor gets index 2.
                int curCount = _controls.Count;
                var control = new SingleUpDown();
                BindingOperations.SetBinding(control, NumericUpDown<float?>.IncrementProperty, new Binding("Step") { Source = this });
                BindingOperations.SetBinding(control, NumericUpDown<float?>.FormatStringProperty, new Binding("FormatString") { Source = this });
                BindingOperations.SetBinding(control, Control.BorderThicknessProperty, new Binding("BorderThickness") { Source = this });
                BindingOperations.SetBinding(control, DecimalUpDown.IsReadOnlyProperty, new Binding("IsReadOnly") { Source = this });

                // One-way, so typing does not write through the indexer; edits return through the
                // ValueChanged handler instead.
                var b = new Binding($"Value[{curCount}]") { Source = this, Mode = System.Windows.Data.BindingMode.OneWay };
                BindingOperations.SetBinding(control, UpDownBase<float?>.ValueProperty, b);
                RoutedPropertyChangedEventHandler<object> handler = (sender, args) => {
                    // A cleared editor reports null, which fails the float pattern and leaves
                    // Value unchanged.
                    if (!(args.NewValue is float newComponent))
                    {
                        return;
                    }
                    // Writes the edited component into VectorUtil.SafeClone(Value) at this
                    // editor's index and assigns that vector to Value.
                    var v = VectorUtil.SafeClone(Value);
                    v[curCount] = newComponent;
                    Value = v;
                };
                control.ValueChanged += handler;

                _controls.Add(control);
                // Kept index-aligned with _controls so removal can detach the matching handler.
                _handlers.Add(handler);
                // Without a grid the editor is tracked but not shown; with one it gets a
                // star-width column at its index, so all components share the width equally.
                if (_grid != null)
                {
                    control.SetValue(Grid.ColumnProperty, curCount);
                    ColumnDefinition d = new ColumnDefinition();
                    d.Width = new GridLength(1, GridUnitType.Star);
                    _grid.ColumnDefinitions.Add(d);
                    _grid.Children.Add(control);
                }
            }

            while (_controls.Count > dimensionCount)
            {
                // Always removes the last editor, so remaining indices and columns stay aligned
                // with the vector components.
                int removeIndex = _controls.Count - 1;
                SingleUpDown control = _controls[removeIndex];
                _controls.Remove(control);
                RoutedPropertyChangedEventHandler<object> handler = _handlers[removeIndex];
                control.ValueChanged -= handler;
                _handlers.Remove(handler);
                if (_grid != null)
                {
                    _grid.Children.Remove(control);
                    // Columns were appended in index order, so the column at removeIndex is the
                    // one this editor occupied.
                    _grid.ColumnDefinitions.RemoveAt(removeIndex);
                }
            }
        }

        /// <summary>
        /// protected readonly dependency property key for FormatStringProperty
        /// </summary>
        protected static readonly DependencyPropertyKey FormatStringPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(FormatString), typeof(string), typeof(VectorUpDown), new PropertyMetadata(string.Empty));

        /// <summary>
        /// readonly dependency property for FormatString
        /// </summary>
        public static readonly DependencyProperty FormatStringProperty = FormatStringPropertyKey.DependencyProperty;

        /// <summary>
        /// Outside this class and its subclasses it can only be read; OnDecimalPlaces sets it
        /// through the key.
        /// </summary>
        public string FormatString
        {
            get => (string)GetValue(FormatStringProperty);
            protected set => SetValue(FormatStringPropertyKey, value);
        }

        /// <summary>
        /// The default 0 does not fire the change callback, so FormatString keeps its empty default
        /// until DecimalPlaces is set to another value.
        /// </summary>
        public static readonly DependencyProperty DecimalPlacesProperty =
            DependencyProperty.Register(nameof(DecimalPlaces), typeof(uint), typeof(VectorUpDown), new PropertyMetadata(0u, OnDecimalPlacesChanged));


        private static void OnDecimalPlacesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is VectorUpDown vud)
            {
                vud.OnDecimalPlaces((uint)e.OldValue, (uint)e.NewValue);
            }
        }

        protected virtual void OnDecimalPlaces(uint oldValue, uint newValue)
        {
            StringBuilder builder = new StringBuilder("0.");
            // Builds "0." plus seven placeholders, required zeros for the first newValue of them
            // and optional '#' for the rest: 2 gives "0.00#####", 0 gives "0.#######", anything
            // above 7 gives seven zeros.
            for (int i = 0; i < 7; i++)
            {
                if (i < newValue)
                {
                    builder.Append("0");
                }
                else
                {
                    builder.Append('#');
                }
            }
            FormatString = builder.ToString();
        }

        public uint DecimalPlaces
        {
            get => (uint)GetValue(DecimalPlacesProperty);
            set => SetValue(DecimalPlacesProperty, value);
        }

        /// <summary>
        /// dependency property for Step
        /// </summary>
        public static readonly DependencyProperty StepProperty = DependencyProperty.Register("Step", typeof(float), typeof(VectorUpDown), new PropertyMetadata(1f));

        public float Step
        {
            get => (float)GetValue(StepProperty);
            set => SetValue(StepProperty, value);
        }

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(VectorUpDown), new PropertyMetadata(false));

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        #endregion
        private readonly List<SingleUpDown> _controls = new List<SingleUpDown>();

        private readonly List<RoutedPropertyChangedEventHandler<object>> _handlers = new List<RoutedPropertyChangedEventHandler<object>>();

        private const string GridPartName = "PART_Grid";
        private Grid _grid;

        public VectorUpDown()
        {
            InitializeComponent();
            // Starts with the grid named in the XAML.
            _grid = PART_Grid;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Only a template containing a Grid named PART_Grid replaces the grid; otherwise the
            // XAML grid stays in use.
            Grid g = GetTemplateChild(GridPartName) as Grid;
            if(g != null)
            {
                _grid = g;
            }
        }
    }
}
