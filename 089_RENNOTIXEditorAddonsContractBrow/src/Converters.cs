/*
 * Defines three WPF converters only by choosing the result type of generic base converters:
 * SolidColorBrush, string and bool.
 */
using System.ComponentModel;
using System.Windows.Media;
using RENNOTIX.Tools.WPF.UIUtility;

namespace RENNOTIX.Editor.Addons.ContractBrowser
{
    public class BoolColorConverter : BoolValueConverter<SolidColorBrush>
    {
    }

    public class IntToContractSourceConverter : EnumValueConverter<string>
    {
    }

    public class EnumToBoolConverter : EnumValueConverter<bool>
    {
    }
}
