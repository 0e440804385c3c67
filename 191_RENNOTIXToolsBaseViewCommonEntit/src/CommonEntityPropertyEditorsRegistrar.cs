/*
 * Registers one singleton editor factory per special entity wrapper property name with the shared
 * default factory manager, so each of these entity properties gets its editor by that name.
 */
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;
using RENNOTIX.ToolsBase.Model.PropertyGrid;


namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors
{
  /// <summary>
  /// Provides method to register common entity property editors.
  /// </summary>
  public static class CommonEntityPropertyEditorsRegistrar
  {
    /// <summary>
    /// Registers common entity property editors for entity wrapper properties.
    /// </summary>
    public static void RegisterCommonEntityPropertyEditors()
    {
      Singleton<DefaultFactoryManager>.Instance.RegisterFactoryBySpecialPropertyName(
        EntityAspectsPropertyWrapper.SpecialWrapperPropertyName,
        Singleton<AspectsPropertyEditorFactory>.Instance);

      // Attributes values are a MultiMap of strings, edited inline as text parsed by
      // AttributesParser or through the fly-out editor.
      Singleton<DefaultFactoryManager>.Instance.RegisterFactoryBySpecialPropertyName(
        EntityAttributesPropertyWrapper.SpecialWrapperPropertyName,
        Singleton<AttributesPropertyEditorFactory>.Instance);

      // The file wrapper name is served by the same type editor factory that is registered below
      // for the type wrapper.
      Singleton<DefaultFactoryManager>.Instance.RegisterFactoryBySpecialPropertyName(
        EntityFilePropertyWrapper.SpecialWrapperPropertyName,
        Singleton<TypePropertyEditorFactory>.Instance);

      Singleton<DefaultFactoryManager>.Instance.RegisterFactoryBySpecialPropertyName(
        EntityNamePropertyWrapper.SpecialWrapperPropertyName,
        Singleton<NamePropertyEditorFactory>.Instance);

      Singleton<DefaultFactoryManager>.Instance.RegisterFactoryBySpecialPropertyName(
        EntityTypePropertyWrapper.SpecialWrapperPropertyName,
        Singleton<TypePropertyEditorFactory>.Instance);
    }
  }
}
