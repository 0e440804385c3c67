/*
 * Text-based copy and paste, with CanPasteFrom testing text before Paste.
 */
namespace RENNOTIX.ToolsBase.Model.PropertyGrid
{
    public interface IPropertyCopyPaste
    {
        string Copy();

        bool CanPasteFrom(string text);

        void Paste(string text);
    }
}
