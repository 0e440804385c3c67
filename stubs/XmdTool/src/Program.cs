// Stand-in for xmdtool.exe: "xmdtool -dumpinfo <file.xmd> <out.xml>" writes the animation cycles
// (takes) of an XMD file as <AnimCycleList><AnimCycleInfo name=".." fps=".."/>...</AnimCycleList>.
// It reads XMD files kept as XML, where each take is an AnimCycle element with a name attribute
// and an optional fps attribute.
using System;
using System.Linq;
using System.Xml;

namespace XmdTool
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length != 3 || !string.Equals(args[0], "-dumpinfo", StringComparison.OrdinalIgnoreCase))
			{
				Console.WriteLine("usage: xmdtool -dumpinfo <file.xmd> <out.xml>");
				return 2;
			}

			try
			{
				var xmd = new XmlDocument { XmlResolver = null };
				xmd.Load(args[1]);

				var dump = new XmlDocument();
				XmlElement list = dump.CreateElement("AnimCycleList");
				dump.AppendChild(list);
				foreach (XmlElement cycle in xmd.GetElementsByTagName("*").OfType<XmlElement>()
					.Where(e => string.Equals(e.LocalName, "AnimCycle", StringComparison.OrdinalIgnoreCase) && e.HasAttribute("name")))
				{
					XmlElement info = dump.CreateElement("AnimCycleInfo");
					info.SetAttribute("name", cycle.GetAttribute("name"));
					if (cycle.HasAttribute("fps"))
						info.SetAttribute("fps", cycle.GetAttribute("fps"));
					list.AppendChild(info);
				}
				dump.Save(args[2]);
				Console.WriteLine("{0}: {1} anim cycle(s)", args[1], list.ChildNodes.Count);
				return 0;
			}
			catch (Exception e)
			{
				Console.WriteLine("{0}: {1}", args[1], e.Message);
				return 1;
			}
		}
	}
}
