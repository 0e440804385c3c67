namespace RENNOTIX.ToolsBase.Model.StatisticsDB
{
    /// <summary>
    /// Used by DB.Insert(String,SetParameters,DataCollection) to aid in constructing parameter list.
    /// </summary>
    public interface IParamAccess
    {
        /// <summary>
        /// Parameters are read and written by name.
        /// </summary>
        object this[string paramName]{ set; get; }
    }
}
