using System;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PropertyGrid;


namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors
{
  /// <summary>
  /// Property editor factory for entity attributes, a <see cref="MultiMap{TKey,TValue}"/> of strings.
  /// </summary>
  public sealed class AttributesPropertyEditorFactory : Singleton<AttributesPropertyEditorFactory>, IPropertyEditorFactory
  {
    private AttributesPropertyEditorFactory()
    {
    }

    public IEnumerable<Type> SupportedTypes
    {
      // The editors convert the value to and from a MultiMap of strings, so that is the type served.
      get { return new[] { typeof(MultiMap<string, string>) }; }
    }

    #region IPropertyEditorFactory close implementation

    public string Name
    {
      get { return "Attributes"; }
    }

    public bool SupportsExternalPropertyEditor
    {
      get { return false; }
    }

    public bool SupportsExternalPropertyViewer
    {
      get { return false; }
    }

    public bool SupportsFlyOutPropertyEditor
    {
      // Only inline and fly-out editors are offered; the external-editor methods below throw if
      // called despite the false flags.
      get { return true; }
    }

    public void InvokeExternalPropertyEditor(IPropertyWrapper target)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public void InvokeExternalPropertyViewer(IPropertyWrapper target)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public IPropertyEditorControl CreateInlinePropertyEditor()
    {
      return new AttributesPropertyEditor();
    }

    public IFlyOutPropertyEditorControl CreateFlyOutPropertyEditor()
    {
      return new AttributesFlyout();
    }

    #endregion

  }
}
