/*
 * Describes the trace viewer's list columns and turns a TraceMessage into row text and style.
 * columnDefinitions fixes the order, titles, names and width constraints of thirteen columns.
 * GetColumns returns one string per column in that same order, so the two must be changed
 * together.
 */
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.TraceViewer
{
	internal sealed class TraceMessageColumnsProvider : IColumnsProvider
	{
		/// <summary>
		/// The order here is the display order and must line up entry by entry with the array built
		/// in GetColumns.
		/// </summary>
		private static readonly ColumnDefinition[] columnDefinitions = {
			new ColumnDefinition(
				"ID",
				"ID",
				new ColumnWidthConstraint("12345")),
			new ColumnDefinition(
				"Date",
				"TimeStampDate",
				new ColumnWidthConstraint("0000-00-00")),
			new ColumnDefinition(
				"Time",
				"TimeStampTime",
				new ColumnWidthConstraint("00:00:00.000")),
			new ColumnDefinition(
				"Host",
				"HostName",
				new ColumnWidthConstraint("foobar.example")),
			new ColumnDefinition(
				"Platform",
				"PlatformName",
				new ColumnWidthConstraint("Xbox")),
			new ColumnDefinition(
				"Parent process",
				"ParentProcess",
				new ColumnWidthConstraint("resourceserver.exe (0000)")),
			new ColumnDefinition(
				"Process",
				"Process",
				new ColumnWidthConstraint("resourceserver.exe (0000)")),
			new ColumnDefinition(
				"File",
				"FileName",
				new ColumnWidthConstraint("./internal/foobar/goozoo.cpp")),
			new ColumnDefinition(
				"Line",
				"Line",
				new ColumnWidthConstraint("0000")),
			new ColumnDefinition(
				"Channel",
				"Channel",
				new ColumnWidthConstraint("TCPPacketReceiver")),
			new ColumnDefinition(
				"Board",
				"BoardID",
				new ColumnWidthConstraint("000")),
			new ColumnDefinition(
				"Body",
				"ShortBody",
				new ColumnWidthConstraint(1, true, ColumnWidthMutability.Preferred)),
			new ColumnDefinition(
				"Command",
				"Command",
				new ColumnWidthConstraint("clear")),
		};

		/// <summary>
		/// Holds one column's header title, the name returned by GetColumnNames, and its width
		/// constraint.
		/// </summary>
		private sealed class ColumnDefinition
		{
			public readonly string title;
			public readonly string name;
			public readonly ColumnWidthConstraint columnWidthConstraint;

			public ColumnDefinition(string title, string name, ColumnWidthConstraint columnWidthConstraint)
			{
				this.title = title;
				this.name = name;
				this.columnWidthConstraint = columnWidthConstraint;
			}
		}

		public IEnumerable<string> GetColumnTitles()
		{
			return columnDefinitions.Select(def => def.title);
		}

		public IEnumerable<string> GetColumnNames()
		{
			return columnDefinitions.Select(def => def.name);
		}

		public IEnumerable<ColumnWidthConstraint> GetColumnWidthConstraints()
		{
			return columnDefinitions.Select(def => def.columnWidthConstraint);
		}

		public IEnumerable<string> GetColumns(object item)
		{
			// The cast assumes every item is a TraceMessage; any other type throws
			// InvalidCastException.
			TraceMessage message = (TraceMessage)item;
			// Timestamps are converted to local time before formatting, then split into a
			// yyyy-MM-dd date and an HH:mm:ss.fff time. BoardID is written as eight uppercase hex
			// digits, so 255 becomes 000000FF.
			return new[] {
				message.ID.ToString(),
				message.TimeStamp.ToLocalTime().ToString("yyyy-MM-dd"),
				message.TimeStamp.ToLocalTime().ToString("HH:mm:ss.fff"),
				message.HostName,
				message.PlatformName,
				"",
				string.Format("{0} ({1})", message.ProcessName, message.ProcessID),
				message.FileName,
				message.Line.ToString(),
				message.Channel,
				message.BoardID.ToString("X8"),
				message.ShortBody,
				message.Command,
			};
		}

		public void GetStyle(object item, IItemStyle style)
		{
			TraceMessage message = (TraceMessage)item;
			// The image key is the level's enum name. Only Error changes the text colour, to dark
			// red; other levels leave ForeColor untouched.
			style.ImageKey = message.Level.ToString();
			if (message.Level == TraceMessage.TraceLevel.Error)
			{
				style.ForeColor = Color.DarkRed;
			}
		}
	}
}
