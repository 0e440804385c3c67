/*
 * Viewer settings: a LoadCondition that starts as SinceTraceSinkStart with counts 1000 and 30,
 * plus one flag.
 */
using System;
using RENNOTIX.Tools.G2Utility;
using System.Xml.Serialization;

namespace RENNOTIX.Tools.TraceViewer
{
	public sealed class TraceViewerSettings
	{
		LoadCondition loadCondition = new LoadCondition()
		{
			Type = LoadConditionType.SinceTraceSinkStart,
			LastNMessagesCount = 1000,
			LastNSecondsCount = 30
		};

		public LoadCondition LoadCondition
		{
			get { return loadCondition; }
			set { loadCondition = value; }
		}
		
		/// <summary>
		/// XmlSerializer writes this as an attribute, not an element; it defaults to false.
		/// </summary>
		[XmlAttribute]
		public bool ShowSignOnSignOffMessages { get; set; }
	}
}
