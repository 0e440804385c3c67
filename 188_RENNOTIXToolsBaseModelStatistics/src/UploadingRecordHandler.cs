namespace RENNOTIX.ToolsBase.Model.StatisticsDB
{
    /// <summary>
    /// Called when the record in a recordset is uploaded (synonym or insert).
    /// </summary>
    /// <param name="recordIndex">zero-based index of record in recordset</param>
    public delegate void UploadingRecordHandler(int recordIndex);
}
