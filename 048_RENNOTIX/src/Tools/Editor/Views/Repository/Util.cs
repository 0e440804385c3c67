/*
 * Names concrete converters by fixing base converter type arguments: a double-to-double arithmetic
 * converter and a bool-to-FontWeight converter.
 */
using System.Windows;
using System.Windows.Controls;

namespace RENNOTIX.Tools.Editor.Views.Repository
{
    using RENNOTIX.Tools.WPF.UIUtility;

    public class SubtractOperation : ArithmeticConverter<double, double>
    {
        public SubtractOperation()
        {

        }
    }

    public class BoolFontWeightConverter : BoolValueConverter<FontWeight>
    {
        public BoolFontWeightConverter() 
            : base()
        { }
    }
}
