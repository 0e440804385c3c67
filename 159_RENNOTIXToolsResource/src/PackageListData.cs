/*
 * Holds a package list as folders of sections, each section listing scene resource IDs and
 * resource names, and reads it from a binary stream. Callers build it with AddFolder and
 * AddSection or get it from Read. ToString renders the whole tree as an indented text dump, and
 * Folder.AllResources flattens every section's resources into ResourceID values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Exchange;

namespace RENNOTIX.Tools.Resource
{
	[Serializable]
	[G2Type("SPackageListData")]
	public class PackageListData
	{
		[Serializable]
		[G2Type("SPackageListDataSection")]
		public class Section
		{
			public override string ToString()
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("  Section( ");
				// Each scene ID is followed by a space, so IDs "a" and "b" give the header line "
				// Section( a b )".
				foreach (String txt in sceneResourceIDs)
				{
					sb.Append(txt);
					sb.Append(" ");
				}
				sb.Append(")");
				sb.AppendLine();
				foreach (String res in resources)
				{
					sb.AppendLine("    * " + res);
				}
				sb.AppendLine();
				return sb.ToString();
			}

			public List<String> sceneResourceIDs = new List<String>();
			public List<String> resources = new List<string>();
		}


		[Serializable]
		[G2Type("SPackageListDataFolder")]
		public class Folder
		{
			public string name;

			public override string ToString()
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("FOLDER '" + name + "'\n");
				foreach (var sec in sections)
				{
					sb.Append(sec.ToString());
				}
				return sb.ToString();
			}

			public List<Section> Sections { get { return sections; } }
			private List<Section> sections = new List<Section>();

			public IEnumerable<ResourceID> AllResources
			{
				get
				{
					// LINQ defers this: the sections are walked and new ResourceID objects built
					// each time the result is enumerated, so sections added later are included.
					return sections.SelectMany(x => x.resources).Select(y => new ResourceID(y));
				}
			}

			public Section AddSection()
			{
				var section = new Section();
				sections.Add(section);
				return section;
			}
		};

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			foreach (var folder in folders)
			{
				sb.Append(folder.ToString());
			}
			return sb.ToString();
		}

		public List<Folder> Folders { get { return folders; } }
		private List<Folder> folders = new List<Folder>();


		public Folder AddFolder(string name)
		{
			var folder = new Folder();
			folder.name = name;
			folders.Add(folder);
			return folder;
		}

		public static PackageListData Read(System.IO.Stream s, bool bLittleEndian)
		{
			BinarySerializer serializer = new BinarySerializer();
			// The custom serializers registered here and the settings below fix the binary layout,
			// so the stream must match them, including ANSI strings and the byte order chosen by
			// bLittleEndian.
			serializer.RegisterCustomSerializer(new ListToTArrayCustomSerializer());
			serializer.RegisterCustomSerializer(new StringToZStringCustomSerializer());
			serializer.RegisterCustomSerializer(new ObjectToZVariantCustomSerializer());
			serializer.RegisterCustomSerializer(new TypenameToTypeIDCustomSerializer());
			serializer.RegisterCustomSerializer(new FailOnTypeCustomSerializer<SerializedValue>());
			BinarySerializer.Settings settings = new BinarySerializer.Settings();
			settings.targetCharset = System.Runtime.InteropServices.CharSet.Ansi;
			settings.targetEndianness = bLittleEndian ? Endianness.Little : Endianness.Big;
			settings.includeRebasingInfo = true;
			settings.includeObjectIdentities = false;
			settings.ignoreAlignment = false;
			settings.avoidDuplicates = true;
			serializer.ChangeSettings(settings);
			return serializer.Deserialize<PackageListData>(s);
		}

	}
}
