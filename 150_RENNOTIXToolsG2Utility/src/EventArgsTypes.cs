using System;
using System.Diagnostics;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Tells which application option changed to which value.
	/// </summary>
	public class ApplicationOptionValueChangedEventArgs : EventArgs
	{
		public ApplicationOptionValueChangedEventArgs(string section, string name, string value)
		{
			Section = section;
			Name = name;
			Value = value;
		}

		public string Section { get; private set; }

		public string Name { get; private set; }

		public string Value { get; private set; }
	}

	/// <summary>
	/// A property of a PropertyBag whose value is being read or written; handlers get or set
	/// Value.
	/// </summary>
	public class PropertySpecEventArgs : EventArgs
	{
		public PropertySpecEventArgs(PropertySpec property, object value)
		{
			Property = property;
			Value = value;
		}

		public PropertySpec Property { get; private set; }

		public object Value { get; set; }
	}

	/// <summary>
	/// Describes a user operation that was pushed or popped.
	/// </summary>
	public class UserOperationDescription
	{
		public UserOperationDescription(string name, Origin origin)
		{
			Name = name;
			Origin = origin;
		}

		public string Name { get; private set; }

		public Origin Origin { get; private set; }

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// How a process was started: the program and its arguments.
	/// </summary>
	public class ProcessStartData
	{
		public ProcessStartData(string fileName, string arguments)
		{
			FileName = fileName;
			Arguments = arguments;
		}

		public string FileName { get; private set; }

		public string Arguments { get; private set; }

		public override string ToString()
		{
			return string.IsNullOrEmpty(Arguments) ? FileName : FileName + " " + Arguments;
		}
	}
}

namespace RENNOTIX.Tools.BudgetModel
{
	/// <summary>
	/// The kind of change of a table, the row it concerns (null for Reset), and the row versions
	/// that hold its values before and after the change (null where there is none: no old values
	/// on Add, no new ones on Remove).
	/// </summary>
	public class TableChangeEventArgs : EventArgs
	{
		public TableChangeEventArgs(TableChangeType changeType, System.Data.DataRow row, System.Data.DataRowVersion? oldVersion, System.Data.DataRowVersion? newVersion)
		{
			ChangeType = changeType;
			Row = row;
			OldVersion = oldVersion;
			NewVersion = newVersion;
		}

		public TableChangeType ChangeType { get; private set; }

		public System.Data.DataRow Row { get; private set; }

		public System.Data.DataRowVersion? OldVersion { get; private set; }

		public System.Data.DataRowVersion? NewVersion { get; private set; }
	}
}
