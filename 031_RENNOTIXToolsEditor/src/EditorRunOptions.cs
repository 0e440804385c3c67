/*
 * Builds the editor's startup options from the process command line, using a parser that fills the
 * properties marked with CommandLineSwitch. GetFromCommandLine parses into an instance and records
 * success in Valid. On a parse error or the help switch, it shows the error text and the generated
 * usage in a dialog and returns a default instance. Otherwise the first leftover positional
 * argument becomes StartupScene.
 */
using System.Collections.Generic;
using System.ComponentModel;
using RENNOTIX.Base.CommandLineParser;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.UserDialog;

namespace RENNOTIX.Tools.Editor
{
	public class EditorRunOptions
	{
		#region Static methods
		public static EditorRunOptions GetFromCommandLine()
		{
			Parser commandLineParser = new Parser(true);
			StringErrorContext errorContext = new StringErrorContext();

			List<string> residuals;
			EditorRunOptions options;
			bool parseResult = commandLineParser.TryParse(out options, out residuals, errorContext);
			// Valid mirrors the parser's return value; this is the only place the class sets it.
			options.Valid = parseResult;

			if (!options.Valid || options.Help)
			{
				// The string passed to GetDocumentation names the positional argument in the
				// generated usage text.
				string text = string.Format("{0}\n{1}", errorContext.Text, commandLineParser.GetDocumentation<EditorRunOptions>("<startup scene path>"));
				Dialog.Ask(MainForm.MainApplicationForm, new DialogQuestion("Command-line help", text, new string[] { DialogQuestion.OK }, DialogQuestion.OK));
				// The returned default instance has Valid false and every switch at its default,
				// so startup continues with no scene, script or tests.
				return new EditorRunOptions();
			}

			// Only the first residual is used; for example "a.scene b.scene" yields StartupScene
			// "a.scene", and "b.scene" is ignored.
			if (residuals.Count > 0)
			{
				options.StartupScene = residuals[0];
			}

			return options;
		} 
		#endregion

		#region Properties
		public bool Valid
		{
			get;
			set;
		}

		[CommandLineSwitch]
		[System.ComponentModel.Description("Show command-line help in a dialog box.")]
		public bool Help
		{
			get;
			set;
		}

		/// <summary>
		/// Filled from positional residuals rather than a switch, which is why it has no
		/// CommandLineSwitch attribute.
		/// </summary>
		public string StartupScene
		{
			get;
			set;
		}

		[CommandLineSwitch("load", Description = "A scene that should be loaded on startup")]
		[Category("Debugging")]
		public string LoadScene
		{
			get { return loadScene; }
			set { loadScene = value; }
		}

		[CommandLineSwitch("run", Description = "A lua-script to run after startup")]
		[Category("Debugging")]
		public string RunScript
		{
			get { return runScript; }
			set { runScript = value; }
		}

		[CommandLineSwitch("exit", Description = "True if the editor should quit after running a startup script (given with the 'run' switch)")]
		[Category("Debugging")]
		public bool ExitAfterRun
		{
			get { return exitAfterRun; }
			set { exitAfterRun = value; }
		}

		[CommandLineSwitch("autotest", Description = "True if the editor should run all automatic tests when started")]
		[Category("Debugging")]
		public bool RunTests
		{
			get { return runTests; }
			set { runTests = value; }
		} 
		#endregion

		#region Fields
		private bool exitAfterRun = false;
		private bool runTests = false;
		private string runScript = null;
		private string loadScene = null;
		#endregion
	}
}
