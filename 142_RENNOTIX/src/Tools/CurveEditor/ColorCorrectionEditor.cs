/*
 * Hosts ten curve editors laid out as a gray curve on the left beside a 3×3 grid of
 * channel-of-channel curves. Each curve starts as a clone of a linear identity curve on [0,1].
 * Edits, resets and SetCurve replace entries in mCurves, which must stay the same objects that the
 * matching editor holds. Edits and resets are reported as ColorCorrectionChanged with the channel
 * index, and begin/end-change notifications from the child editors are re-raised with this control
 * as sender.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.CurveModel;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.CurveEditor
{
  public class ColorCorrectionEditor : Control
  {
    #region Private Data
    /// <summary>
    /// mEditors, mCurves, mCurveColors and mCurveNames are index-aligned: slot i is channel
    /// (ColorCorrectionChannel)i, 0 being gray and then three slots per source channel.
    /// </summary>
    private CurveEditor[] mEditors;
    private Curve mDefault;
    private Curve[] mCurves;
    private readonly Color[] mCurveColors = new Color[10] { 
      Color.Black,
      Color.Red, Color.Green, Color.Blue,
      Color.Red, Color.Green, Color.Blue,
      Color.Red, Color.Green, Color.Blue
    };

    private readonly string[] mCurveNames = new string[10] { 
      "Gray",
      "Red of red", "Green of red", "Blue of red",
      "Red of green", "Green of green", "Blue of green",
      "Red of blue", "Green of blue", "Blue of blue"
    };
    #endregion

    #region Construction
    public ColorCorrectionEditor()
    {
      this.BackColor = SystemColors.Control;

      mDefault = new Curve("", 0, 1);
      mDefault.SetValueRange(0.0, 1.0);
      mDefault.DefaultContinuity = CurveContinuityKind.C1;
      // The default is the identity line through (0,0) and (1,1), so an unedited curve maps each
      // value to itself.
      mDefault.AddKey(0, 0, typeof(LinearCurveEvaluator), CurveContinuityKind.C0);
      mDefault.AddKey(1, 1, typeof(LinearCurveEvaluator), CurveContinuityKind.C0);
      mDefault.DefaultEvaluatorType = typeof(LinearCurveEvaluator);

      // Create the curve collection
      mCurves = new Curve[10];
      for (int i = 0; i < mCurves.Length; ++i)
      {
        // Each slot gets its own Clone of the default, so the default stays unedited for later
        // resets.
        mCurves[i] = mDefault.Clone();
        mCurves[i].EditColor = mCurveColors[i];
        mCurves[i].Name = mCurveNames[i];
      }

      // Create the editor collection
      mEditors = new CurveEditor[10];
      for (int i = 0; i < 10; ++i)
      {
        mEditors[i] = new CurveEditor();
        mEditors[i].EnableEditConstraints = false;
        mEditors[i].DrawScale = false;
        mEditors[i].ShowHelpIcon = false;
        mEditors[i].MarkTimeRange = new RangeD(0, 1);
        mEditors[i].MarkValueRange = new RangeD(0, 1);
        mEditors[i].ZoomToRange(0, 1, 0, 1);

        Controls.Add(mEditors[i]);
        mEditors[i].Curves.Add(mCurves[i]);

        mEditors[i].MouseEnter += ColorCorrectionEditor_MouseEnter;

        // End keys are locked so the curve keeps a key at each end of the 0..1 range.
        mEditors[i].LockEndKeys = true;
        mEditors[i].CurveChanged += Editor_CurveChanged;

        mEditors[i].ExtendContextMenu += ColorCorrectionEditor_ExtendContextMenu;

        mEditors[i].BeginChanges += OnCurveBeginChanges;
        mEditors[i].EndChanges += OnCurveEndChanges;

        // Key presses in any child editor are re-raised through this control's OnKeyDown, so
        // subscribers to this control's KeyDown see them.
        mEditors[i].KeyDown += ColorCorrectionEditor_KeyDown;
      }
    }
    #endregion

    #region Event Handlers
    private void ColorCorrectionEditor_ExtendContextMenu(object sender, ContextMenuStrip menu)
    {
      CurveEditor editor = sender as CurveEditor;
      // The index is found once here and captured by the menu lambdas below.
      int editorIndex = Array.IndexOf(mEditors, editor);
      G2Debug.Assert(editorIndex >= 0 && editorIndex < 10);

      menu.Items.Add(new ToolStripSeparator());
      menu.Items.Add(new ToolStripMenuItem("Reset", null,
      (sdr, a) =>
      {
        ResetCurve(editorIndex);
      }));
      menu.Items.Add(new ToolStripMenuItem("Reset all", null,
      (sdr, a) =>
      {
        ResetAllCurves();
      }));
      menu.Items.Add(new ToolStripMenuItem("Reset view", null,
      (sdr, a) =>
      {
        ResetView();
      }));
    }

    private void ColorCorrectionEditor_KeyDown(object sender, KeyEventArgs e)
    {
      OnKeyDown(e);
    }

    private void ResetCurve(int index)
    {
      // A fresh clone replaces the slot's curve, so the editor's collection must be cleared and
      // refilled to show it.
      this.mCurves[index] = this.mDefault.Clone();
      this.mCurves[index].Name = this.mCurveNames[index];
      this.mCurves[index].EditColor = this.mCurveColors[index];
      this.mEditors[index].Curves.Lock();
      this.mEditors[index].Curves.Clear();
      this.mEditors[index].Curves.Add(this.mCurves[index]);
      this.mEditors[index].Curves.Unlock();
      // Listeners are notified here, after the editor's collection has been refilled.
      this.OnCurveChanged(index);
    }

    private void ResetAllCurves()
    {
      // Wrapping the ten resets in one Begin/End pair lets listeners treat them as a single
      // change, while ColorCorrectionChanged still fires once per channel.
      OnCurveBeginChanges(this, "Resetting all curves in colorcorrection");

      for (int i = 0; i < 10; ++i)
        this.ResetCurve(i);

      OnCurveEndChanges(this, false);
    }

    public void ResetView()
    {
      for (int i = 0; i < 10; ++i)
      {
        this.mEditors[i].ZoomToRange(0, 1, 0, 1);
      }
    }

    #endregion

    #region Event Triggers
    private void OnCurveChanged(int index)
    {
      if (this.ColorCorrectionChanged != null)
      {
        // Relies on the enum's values matching the slot order 0..9.
        this.ColorCorrectionChanged(this, (ColorCorrectionChannel)index);
      }
    }

    private void OnCurveBeginChanges(object sender, string description)
    {
      if (this.BeginChanges != null)
      {
        this.BeginChanges(this, description);
      }
    }

    private void OnCurveEndChanges(object sender, bool cancelChanges)
    {
      if (this.EndChanges != null)
      {
        this.EndChanges(this, cancelChanges);
      }
    }

    private void Editor_CurveChanged(object sender, Curve curve)
    {
      // Lookup is by reference, so this only finds curves still stored in mCurves; a curve
      // replaced by ResetCurve or SetCurve must be the one added to the editor.
      int index = Array.IndexOf(this.mCurves, curve);
      G2Debug.Assert(index >= 0 && index < 10);
      this.OnCurveChanged(index);
    }

    #endregion

    #region Events
    public event ColorCorrectionChangedHandler ColorCorrectionChanged;

    public event BeginChangesHandler BeginChanges;

    public event EndChangesHandler EndChanges;
    #endregion

    #region Properties
    /// <summary>
    /// Focusing the hovered editor sends keyboard input to it without a click.
    /// </summary>
    private void ColorCorrectionEditor_MouseEnter(object sender, EventArgs e)
    {
      (sender as Control).Focus();
    }

    public override Size MinimumSize
    {
      get
      {
        // The getter always returns 200×150, whatever was passed to the setter.
        return new Size(200, 150);
      }
      set
      {
        base.MinimumSize = value;
      }
    }

    // Accessors
    public Curve GetCurve(ColorCorrectionChannel channel)
    {
      // A clone is returned, so changes by the caller do not reach the editor.
      return mCurves[(int)channel].Clone();
    }

    public void SetCurve(ColorCorrectionChannel channel, Curve value)
    {
      int i = (int)channel;
      Curve c = value.Clone();
      // The constraints are changed on the copy only; the caller's curve is untouched.
      c.ChangeConstraints(0, 1, null, 0, 1, null);
      mCurves[i] = c;
      mCurves[i].EditColor = mCurveColors[i];
      // Unlike ResetCurve, the collection is not locked and no ColorCorrectionChanged is raised
      // here.
      mEditors[i].Curves.Clear();
      mEditors[i].Curves.Add(mCurves[i]);
    }
    #endregion

    #region Layout
    // Arrange editors
    private void ArrangeEditors()
    {
     
      // Example: a 400×300 client gives w=100, h=100, h0=200, h1=100, w0=100, w1=200, w2=300, so
      // gray sits at (0,100) and the grid fills x 100..400.
      int w = ClientSize.Width / 4; // width of one editor
      int h = ClientSize.Height / 3; // height of one editor

      int h0 = this.ClientSize.Height - h; // top of bottom row
      int h1 = (ClientSize.Height - h) / 2; // top of middle row

       // Arrange horizontally
      int w0 = ClientSize.Width - 3 * w; // left edge of first channel column
      int w1 = w0 + w;
      int w2 = w1 + w;

      // Rectangle for each editor
      Rectangle rect = new Rectangle(0,0,w,h);
      // Holds an x,y pair per editor; editor i reads entries 2i and 2i+1.
      int[] xye = new int[] { 
        0, h1, // Gray
        // 1-3
        w0, 0, // red of red
        w1, 0, // green of red
        w2, 0, // blue of red
        // 4-6
        w0, h1, // red of green
        w1, h1, // green of green
        w2, h1, // blue of green
        // 7-9
        w0, h0, // red of blue
        w1, h0, // green of blue
        w2, h0, // blue of blue
      };

      for (int i = 0; i < 10; ++i)
      {
        rect.Location = new Point(xye[i * 2], xye[i * 2 + 1]);
        mEditors[i].Bounds = rect;
      }
    }

    protected override void OnSizeChanged(EventArgs e)
    {
      this.ArrangeEditors();
      // The view is reset after arranging, so each editor zooms back to the full unit square at
      // its new size.
      ResetView();
      base.OnSizeChanged(e);
    }
    #endregion
  };
}
