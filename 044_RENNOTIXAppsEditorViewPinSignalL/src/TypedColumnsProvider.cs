/*
 * Builds table columns for items of type T from its public properties by reflection. Every method
 * walks the same filtered property list, so titles, names, width constraints and cell values line
 * up position by position.
 */
namespace RENNOTIX.Apps.Editor.View.PinSignalLogging
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;

	using RENNOTIX.Tools.G2Utility;
	using RENNOTIX.Tools.Base;
	using RENNOTIX.ToolsBase.Controls;

	/// <summary>
	/// Column provider for displaying the public properties of a type
	/// </summary>
	public sealed class TypedColumnsProvider<T> : IColumnsProvider
	{
		/// <inheritdoc/>
		public IEnumerable<string> GetColumnTitles()
		{
			foreach (PropertyInfo property in this.GetBrowsableTypeProperties())
			{
				yield return ReflectionUtils.GetDisplayName(property);
			}
		}

		/// <inheritdoc/>
		public IEnumerable<string> GetColumnNames()
		{
			foreach (PropertyInfo property in this.GetBrowsableTypeProperties())
			{
				yield return property.Name;
			}
		}

		/// <inheritdoc/>
		public IEnumerable<ColumnWidthConstraint> GetColumnWidthConstraints()
		{
			foreach (PropertyInfo property in this.GetBrowsableTypeProperties())
			{
				yield return new ColumnWidthConstraint(1, true);
			}
		}

		/// <inheritdoc/>
		public IEnumerable<string> GetColumns(Object item)
		{
			foreach (PropertyInfo property in this.GetBrowsableTypeProperties())
			{
				object value = property.GetValue(item, null);
				// A null property value shows as an empty cell.
				yield return value != null ? value.ToString() : string.Empty;
			}
		}

		IEnumerable<PropertyInfo> GetBrowsableTypeProperties()
		{
			// Indexers are excluded because GetValue with no index arguments cannot read them; a
			// property that fails this filter gets no column at all.
			return typeof(T).GetProperties().Where(property => property.IsBrowsable() && !property.IsIndexed());
		}

		/// <inheritdoc/>
		public void GetStyle(object item, IItemStyle style)
		{
		}
	}
}
