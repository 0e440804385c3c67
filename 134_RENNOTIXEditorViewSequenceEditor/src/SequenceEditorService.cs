/*
 * Provides a sequence editor as a dock window whose form is built on first request, loads user
 * settings when built and saves them when the panel service closes. The constructor sets up the
 * bindings, hooks the panel service events, registers the form factory and registers for focus.
 * The menu action is created only once panel initialization finishes. Focus is accepted when the
 * main selection holds an entity relevant to sequences.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.GenericDelegates;
using RENNOTIX.Tools.Selection;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Services;
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.Docking;

namespace RENNOTIX.Editor.View.SequenceEditor
{
  [PluginService(Description = "Sequence Editor")]
  [PluginDependency(typeof(IPanelService))]
  [PluginDependency(typeof(IEngineService))]
  [PluginDependency(typeof(IUserSettingsService))]
  [PluginDependency(typeof(IDOMService))]
  public sealed class SequenceEditorService : DisposableUtil.StrictDisposable, ISequenceEditorService, IPlugin, IFocusTarget
  {
    private const string DOCKWINDOW_NAME = "SequenceEditorView";
    private SequenceEditorForm sequenceEditorForm = null;
    private SequenceBindings sequenceBindings = new SequenceBindings();
    /// <summary>
    /// Set by the constructor, so Instance stays null until the service is built and then refers to
    /// the last one built.
    /// </summary>
    private static SequenceEditorService instance = null;
    
    [PluginStartup]
    public SequenceEditorService(IServiceManager dontUse)
    {
      instance = this;

      sequenceBindings.CreateBindings();
      // creates the docked sequence editor window

      IPanelService panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();
      panelService.InitializationFinished += new VoidFunc(panelService_InitializationFinished);
      panelService.Closing += new ClosingHandler(panelService_Closing);
      // Passing the factory rather than a form lets the panel service create the form only when it
      // first needs it.
      panelService.RegisterDockWindow(GetSequenceEditorForm, DOCKWINDOW_NAME);

      FocusManager.RegisterTarget(this);
    }

    public void StopSequencePreview()
    {
      // Reads the field directly instead of calling the factory, so this never creates a form.
      sequenceEditorForm.StopSequencePreview();
    }

    [PluginCanCloseAttribute]
    public bool CanClose()
    {
      return true;
    }

    [PluginShutdown]
    public void OnShutdown()
    {
      Dispose();
    }
    public static Entity TryFindSequence(IEnumerable<Entity> entities)
    {
      // Filtering is lazy, so with FirstOrDefault the entities are read only up to the first
      // match. The result is null for an empty input or when no entity qualifies.
      IEnumerable<Entity> candidates = entities.Where(ResourceConstants.IsRelevantToSequenceEditor);
      return candidates.Select(ResourceConstants.SelfOrSequenceAncestor).FirstOrDefault();
    }
    public bool DoesAcceptFocus()
    {
      return TryFindSequence(Singleton<SelectionManager>.Instance.GetMainSelection<Entity>()) != null;
    }
    public void Focus()
    {
      ShowSequenceEditor();
    }
    internal IWin32Window MainForm
    {
      // Reading this goes through the factory, so it can create the form and load settings as a
      // side effect.
      get { return GetSequenceEditorForm(); }
    }
    internal SequenceBindings Bindings
    {
      get { return sequenceBindings; }
    }
    internal static SequenceEditorService Instance
    {
      get { return instance; }
    }
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Only the bindings are disposed here; the form is not touched.
        DisposableUtil.DisposeAndNull(ref sequenceBindings);
      }
    }
    private void panelService_InitializationFinished()
    {
      // Created only after initialization so the action targets a fully set up panel service.
      new DelegateAction("Tools.SequenceEditor", "Sequence Editor", "Tools.Default", null, ShowSequenceEditor);
    }
    private SequenceEditorForm GetSequenceEditorForm()
    {
      if (sequenceEditorForm == null)
      {
        // Settings are loaded once for each form instance, right after it is built.
        sequenceEditorForm = new SequenceEditorForm();

        IUserSettingsService userSettingsService = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();
        sequenceEditorForm.LoadSettings(userSettingsService.UserSettings);
      }
      return sequenceEditorForm;
    }
    private void ShowSequenceEditor()
    {
      IPanelService service = ServiceManager.Instance.GetServiceInstance<IPanelService>();
      service.ActivateDockWindow(DOCKWINDOW_NAME);
    }
    private void panelService_Closing(IPanelService service)
    {
      if (sequenceEditorForm != null)
      {
        IUserSettingsService userSettingsService = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();
        IUserSettings userSettings = userSettingsService.UserSettings;
        sequenceEditorForm.SaveSettings(userSettings);
        // Clearing the field means a later request builds a fresh form and reloads the settings
        // that were just saved.
        sequenceEditorForm = null;
      }
    }

  }
}
