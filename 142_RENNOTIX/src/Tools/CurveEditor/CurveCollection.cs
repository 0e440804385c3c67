using System.Collections.Generic;

using TelmeVex;
using RENNOTIX.Tools.G2Utility.CurveModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.CurveEditor
{
  // A collection of curves
  public class CurveCollection : NxCollection<Curve>
  {
    public CurveCollection()
    {
    }

    // Indexed to match against the name, not the internal index
    public Curve this[string name]
    {
      get
      {
        // The first curve whose name matches wins, so duplicate names hide later curves.
        foreach (Curve c in this.mItems)
        {
          if (c.Name == name)
            return c;
        }
        // A missing name throws instead of returning null.
        throw new KeyNotFoundException("Curve with name '" + name + "' is not found");
      }
    }

    /// <summary>
    /// Replacing an item by index raises OnChanged.
    /// </summary>
    override protected void SetAtIndex(int index, Curve value)
    {
      this.mItems[index] = value;
      OnChanged();
    }

    protected override bool OnCheckItem(Curve pItem)
    {
      // Every curve is accepted, including null or a duplicate.
      return true;
    }
  } // Curve Collection
}
