/*
 * Builds DataColumn objects for resource lists and turns internal field names into display
 * captions and group names. A static table is filled once, for each DataVersion value. It maps the
 * versioned form of each known field prefix to the versioned form of its caption. Names not in the
 * table are shown as they are. A column built from a MetricDescription takes its caption, group,
 * hidden flag and description from it. A column built from a bare field name gets its caption and
 * group from the name.
 */
namespace RENNOTIX.Base.Model.EngineResourceGraph {
  using System;
  using System.Collections.Generic;
  using System.Data;
  using G2Debug=RENNOTIX.Tools.Base.G2Debug;

  public static class DataColumnFactory {

    private static readonly Dictionary<string, string> captionMappings =
        new Dictionary<string, string>();

    static DataColumnFactory() {
      // The key and the caption go through the same GetVersionedFieldName call for each version,
      // so a versioned target-platform field maps to the caption with the same version decoration.
      var prefixes = new Dictionary<string, string> {
        {RuntimeResourceList.TARGET_PLATFORM, "Target platform"}
      };
      foreach (DataVersion version in Enum.GetValues(typeof(DataVersion))) {
        foreach (var mapping in prefixes) {
          captionMappings[DiffRuntimeResourceNode.GetVersionedFieldName(mapping.Key, version)] =
              DiffRuntimeResourceNode.GetVersionedFieldName(mapping.Value, version);
        }
      }
    }

    public static DataColumn CreateColumn(MetricDescription metricDescription) {
      var column = new DataColumn(metricDescription.Name, metricDescription.Type);
      RuntimeResourceList.SetColumnMetric(column, metricDescription);
      if (metricDescription.Hidden) {
        RuntimeResourceList.SetHidden(column, true);
      }
      column.Caption = metricDescription.DisplayName;
      // The description is set only when it is present, but the group name is always set, even
      // when it is null.
      if (metricDescription.Description != null) {
        RuntimeResourceList.SetColumnDescription(column, metricDescription.Description);
      }
      RuntimeResourceList.SetColumnGroupName(column, metricDescription.GroupName);
      return column;
    }

    public static DataColumn CreateColumn(string fieldName, Type type) {
      var column = new DataColumn(fieldName, type);
      RuntimeResourceList.SetColumnGroupName(column, GetGroupName(fieldName));
      column.Caption = GetColumnCaption(fieldName);
      return column;
    }

    /// <summary>
    /// Version and diff decorations are stripped first, so every variant of one field lands in the
    /// same group, captioned through the same table.
    /// </summary>
    public static string GetGroupName(string fieldName) {
      return GetColumnCaption(GetPlainFieldName(fieldName));
    }

    public static string GetPlainFieldName(string fieldName) {
      var namePart = DiffRuntimeResourceNode.GetNonVersionedFieldName(fieldName);
      return RuntimeResourceList.GetNonDiffFieldName(namePart);
    }

    /// <summary>
    /// When a name is not in the table, the field name itself becomes the caption.
    /// </summary>
    private static string GetColumnCaption(string fieldName) {
      string caption;
      if (captionMappings.TryGetValue(fieldName, out caption)) {
        return caption;
      }
      return fieldName;
    }
  }
}
