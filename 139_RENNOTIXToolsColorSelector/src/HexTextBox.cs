using System;
using System.Windows.Forms;

namespace RENNOTIX.Tools.ColorSelector
{
   /// <summary>
   /// A text box for a colour as six hexadecimal digits; other characters are not accepted.
   /// </summary>
   internal sealed class HexTextBox : TextBox
   {
      internal HexTextBox()
      {
         this.MaxLength = 6;
         this.CharacterCasing = CharacterCasing.Upper;
      }

      protected override void OnKeyPress(KeyPressEventArgs e)
      {
         if (!char.IsControl(e.KeyChar) && Uri.IsHexDigit(e.KeyChar) == false)
            e.Handled = true;
         base.OnKeyPress(e);
      }
   }
}
