using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// The URI of a resource. Plain form "protocol:/path/file.ext", a library item
	/// "root?/sub.ext", a derived resource "[source](p1,p2).platform_ext". Equality, hashing
	/// and ordering ignore case.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(ResourceIDConverter))]
	public sealed class ResourceID : IComparable, IComparable<ResourceID>, IEquatable<ResourceID>
	{
		public static readonly ResourceID Empty = new ResourceID();

		/// <summary>
		/// The type-info resource of ResourceID values.
		/// </summary>
		public static readonly ResourceID TypeID = new ResourceID("[modules:/runtime.resource.moduleinfo?ZRuntimeResourceID.class].pc_typeinfo");

		private const string RESERVED = "[]()?:,/\\*\";";

		private readonly string uri;

		[NonSerialized]
		private string lowerCaseURI;

		public ResourceID()
		{
			uri = string.Empty;
		}

		public ResourceID(string uri)
		{
			this.uri = uri ?? string.Empty;
		}

		/// <summary>
		/// Returns the one shared instance for the URI.
		/// </summary>
		public static ResourceID CreateUniqueFromURI(string uri)
		{
			return ResourceIDInterner.Instance.Intern(new ResourceID(uri));
		}

		public static bool IsNullOrEmpty(ResourceID id)
		{
			return id == null || id.IsEmpty;
		}

		#region Properties

		public bool IsEmpty
		{
			get { return uri.Length == 0; }
		}

		public bool IsValid
		{
			get { return IsValidResourceID(uri, true); }
		}

		public bool IsIntern { get; internal set; }

		public string LowerCaseURI
		{
			get
			{
				if (lowerCaseURI == null)
					lowerCaseURI = ResourceIDInterner.Instance.InternString(uri.ToLowerInvariant());
				return lowerCaseURI;
			}
		}

		/// <summary>
		/// The MD5 of the URI, ignoring case like equality does.
		/// </summary>
		public MD5 Md5HashValue
		{
			get { return new MD5(Encoding.UTF8.GetBytes(LowerCaseURI)); }
		}

		public bool IsDerived
		{
			get { return uri.Length > 0 && uri[0] == '['; }
		}

		/// <summary>
		/// The inner ID of a derived ID; null for an ID that is not derived.
		/// </summary>
		public ResourceID SourceResourceID
		{
			get
			{
				int close;
				if (!IsDerived || (close = FindClose(uri, 0)) < 0)
					return null;
				return new ResourceID(uri.Substring(1, close - 1));
			}
		}

		public ResourceID InnermostSourceResourceID
		{
			get
			{
				ResourceID id = this;
				ResourceID source;
				while ((source = id.SourceResourceID) != null)
					id = source;
				return id;
			}
		}

		/// <summary>
		/// The text after the source's closing bracket, e.g. "(p).pc_tex"; empty when not derived.
		/// </summary>
		public string DerivedSuffix
		{
			get
			{
				int close;
				if (!IsDerived || (close = FindClose(uri, 0)) < 0)
					return string.Empty;
				return SplitRoot(uri)[0].Substring(close + 1);
			}
		}

		/// <summary>
		/// The ID up to the first '?' outside brackets.
		/// </summary>
		public ResourceID Root
		{
			get
			{
				string[] parts = SplitRoot(uri);
				return parts[1] == null ? this : new ResourceID(parts[0]);
			}
		}

		/// <summary>
		/// The text after the first '?' outside brackets; empty when there is none.
		/// </summary>
		public string RootParameters
		{
			get { return SplitRoot(uri)[1] ?? string.Empty; }
		}

		/// <summary>
		/// The comma-separated parameters of a derived ID, "(a,b)" gives "a" and "b".
		/// </summary>
		public List<string> Parameters
		{
			get
			{
				var result = new List<string>();
				string text = ParametersAsString;
				if (text.Length == 0)
					return result;
				int depth = 0, start = 0;
				for (int i = 0; i < text.Length; i++)
				{
					char c = text[i];
					if (c == '[' || c == '(')
						depth++;
					else if (c == ']' || c == ')')
						depth--;
					else if (c == ',' && depth == 0)
					{
						result.Add(text.Substring(start, i - start));
						start = i + 1;
					}
				}
				result.Add(text.Substring(start));
				return result;
			}
		}

		public string ParametersAsString
		{
			get
			{
				string suffix = DerivedSuffix;
				if (suffix.Length == 0 || suffix[0] != '(')
					return string.Empty;
				int close = FindClose(suffix, 0);
				return close < 0 ? string.Empty : suffix.Substring(1, close - 1);
			}
		}

		/// <summary>
		/// Derived: the text after the last '.' of the suffix ("pc_tex"). Otherwise the extension of
		/// the last name, after the '?' if there is one; empty without a dot.
		/// </summary>
		public string Extension
		{
			get
			{
				if (IsDerived)
				{
					string suffix = DerivedSuffix;
					int dot = suffix.LastIndexOf('.');
					return dot < 0 ? string.Empty : suffix.Substring(dot + 1);
				}
				int nameStart = LastNameStart(uri);
				int dot2 = uri.LastIndexOf('.');
				return dot2 < nameStart ? string.Empty : uri.Substring(dot2 + 1);
			}
		}

		/// <summary>
		/// "pc" for "pc_tex"; empty for an ID that is not derived or has no platform.
		/// </summary>
		public string PlatformFromExtension
		{
			get
			{
				if (!IsDerived)
					return string.Empty;
				string ext = Extension;
				int sep = ext.IndexOf('_');
				return sep < 0 ? string.Empty : ext.Substring(0, sep);
			}
		}

		/// <summary>
		/// "tex" for "pc_tex".
		/// </summary>
		public string PlatformNeutralExtension
		{
			get
			{
				string ext = Extension;
				if (!IsDerived)
					return ext;
				int sep = ext.IndexOf('_');
				return sep < 0 ? ext : ext.Substring(sep + 1);
			}
		}

		/// <summary>
		/// "assembly" for "[assembly:/a.b].pc_c"; empty without a protocol.
		/// </summary>
		public string ProtocolName
		{
			get
			{
				string inner = InnermostSourceResourceID.uri;
				int colon = inner.IndexOf(':');
				int slash = inner.IndexOf('/');
				if (colon < 0 || (slash >= 0 && slash < colon))
					return string.Empty;
				return inner.Substring(0, colon);
			}
		}

		public bool IsRooted
		{
			get { return ProtocolName.Length > 0; }
		}

		/// <summary>
		/// The name of the innermost source, a sub-resource's own: "c.tex" for
		/// "[assembly:/a/b.texture?/c.tex].pc_tex", "b.texture" for "assembly:/a/b.texture"; null
		/// when there is none.
		/// </summary>
		public string CharacteristicName
		{
			get
			{
				string inner = InnermostSourceResourceID.uri;
				int start = LastNameStart(inner);
				return start >= inner.Length ? null : inner.Substring(start);
			}
		}

		/// <summary>
		/// The last name of the innermost source, "c.tex" for "[assembly:/a/b.texture?/c.tex].pc_tex".
		/// </summary>
		public string DisplayName
		{
			get
			{
				string inner = InnermostSourceResourceID.uri;
				int start = LastNameStart(inner);
				return start >= inner.Length ? inner : inner.Substring(start);
			}
		}

		/// <summary>
		/// The type named by a type-info ID, "ZCurve" for
		/// "[modules:/system._shared.moduleinfo?ZCurve.class].pc_typeinfo".
		/// </summary>
		public string TypeName
		{
			get
			{
				ResourceID inner = InnermostSourceResourceID;
				string name = inner.RootParameters;
				if (name.Length == 0)
					name = inner.DisplayName;
				return name.EndsWith(".class", StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - ".class".Length) : name;
			}
		}

		public bool IsLibrary
		{
			get { return IsDerived && SplitRoot(uri)[1] == null && PlatformNeutralExtension.EndsWith("lib", StringComparison.OrdinalIgnoreCase); }
		}

		/// <summary>
		/// A resource inside a library: "library?index".
		/// </summary>
		public bool IsLibraryResource
		{
			get
			{
				string param = SplitRoot(uri)[1];
				return !string.IsNullOrEmpty(param) && param.All(char.IsDigit) && Root.IsLibrary;
			}
		}

		public int IndexInLibrary
		{
			get { return int.Parse(RootParameters, System.Globalization.CultureInfo.InvariantCulture); }
		}

		#endregion

		#region Derivation

		public ResourceID CreateDerivedResourceID(string extension)
		{
			return CreateDerivedResourceID(extension, null, null);
		}

		public ResourceID CreateDerivedResourceID(string extension, string parameters)
		{
			return CreateDerivedResourceID(extension, parameters, null);
		}

		/// <summary>
		/// Builds "[this](parameters).platform_extension"; empty parameters and platform are left out.
		/// The extension is taken with or without its dot ("pc_entitytype" or ".pc_entitytype").
		/// </summary>
		public ResourceID CreateDerivedResourceID(string extension, string parameters, string platform)
		{
			if (extension != null && extension.StartsWith("."))
				extension = extension.Substring(1);
			var sb = new StringBuilder();
			sb.Append('[').Append(uri).Append(']');
			if (!string.IsNullOrEmpty(parameters))
				sb.Append('(').Append(parameters).Append(')');
			sb.Append('.');
			if (!string.IsNullOrEmpty(platform))
				sb.Append(platform).Append('_');
			sb.Append(extension);
			return new ResourceID(sb.ToString());
		}

		public ResourceID CreateBuildInfoResourceID()
		{
			return CreateDerivedResourceID("buildinfo");
		}

		/// <summary>
		/// Replaces the extension; an empty one keeps the dot ("bar.ext" gives "bar.").
		/// </summary>
		public ResourceID ReplaceExtension(string extension)
		{
			if (IsDerived)
				return ReplaceDerivedExtension(extension);
			int nameStart = LastNameStart(uri);
			int dot = uri.LastIndexOf('.');
			string stem = dot < nameStart ? uri : uri.Substring(0, dot);
			return new ResourceID(stem + "." + extension);
		}

		public ResourceID ReplacePlatform(string platform)
		{
			if (!IsDerived)
				return this;
			string neutral = PlatformNeutralExtension;
			return ReplaceDerivedExtension(string.IsNullOrEmpty(platform) ? neutral : platform + "_" + neutral);
		}

		public ResourceID ReplacePlatformNeutralExtension(string extension)
		{
			if (!IsDerived)
				return ReplaceExtension(extension);
			string platform = PlatformFromExtension;
			return ReplaceDerivedExtension(platform.Length == 0 ? extension : platform + "_" + extension);
		}

		public ResourceID ReplaceRootParameters(string rootParameters)
		{
			string root = SplitRoot(uri)[0];
			return new ResourceID(string.IsNullOrEmpty(rootParameters) ? root : root + "?" + rootParameters);
		}

		public ResourceID AddParameter(string parameter)
		{
			if (!IsDerived)
				return this;
			string[] parts = SplitRoot(uri);
			int close = FindClose(uri, 0);
			string parameters = ParametersAsString;
			parameters = parameters.Length == 0 ? parameter : parameters + "," + parameter;
			string suffix = parts[0].Substring(close + 1);
			string rest = suffix.Length > 0 && suffix[0] == '(' ? suffix.Substring(FindClose(suffix, 0) + 1) : suffix;
			string result = uri.Substring(0, close + 1) + "(" + parameters + ")" + rest;
			return new ResourceID(parts[1] == null ? result : result + "?" + parts[1]);
		}

		/// <summary>
		/// Library item: its root. Derived: the source. Otherwise the folder above,
		/// "assembly:/a/b.c" gives "assembly:/a", "assembly:/a" gives "assembly:", and that gives Empty.
		/// </summary>
		public ResourceID GetParentResourceID()
		{
			string[] parts = SplitRoot(uri);
			if (parts[1] != null)
				return new ResourceID(parts[0]);
			if (IsDerived)
				return SourceResourceID ?? Empty;
			int slash = uri.LastIndexOf('/');
			if (slash < 0)
				return Empty;
			return new ResourceID(uri.Substring(0, slash));
		}

		private ResourceID ReplaceDerivedExtension(string extension)
		{
			string[] parts = SplitRoot(uri);
			int dot = parts[0].LastIndexOf('.');
			int close = FindClose(uri, 0);
			if (dot < close)
				dot = parts[0].Length;
			string result = parts[0].Substring(0, dot) + "." + extension;
			return new ResourceID(parts[1] == null ? result : result + "?" + parts[1]);
		}

		#endregion

		#region Validation

		public bool IsValidResourceID()
		{
			return IsValid;
		}

		public static bool IsValidResourceID(string id)
		{
			return IsValidResourceID(id, false, false);
		}

		public static bool IsValidResourceID(string id, bool transitional)
		{
			return IsValidResourceID(id, transitional, false);
		}

		/// <summary>
		/// Strict syntax: a protocol, '/'-separated non-empty names, an optional '?' part, and
		/// derived IDs "[id](params).ext". Transitional syntax also takes IDs without a protocol,
		/// '\' as a separator and empty names. strictIdentifiers limits names to letters, digits
		/// and "_-.$".
		/// </summary>
		public static bool IsValidResourceID(string id, bool transitional = false, bool strictIdentifiers = false)
		{
			if (string.IsNullOrEmpty(id))
				return false;
			var parser = new Parser(id, transitional, strictIdentifiers);
			return parser.ParseID() && parser.AtEnd;
		}

		/// <summary>
		/// A regular expression (for RegexOptions.IgnorePatternWhitespace) that finds IDs in text.
		/// </summary>
		public static string GetValidResourceIDSearchPattern(bool transitional)
		{
			string name = transitional ? @"[^\s\[\]()?:,/\\*"";]+" : @"[^\s\[\]()?:,/\\*"";<>]+";
			string sep = transitional ? @"[/\\]" : "/";
			string plain = @"[A-Za-z][A-Za-z0-9_]*:(?:" + sep + name + ")*(?:\\?" + sep + "?" + name + "(?:" + sep + name + ")*)?";
			string suffix = @"\](?:\((?:[^()\s]|\((?:[^()\s])*\))*\))?\.[A-Za-z0-9_]+";
			return @"(?:(?<open>\[))*" + plain + "(?:(?<-open>" + suffix + "))*(?(open)(?!))";
		}

		private sealed class Parser
		{
			private readonly string s;
			private readonly bool transitional;
			private readonly bool strictIdentifiers;
			private int pos;

			public Parser(string s, bool transitional, bool strictIdentifiers)
			{
				this.s = s;
				this.transitional = transitional;
				this.strictIdentifiers = strictIdentifiers;
			}

			public bool AtEnd
			{
				get { return pos == s.Length; }
			}

			private char Peek
			{
				get { return pos < s.Length ? s[pos] : '\0'; }
			}

			public bool ParseID()
			{
				if (Peek == '[')
				{
					pos++;
					if (!ParseID() || Peek != ']')
						return false;
					pos++;
					if (Peek == '(')
					{
						pos++;
						if (!ParseParameter())
							return false;
						while (Peek == ',')
						{
							pos++;
							if (!ParseParameter())
								return false;
						}
						if (Peek != ')')
							return false;
						pos++;
					}
					if (Peek != '.')
						return false;
					pos++;
					int start = pos;
					while (pos < s.Length && (char.IsLetterOrDigit(s[pos]) || s[pos] == '_' || s[pos] == '-'))
						pos++;
					if (pos == start)
						return false;
				}
				else
				{
					int start = pos;
					while (pos < s.Length && (char.IsLetterOrDigit(s[pos]) || s[pos] == '_'))
						pos++;
					bool hasProtocol = pos > start && Peek == ':' && char.IsLetter(s[start]);
					if (hasProtocol)
						pos++;
					else if (transitional)
						pos = start;
					else
						return false;
					if (!ParsePath(hasProtocol))
						return false;
				}
				if (Peek == '?')
				{
					pos++;
					if (!ParseRootParameters())
						return false;
				}
				return true;
			}

			/// <summary>
			/// ('/' name)*; transitional syntax also takes '\', empty names and a leading name.
			/// </summary>
			private bool ParsePath(bool hasProtocol)
			{
				bool any = false;
				if (!hasProtocol && !IsSeparator(Peek))
				{
					if (!ParseName(false))
						return false;
					any = true;
				}
				while (IsSeparator(Peek))
				{
					pos++;
					any = true;
					if (IsSeparator(Peek) || !IsNameChar(Peek, false))
					{
						if (!transitional)
							return false;
						continue;
					}
					if (!ParseName(false))
						return false;
				}
				return hasProtocol || any;
			}

			/// <summary>
			/// An optional leading '/', then names separated by '/'; spaces are allowed inside.
			/// </summary>
			private bool ParseRootParameters()
			{
				if (IsSeparator(Peek))
					pos++;
				if (!ParseName(true))
					return false;
				while (IsSeparator(Peek))
				{
					pos++;
					if (!ParseName(true))
						return false;
				}
				return true;
			}

			/// <summary>
			/// Empty, a nested ID, or a plain word.
			/// </summary>
			private bool ParseParameter()
			{
				char c = Peek;
				if (c == ',' || c == ')')
					return true;
				int start = pos;
				if (ParseID() && (Peek == ',' || Peek == ')'))
					return true;
				pos = start;
				while (IsNameChar(Peek, false))
					pos++;
				return pos > start && (Peek == ',' || Peek == ')');
			}

			private bool ParseName(bool inRootParameters)
			{
				int start = pos;
				while (IsNameChar(Peek, inRootParameters))
					pos++;
				if (pos == start)
					return false;
				// Spaces only inside a name, never at its ends.
				return s[start] != ' ' && s[pos - 1] != ' ';
			}

			private bool IsSeparator(char c)
			{
				return c == '/' || (transitional && c == '\\');
			}

			private bool IsNameChar(char c, bool inRootParameters)
			{
				if (c == '\0')
					return false;
				if (strictIdentifiers)
					return char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.' || c == '$';
				if (c == ' ')
					return inRootParameters || transitional;
				if (char.IsWhiteSpace(c) || char.IsControl(c) || RESERVED.IndexOf(c) >= 0)
					return false;
				if (c == '<' || c == '>')
					return inRootParameters || transitional;
				return true;
			}
		}

		#endregion

		#region Text helpers

		/// <summary>
		/// Index of the bracket that closes the one at start, counting [] and (); -1 if none.
		/// </summary>
		private static int FindClose(string text, int start)
		{
			int depth = 0;
			for (int i = start; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '[' || c == '(')
					depth++;
				else if (c == ']' || c == ')')
				{
					depth--;
					if (depth == 0)
						return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Splits at the first '?' outside brackets: { root, parameters or null }.
		/// </summary>
		private static string[] SplitRoot(string text)
		{
			int depth = 0;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '[' || c == '(')
					depth++;
				else if (c == ']' || c == ')')
					depth--;
				else if (c == '?' && depth == 0)
					return new[] { text.Substring(0, i), text.Substring(i + 1) };
			}
			return new[] { text, null };
		}

		/// <summary>
		/// Start of the last name: after the last '/', '\', '?' or ':' outside brackets.
		/// </summary>
		private static int LastNameStart(string text)
		{
			int depth = 0, start = 0;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '[' || c == '(')
					depth++;
				else if (c == ']' || c == ')')
					depth--;
				else if (depth == 0 && (c == '/' || c == '\\' || c == '?' || c == ':'))
					start = i + 1;
			}
			return start;
		}

		#endregion

		#region Equality and ordering

		public override string ToString()
		{
			return uri;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as ResourceID);
		}

		public bool Equals(ResourceID other)
		{
			if (ReferenceEquals(this, other))
				return true;
			if (ReferenceEquals(other, null))
				return false;
			return string.Equals(LowerCaseURI, other.LowerCaseURI, StringComparison.Ordinal);
		}

		public override int GetHashCode()
		{
			return LowerCaseURI.GetHashCode();
		}

		public int CompareTo(ResourceID other)
		{
			if (ReferenceEquals(other, null))
				return 1;
			return string.CompareOrdinal(LowerCaseURI, other.LowerCaseURI);
		}

		public int CompareTo(object obj)
		{
			return CompareTo(obj as ResourceID);
		}

		public static bool operator ==(ResourceID a, ResourceID b)
		{
			if (ReferenceEquals(a, null))
				return ReferenceEquals(b, null);
			return a.Equals(b);
		}

		public static bool operator !=(ResourceID a, ResourceID b)
		{
			return !(a == b);
		}

		#endregion
	}
}
