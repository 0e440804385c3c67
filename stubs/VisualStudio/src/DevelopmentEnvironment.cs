// Stands in for Visual Studio (a host) as the automation object DTE that its COM server hands out:
// one solution, opened and closed through Solution, and no window (UI settings are only kept).
// Made in-process where COM activation is missing (Mono); members no caller uses throw.
using System;
using EnvDTE;

namespace VisualStudio
{
	public class DevelopmentEnvironment : DTE
	{
		private readonly OpenSolution solution = new OpenSolution();

		public Solution Solution { get { return solution; } }
		public bool SuppressUI { get; set; }
		public bool UserControl { get; set; }

		/// <summary>
		/// Only closes the solution, without saving, and this object stays usable afterwards.
		/// Visual Studio's Quit ends the host itself.
		/// </summary>
		public void Quit()
		{
			solution.Close(false);
		}

		// Not called by the code that uses this stand-in.
		public string Name { get { throw new NotImplementedException(); } }
		public string FileName { get { throw new NotImplementedException(); } }
		public string Version { get { throw new NotImplementedException(); } }
		public object CommandBars { get { throw new NotImplementedException(); } }
		public Windows Windows { get { throw new NotImplementedException(); } }
		public Events Events { get { throw new NotImplementedException(); } }
		public AddIns AddIns { get { throw new NotImplementedException(); } }
		public Window MainWindow { get { throw new NotImplementedException(); } }
		public Window ActiveWindow { get { throw new NotImplementedException(); } }
		public vsDisplay DisplayMode { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public Commands Commands { get { throw new NotImplementedException(); } }
		public Properties get_Properties(string Category, string Page) { throw new NotImplementedException(); }
		public SelectedItems SelectedItems { get { throw new NotImplementedException(); } }
		public string CommandLineArguments { get { throw new NotImplementedException(); } }
		public bool get_IsOpenFile(string ViewKind, string FileName) { throw new NotImplementedException(); }
		public DTE DTE { get { throw new NotImplementedException(); } }
		public int LocaleID { get { throw new NotImplementedException(); } }
		public WindowConfigurations WindowConfigurations { get { throw new NotImplementedException(); } }
		public Documents Documents { get { throw new NotImplementedException(); } }
		public Document ActiveDocument { get { throw new NotImplementedException(); } }
		public Globals Globals { get { throw new NotImplementedException(); } }
		public StatusBar StatusBar { get { throw new NotImplementedException(); } }
		public string FullName { get { throw new NotImplementedException(); } }
		public ObjectExtenders ObjectExtenders { get { throw new NotImplementedException(); } }
		public Find Find { get { throw new NotImplementedException(); } }
		public vsIDEMode Mode { get { throw new NotImplementedException(); } }
		public ItemOperations ItemOperations { get { throw new NotImplementedException(); } }
		public UndoContext UndoContext { get { throw new NotImplementedException(); } }
		public Macros Macros { get { throw new NotImplementedException(); } }
		public object ActiveSolutionProjects { get { throw new NotImplementedException(); } }
		public DTE MacrosIDE { get { throw new NotImplementedException(); } }
		public string RegistryRoot { get { throw new NotImplementedException(); } }
		public DTE Application { get { throw new NotImplementedException(); } }
		public ContextAttributes ContextAttributes { get { throw new NotImplementedException(); } }
		public SourceControl SourceControl { get { throw new NotImplementedException(); } }
		public Debugger Debugger { get { throw new NotImplementedException(); } }
		public string Edition { get { throw new NotImplementedException(); } }
		public object GetObject(string Name) { throw new NotImplementedException(); }
		public Window OpenFile(string ViewKind, string FileName) { throw new NotImplementedException(); }
		public void ExecuteCommand(string CommandName, string CommandArgs) { throw new NotImplementedException(); }
		public wizardResult LaunchWizard(string VSZFile, ref object[] ContextParams) { throw new NotImplementedException(); }
		public string SatelliteDllPath(string Path, string Name) { throw new NotImplementedException(); }
	}
}
