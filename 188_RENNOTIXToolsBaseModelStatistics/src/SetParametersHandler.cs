namespace RENNOTIX.ToolsBase.Model.StatisticsDB
{
    /// <summary>
    /// Used to assign individual parameters. 'source' should be
    /// cast to the record type and an assignment made to one or more
    /// parameters. Repeat for each record.
    /// </summary>
    public delegate void SetParametersHandler<T>(IParamAccess parameters, T source);
}
