/*
 * Value converter for one-way WPF bindings: it turns the bound value and Operand into doubles,
 * applies Operation, and converts the result to TOut.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RENNOTIX.Tools.WPF.UIUtility
{
    /// <summary>
    /// Applies Operation with Operand to the bound value: value OP Operand.
    /// </summary>
    public class ArithmeticConverter<TIn, TOut> : IValueConverter
    {
        public ArithmeticOperation Operation { get; set; }
        public TIn Operand { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value becomes 0 here. With DIVIDE, value 10 and Operand 4 give 2.5, which
            // ChangeType to int turns into 2 because it rounds half to even.
            double left = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            double right = System.Convert.ToDouble(Operand, CultureInfo.InvariantCulture);
            double result;
            switch (Operation)
            {
                case ArithmeticOperation.ADD:      result = left + right; break;
                case ArithmeticOperation.SUBTRACT: result = left - right; break;
                case ArithmeticOperation.MULTIPLY: result = left * right; break;
                case ArithmeticOperation.DIVIDE:   result = left / right; break;
                default: throw new NotSupportedException(Operation.ToString());
            }
            // ChangeType throws when the double has no TOut form, for example infinity from a zero
            // Operand with an integer TOut.
            return System.Convert.ChangeType(result, typeof(TOut), CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
