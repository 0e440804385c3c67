/*
 * Encodes a command name and its string arguments as text of the form name(arg1,arg2) for use as a
 * postback event argument. GetPostBackClientHyperlink builds that text, and Parse turns it back
 * into a command.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web.UI;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.WebControls {
	public sealed class BrowseCommand {

		public string Name {
			get { return this.name; }
		}

		public IList<string> Args {
			get { return this.args.AsReadOnly(); }
		}

		private readonly string name;
		private readonly List<string> args;

		public BrowseCommand(string name, params string[] args) {
			this.name = name;
			this.args = new List<string>(args);
		}

		private static readonly Regex browseCommandPattern = new Regex(@"^(?<name>[a-z]+)\((?<args>.*)\)$", RegexOptions.IgnoreCase);

		public static BrowseCommand Parse(string text) {
			Match match = BrowseCommand.browseCommandPattern.Match(text);

			if(!match.Success)
				throw new FormatException(String.Format("\"{0}\" is not a valid browse command.", text));

			string name = match.Groups["name"].Value;
			// Every piece of the split is kept, so "sort(a,b)" gives the args a and b, while
			// "refresh()" gives one empty argument rather than none.
			string[] args = match.Groups["args"].Value.Split(',');
			return new BrowseCommand(name, args);
		}

		public static string GetPostBackClientHyperlink(Control linkTarget, string name, params string[] args) {
			string eventArgument = String.Format("{0}({1})", name, StringUtil.Join(",", args));
			return linkTarget.Page.ClientScript.GetPostBackClientHyperlink(linkTarget, eventArgument);
		}
	}
}
