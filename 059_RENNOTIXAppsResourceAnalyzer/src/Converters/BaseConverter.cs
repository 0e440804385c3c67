/*
 * Subclasses can be used directly as XAML markup extensions, which supply the converter instance
 * itself.
 */
using System;
using System.Windows.Markup;


namespace RENNOTIX.Apps.ResourceAnalyzer.Converters
{
    public abstract class BaseConverter : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
