/*
 * Gathers localized strings from XML text-list files into per-language dictionaries, then rewrites
 * a template by replacing each {loc:lang,id} marker. ReadTextLists walks files and directories
 * recursively and passes each file to ParseFile, which takes the language from the file name and
 * stores each Entry's text under its name attribute. Substitute then resolves markers line by line
 * through _MatchEvaluator, which falls back to shortened English text and XML-encodes its result.
 */
using System;

using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using System.Text;
using System.Collections.Generic;

namespace TextListSubstituter
{
	class TestListSubstituter
	{
		int parsedFiles;

		/// <summary>
		/// Maps a two-letter language code to a map from string id to text; only the ten codes
		/// added in the constructor exist, and ParseTree never adds a language.
		/// </summary>
		Dictionary<String, Dictionary<String, String>> texts = new Dictionary<String, Dictionary<String, String>>();
	
		public TestListSubstituter()
		{
			texts["en"] = new Dictionary<String, String>();
			texts["ar"] = new Dictionary<String, String>();
			texts["de"] = new Dictionary<String, String>();
			texts["es"] = new Dictionary<String, String>();
			texts["ja"] = new Dictionary<String, String>();
			texts["it"] = new Dictionary<String, String>();
			texts["fr"] = new Dictionary<String, String>();
			texts["ru"] = new Dictionary<String, String>();
			texts["tr"] = new Dictionary<String, String>();
			texts["pl"] = new Dictionary<String, String>();
		}

		public bool ReadTextLists(String path)
		{
			try
			{
				if (File.Exists(path))
				{
					// ok, this is a file, just try and parse it
					if (!ParseFile(path))
						return false;
				}
				// check for a directory
				else if (Directory.Exists(path))
				{
					String[] files = Directory.GetFileSystemEntries(path);

					// recurse into all files under this directory
					foreach (String file in files)
					{
						ReadTextLists(file);
					}
				}
				else
				{
					Console.WriteLine("File or directory not found: '" + path + "'");
					return false;
				}

				return true;
			}
			catch (Exception e)
			{
				Console.WriteLine("Could not read file or directory '" + path + "'");
				Console.WriteLine("Exception = " + e.Message);
				return false;
			}
		}


		////////////////////////////
		// Write it all back out
		public bool Substitute(string templateFile, String outputFile, Encoding encoding)
		{
			try
			{
				// Open two stream readers/writers
				using (StreamReader templateReader = new StreamReader(templateFile, encoding))
				using (StreamWriter outputFileWriter = new StreamWriter(outputFile, false, encoding))
				{
					MatchEvaluator evaluator = null;
					String line;
					int lineNum;

					// For each line
					lineNum = 0;
					while ((line = templateReader.ReadLine()) != null)
					{
						++lineNum;
						// replace all {loc:[lang_tag],[string_id]} with the right entry (retrieved with an delegate)
						if (evaluator == null)
							evaluator = delegate(Match match) { return _MatchEvaluator(match, templateFile, ref lineNum); };
						// For "{loc:de,Hello}" the groups are "de" and "Hello"; a language part
						// with digits or other characters leaves the marker unchanged.
						line = Regex.Replace(line, @"{loc:([a-zA-Z_]*),([^}]*)}", evaluator);
						outputFileWriter.WriteLine(line);
					}
				}
			}

			catch (Exception e)
			{
				Console.WriteLine("File I/O error");
				Console.WriteLine("Exception = " + e.Message);
				return false;
			}


			return true;
		}

		public void PrintStats()
		{
			Console.WriteLine("parsed " + parsedFiles + " files");
		}



		///////////////
		// Privates

		private bool ParseFile(String fileName)
		{
			// The match is unanchored, so "menu_de.textlist" yields "de"; non-matching files are
			// skipped and count as success. A code outside the ten preset languages makes the
			// lookup in ParseTree throw, which ReadTextLists reports as a failure.
			Match match = Regex.Match(fileName, @".*_([a-z][a-z]).textlist");
			if (!match.Success)
			{
				return true;
			}

			XmlDocument xmlDoc = new XmlDocument();
			try
			{
				xmlDoc.Load(fileName);
			}
			catch (Exception e)
			{
				Console.WriteLine("Could not open file '" + fileName + "' for read");
				Console.WriteLine("Exception = " + e.Message);
				return false;
			}

			XmlElement rootNode = (XmlElement)xmlDoc.SelectSingleNode("/TextList");
			if (rootNode == null)
			{
				Console.WriteLine("Malformatted textlist: '" + fileName + "'");
				return false;
			}

			parsedFiles++;

			// Only the root's direct children are walked. Children that are not elements, such as
			// comments, are skipped.
			return ParseTree(NextElement(rootNode.FirstChild), match.Groups[1].ToString());
		}

		private bool ParseTree(XmlElement elem, String lang)
		{
			if (elem == null)
				return true;

			if (elem.Name == "Entry")
			{
				// A repeated name, within one file or across files of the same language,
				// overwrites the earlier text.
				texts[lang][elem.GetAttribute("name")] = elem.InnerText;
			}

			return ParseTree(NextElement(elem.NextSibling), lang);
		}

		private static XmlElement NextElement(XmlNode node)
		{
			while (node != null && !(node is XmlElement))
				node = node.NextSibling;
			return (XmlElement)node;
		}


		private string XmlEncode(string s)
		{
			// The ampersand is replaced first so the entities added by the later replacements are
			// not escaped again.
			return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
		}

		private string _MatchEvaluator(Match match, String filename, ref int linenum)
		{
			string ret = "<String Placeholder>";
			String lang = match.Groups[1].ToString();
			String id = match.Groups[2].ToString();
			if (texts.ContainsKey(lang))
			{
				if (texts[lang].ContainsKey(id))
				{
					ret = texts[lang][id];
				}
				else if (texts["en"].ContainsKey(id))
				{
					String engtext = texts["en"][id];
					ret = "("+ lang +")" + engtext.Substring(0, Math.Min(15, engtext.Length)) + "...";
					Console.WriteLine("Warning: name '" + id + "' not found for language '" + lang + "'. Needed here: '" + filename + "' line " + linenum);
				}
				else if(lang != "en")
				{
					Console.WriteLine("Warning: name '" + id + "' not found for language '" + lang + "' or 'en'. Needed here: '" + filename + "' line " + linenum);
				}
				else
				{
					Console.WriteLine("Warning: name '" + id + "' not found for language '" + lang + "'. Needed here: '" + filename + "' line " + linenum);
				}
			}
			else
			{
				Console.WriteLine("Warning: unknown language '" + lang + "' found in '"+ filename + "' line " + linenum);
			}

			// The placeholder used when no text is found is encoded too, so it comes out as
			// "&lt;String Placeholder&gt;".
			ret = XmlEncode(ret);

			return ret;
		}
	}
};
