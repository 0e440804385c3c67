/*
 * Carries one export option flag that callers set on the exporter.
 */
namespace RENNOTIX.Apps.Sweet.SweetDLL.Exporter
{

  public class ExcelScriptExporterOptions
  {
    public bool ExportOnlyOutOfDateLines { get; set; }
  }
}
