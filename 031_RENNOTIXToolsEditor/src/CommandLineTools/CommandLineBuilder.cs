using System.Text;

namespace RENNOTIX.Tools.Editor.CommandLineTools
{
	/// <summary>
	/// Builds a command line of space-separated arguments; a path that contains a space is
	/// put in double quotes.
	/// </summary>
	internal sealed class CommandLineBuilder
	{
		private readonly StringBuilder commandLine = new StringBuilder();

		public void AddPath(string path)
		{
			if (commandLine.Length > 0)
				commandLine.Append(' ');
			if (path.IndexOf(' ') >= 0)
				commandLine.Append('"').Append(path).Append('"');
			else
				commandLine.Append(path);
		}

		public override string ToString()
		{
			return commandLine.ToString();
		}
	}
}
