using System.Data.Odbc;

namespace RENNOTIX.ToolsBase.Model.StatisticsDB
{
    /// <summary>
    /// Used by DB.Insert(String,CreateParameters,DataCollection)
    /// </summary>
    /// <remarks><para>
    /// For each record, this method is called with a command object that
    /// already contains a prepared template of the query. The delegate adds
    /// the parameters with values specific to the record and then return.
    /// </para></remarks>
    public delegate void CreateParametersHandler(OdbcCommand command);

}
