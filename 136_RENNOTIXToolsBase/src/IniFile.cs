/*
 * Parses INI text into sections of key/value strings and answers typed lookups on them. Every line
 * goes through ProcessLine into one shared dictionary, whether it comes from the main file or from
 * a file pulled in by an !include line or by TryInclude, so later lines override or append to
 * earlier ones. Loaded files and include paths that did not exist are tracked apart and reported
 * together by ReferencedIniFiles. Parse errors surface as IniFileException naming the file, or
 * <stream>, and the line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RENNOTIX.Tools.Base
{
	public class IniFile
	{
		/// <summary>
		/// Holds per-stream parse state. file stays null when reading from a Stream, which is how
		/// !include lines get rejected there. section stays null until the first [section] line, so
		/// key lines before it fail.
		/// </summary>
		private struct parserContext
		{
			public string file;

			public int line;

			public Dictionary<string, string> section;
		}

		private Dictionary<string, Dictionary<string, string>> data = new Dictionary<string, Dictionary<string, string>>();

		private List<string> loadedIniFiles = new List<string>();

		private List<string> nonExistingIncludes = new List<string>();

		public IEnumerable<string> LoadedIniFiles
		{
			get
			{
				return this.loadedIniFiles;
			}
		}

		public IEnumerable<string> ReferencedIniFiles
		{
			get
			{
				// Loaded files come first, then missing includes.
				foreach (string loadedFile in this.loadedIniFiles)
				{
					yield return loadedFile;
				}

				foreach (string missingInclude in this.nonExistingIncludes)
				{
					yield return missingInclude;
				}
			}
		}

		public IniFile(string path)
		{
			this.ReadIniFile(path);
		}

		public IniFile(Stream stream)
		{
			this.ReadIniFileFromStream(stream);
		}

		public string GetValue(string section, string key)
		{
			string result;
			if (!this.data.ContainsKey(section) || !this.data[section].ContainsKey(key))
			{
				result = null;
			}
			else
			{
				result = this.data[section][key];
			}
			return result;
		}

		public bool? GetValueBool(string section, string key)
		{
			string value = this.GetValue(section, key);
			bool? result;
			if (value == null)
			{
				result = null;
			}
			else
			{
				// Only "1" or "true" in any case gives true. Any other present value, such as
				// "yes", gives false, while a missing key gives null.
				result = new bool?(value == "1" || value.ToLower() == "true");
			}
			return result;
		}

		public int? GetValueInt(string section, string key)
		{
			string value = this.GetValue(section, key);
			int parsedValue;
			int? result;
			// A value that does not parse as an int returns null, just like a missing key.
			if (value != null && int.TryParse(value, out parsedValue))
			{
				result = new int?(parsedValue);
			}
			else
			{
				result = null;
			}
			return result;
		}

		public string[] GetSplitValue(string section, string key)
		{
			string value = this.GetValue(section, key);
			string[] result;
			if (value == null)
			{
				result = new string[0];
			}
			else
			{
				// Example: "a, ,b," splits into "a", " ", "b", ""; trimming and dropping empties
				// leaves ["a", "b"]. A missing key gives an empty array, not null.
				result = value.Split(new char[]
				{
					','
				}).Select(delegate(string s)
				{
					return s.Trim();
				}).Where(delegate(string s)
				{
					return !string.IsNullOrEmpty(s);
				}).ToArray<string>();
			}
			return result;
		}

		public T? GetValueEnum<T>(string section, string key) where T : struct
		{
			string value = this.GetValue(section, key);
			T? result;
			if (value == null)
			{
				result = null;
			}
			else
			{
				try
				{
					// Enum.Parse matches names case-sensitively and also accepts numeric text;
					// text it rejects with ArgumentException yields null.
					result = new T?((T)((object)Enum.Parse(typeof(T), value)));
				}
				catch (ArgumentException)
				{
					result = null;
				}
			}
			return result;
		}

		public IEnumerable<string> GetSections()
		{
			return this.data.Keys;
		}

		public IEnumerable<string> GetKeys(string section)
		{
			IEnumerable<string> result;
			// Unlike GetSplitValue, an unknown section gives null here rather than an empty
			// sequence.
			if (!this.data.ContainsKey(section))
			{
				result = null;
			}
			else
			{
				result = this.data[section].Keys;
			}
			return result;
		}

		/// <summary>
		/// Reads another ini file into this one when it exists, like an !include line; a missing
		/// file is only noted among the referenced files.
		/// </summary>
		public bool TryInclude(string path)
		{
			if (!File.Exists(path))
			{
				this.nonExistingIncludes.Add(Path.GetFullPath(path));
				return false;
			}
			this.ReadIniFile(path);
			return true;
		}

		private void ReadIniFile(string path)
		{
			StreamReader reader;
			try
			{
				reader = new StreamReader(path);
			}
			catch (SystemException inner)
			{
				throw new IniFileException(string.Format("Unable to open ini file: \"{0}\"", path), inner);
			}
			// The file is listed before its lines are parsed, so any files it includes appear
			// after it in LoadedIniFiles.
			this.loadedIniFiles.Add(Path.GetFullPath(path));
			IniFile.parserContext context = default(IniFile.parserContext);
			context.file = Path.GetFullPath(path);
			this.ProcessStream(reader, context);
		}

		private void ReadIniFileFromStream(Stream stream)
		{
			StreamReader reader;
			try
			{
				reader = new StreamReader(stream);
			}
			catch (SystemException inner)
			{
				throw new IniFileException("Unable to construct reader from stream.", inner);
			}
			this.ProcessStream(reader, default(IniFile.parserContext));
		}

		private void ProcessStream(StreamReader reader, IniFile.parserContext context)
		{
			// Disposing the reader also closes the stream that was passed to the Stream
			// constructor.
			using (reader)
			{
				context.line = 1;
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					// Lines are trimmed at both ends first, so ProcessLine sees no surrounding
					// whitespace and '#' comments may be indented.
					this.ProcessLine(line.Trim(), ref context);
					context.line++;
				}
			}
		}

		private void ProcessLine(string line, ref IniFile.parserContext context)
		{
			if (string.IsNullOrEmpty(line) || line[0] == '#')
			{
				return;
			}
			if (line.StartsWith("!include"))
			{
				if (context.file == null)
				{
					throw new IniFileException(string.Format("Error in line {0} : !include is not allowed in streams.", context.line));
				}
				// 8 is the length of "!include". Example: !include "base.ini" leaves "base.ini"
				// with its quotes, which the next check requires, along with at least one
				// character between them.
				string includePath = line.Substring(8).TrimStart(new char[0]);
				if (includePath.Length < 3 || !includePath.StartsWith("\"") || !includePath.EndsWith("\""))
				{
					throw new IniFileException(string.Format("Error in {0} line {1} : Invalid include parameter: \"{2}\"", context.file, context.line, includePath));
				}
				includePath = includePath.Substring(1, includePath.Length - 2);
				if (!Path.IsPathRooted(includePath))
				{
					// A relative path is taken from the including file's folder, so "base.ini"
					// inside cfg\main.ini becomes cfg\base.ini.
					includePath = Path.GetDirectoryName(context.file) + "\\" + includePath;
				}
				try
				{
					if (File.Exists(includePath))
					{
						this.ReadIniFile(includePath);
					}
					else
					{
						// A missing include is recorded rather than treated as an error; the path
						// is stored as built, without Path.GetFullPath.
						this.nonExistingIncludes.Add(includePath);
					}
				}
				catch (IniFileException inner)
				{
					// Errors inside the included file are wrapped so the message also names the
					// including file and line.
					throw new IniFileException(string.Format("Error in {0} line {1} : Unable to read include file: \"{2}\"", context.file, context.line, includePath), inner);
				}
			}
			else
			{
				if (line.StartsWith("["))
				{
					// "[]" fails the length check, so a section name needs at least one character.
					if (line.Length < 3 || !line.EndsWith("]"))
					{
						throw new IniFileException(string.Format("Error in {0} line {1} : Invalid section construct.", context.file ?? "<stream>", context.line));
					}
					string sectionName = line.Substring(1, line.Length - 2);
					// Repeating a section header reopens the existing dictionary, so its keys
					// merge with earlier ones, also across included files.
					if (!this.data.ContainsKey(sectionName))
					{
						this.data.Add(sectionName, new Dictionary<string, string>());
					}
					context.section = this.data[sectionName];
				}
				else
				{
					// Only the first '=' splits the line, so values may contain '='.
					int separatorIndex = line.IndexOf('=');
					if (separatorIndex == -1)
					{
						throw new IniFileException(string.Format("Error in {0} line {1} : Invalid construct.", context.file ?? "<stream>", context.line));
					}
					string value = line.Substring(separatorIndex + 1).TrimStart(new char[0]);
					bool append = false;
					string key = line.Substring(0, separatorIndex);
					// "key+=x" appends x to an existing value, and "key,=x" appends ",x". Example:
					// list=a followed by list,=b gives "a,b".
					if (key.EndsWith("+"))
					{
						append = true;
						key = key.Substring(0, key.Length - 1);
					}
					else
					{
						if (key.EndsWith(","))
						{
							append = true;
							key = key.Substring(0, key.Length - 1);
							// If the key is new, the value is stored with its leading comma, e.g.
							// ",b", which GetSplitValue then drops as an empty item.
							value = "," + value;
						}
					}
					key = key.TrimEnd(new char[0]);
					if (key.Length == 0)
					{
						throw new IniFileException(string.Format("Error in {0} line {1} : Missing key.", context.file ?? "<stream>", context.line));
					}
					if (context.section == null)
					{
						throw new IniFileException(string.Format("Error in {0} line {1} : No section in current context.", context.file ?? "<stream>", context.line));
					}
					if (!context.section.ContainsKey(key))
					{
						context.section.Add(key, value);
					}
					else
					{
						if (append)
						{
							context.section[key] += value;
						}
						else
						{
							// Without a + or , marker, a repeated key replaces the earlier value.
							context.section[key] = value;
						}
					}
				}
			}
		}
	}
}
