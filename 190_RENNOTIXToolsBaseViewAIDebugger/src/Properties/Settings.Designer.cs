using System.Configuration;

namespace RENNOTIX.ToolsBase.View.AIDebugger.Properties
{
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
  internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
  {
    private static global::RENNOTIX.ToolsBase.View.AIDebugger.Properties.Settings defaultInstance = ((global::RENNOTIX.ToolsBase.View.AIDebugger.Properties.Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new global::RENNOTIX.ToolsBase.View.AIDebugger.Properties.Settings())));
    
    public static Settings Default
    {
      get
      {
        return defaultInstance;
      }
    }
  }
}
