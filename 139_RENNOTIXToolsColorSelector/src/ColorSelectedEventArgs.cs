using System;
using System.Drawing;

namespace RENNOTIX.Tools.ColorSelector
{
   /// <summary>
   /// Carries the colour picked in a ScreenPanel.
   /// </summary>
   public sealed class ColorSelectedEventArgs : EventArgs
   {
      private readonly Color m_color;

      public Color Color
      {
         get { return m_color; }
      }

      public ColorSelectedEventArgs(Color color)
      {
         this.m_color = color;
      }
   }
}
