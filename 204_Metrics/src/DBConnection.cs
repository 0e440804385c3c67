using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace Metrics
{
  /// <summary>
  /// Singleton class to provide unique access to a database connection
  /// </summary>
  public class DBConnection
  {
    //The following is an implementation of the "Initialization On Demand Holder" singleton pattern
    private class InternalInstance
    {
      /// <summary>
      /// The empty static constructor stops the type being marked beforefieldinit, so Instance is
      /// built on first access to DBConnection.Instance and not earlier.
      /// </summary>
      static InternalInstance() { }
      internal static readonly DBConnection Instance = new DBConnection();
    }

    public static DBConnection Instance
    {
      get { return InternalInstance.Instance; }
    }

    /// <summary>
    /// Stays null until CreateConnection runs; IsOpen checks for that before any query is sent.
    /// </summary>
    private SqlConnection connection;

    public string ConnectionString { get; set; }

    /// <summary>
    /// Creates a connection to the DB.
    /// </summary>
    public void CreateConnection()
    {
      // A bad connection string only shows a message box; the connection object is still replaced,
      // so callers must check IsOpen afterwards.
      try
      {
        connection = new SqlConnection(ConnectionString);
        connection.Open();
      }
      catch (System.Exception ex)
      {
        MessageBox.Show(ex.Message, "Invalid Connection String");
      }
    }

    /// <summary>
    /// Closes the connection to the DB.
    /// </summary>
    public void CloseConnection()
    {
      try
      {
        // Throws NullReferenceException if CreateConnection was never called, and that is shown as
        // a message box instead of propagating.
        connection.Close();
      }
      catch (System.Exception ex)
      {
        MessageBox.Show(ex.Message, "Something went wrong during closing of connection to the DB");
      }
    }

    /// <summary>
    /// Checks to see if the connection is open.
    /// </summary>
    /// <returns>True if connection is open</returns>
    public bool IsOpen()
    {
      if (connection == null)
        return false;

      ConnectionState state = connection.State;
      if (state == ConnectionState.Open)
        return true;

      return false;
    }

    /// <summary>
    /// Creates SQL command to run against the DB.
    /// </summary>
    /// <param name="cmdStr">SQL command to run with columns or rows seperated by a comma</param>
    public List<string> RunCommand(string cmdStr)
    {
      return RunCommand(cmdStr, new SqlParameter[0]);
    }

    /// <summary>
    /// Results are flattened row by row, so a query with N columns returns N strings per row;
    /// callers step through the list in strides of the column count.
    /// </summary>
    private List<string> RunCommand(string cmdStr, params SqlParameter[] parameters)
    {
      List<string> cmdResults = new List<string>();
      // An empty command returns a one-item list holding a message, which callers that read index
      // 0 will take as data.
      if (cmdStr == "")
      {
        cmdResults.Add("Command string was empty");
        return cmdResults;
      }

      SqlDataReader dataReader = null;
      SqlCommand cmd = new SqlCommand();

      //initialize cmd values
      cmd.Connection = connection;
      cmd.CommandText = cmdStr;
      cmd.Parameters.AddRange(parameters);

      //cmd is ready to go
      try
      {
        dataReader = cmd.ExecuteReader();

        while (dataReader.Read())
        {
          for (int index = 0; index < dataReader.FieldCount; ++index)
          {
            // DBNull becomes the empty string through ToString, so a missing description reads as ""
            // and not as null.
            cmdResults.Add(dataReader[index].ToString());
          }
        }
      }
      finally
      {
        // The reader is closed here even when Read throws, so the shared connection can run
        // another command.
        if (dataReader != null)
          dataReader.Close();
        cmd.Dispose();
      }
      return cmdResults;
    }

    /// <summary>
    /// Gets a list of table names from the database
    /// </summary>
    /// <returns>List of table names</returns>
    public List<string> GetTables()
    {
      if (IsOpen())
      {
        return RunCommand("SELECT name FROM sys.Tables");
      }

      MessageBox.Show("No connection to DB was established");
      return new List<string>();
    }

    /// <summary>
    /// Gets a list of columns from a specified table from the database
    /// </summary>
    /// <param name="table">Table to look for columns</param>
    /// <returns>List of columns</returns>
    public List<string> GetColumns(string table)
    {
      if (IsOpen())
      {
        string cmdStr = "SELECT column_name, data_type from information_schema.Columns WHERE table_name = @table";
        // Each column yields two entries, name then data type, e.g. ["Id","int","Name","varchar"]
        // for two columns.
        return RunCommand(cmdStr, new SqlParameter("@table", table ?? ""));
      }

      MessageBox.Show("No connection to DB was established");
      return new List<string>();
    }
    
    /// <summary>
    /// Gets a list of FieldDesc structures from a specified table from the database
    /// </summary>
    /// <param name="table">Table to get descriptions from</param>
    /// <returns>List of FieldDesc</returns>
    public List<FieldDesc> GetFieldDescList(string table)
    {
      // Unlike GetTables and GetColumns, this method does not check IsOpen first.
      List<FieldDesc> descList = new List<FieldDesc>();
      string cmdStr = "";
      cmdStr += " SELECT object_name(c.object_id) AS [Table Name], c.name AS [Column Name], ex.value AS Description";
      cmdStr += " FROM sys.columns as c ";
      // The LEFT JOIN keeps columns with no extended property, giving them an empty description; a
      // column with several extended properties yields several rows.
      cmdStr += "\tLEFT OUTER JOIN sys.extended_properties AS ex ON ex.major_id = c.object_id AND ex.minor_id = c.column_id";
      cmdStr += " WHERE (objectproperty(c.object_id, 'IsMsShipped') = 0) AND object_name(c.object_id) = @table"; 
      cmdStr += " ORDER BY [Table Name], c.column_id";
      List<string> cmdResults = RunCommand(cmdStr, new SqlParameter("@table", table ?? ""));

      // Steps by 3 because the query selects three columns; a count not divisible by 3 would index
      // past the end.
      for (int i = 0; i < cmdResults.Count; i+=3)
      {
        FieldDesc fieldDesc = new FieldDesc();
        fieldDesc.table = cmdResults[i];
        fieldDesc.column = cmdResults[i + 1];
        fieldDesc.desc = cmdResults[i + 2];

        descList.Add(fieldDesc);
      }

      return descList;
    }

    /// <summary>
    /// Gets the description for the column specified
    /// </summary>
    /// <param name="fieldDesc">List of field descriptions</param>
    /// <param name="column">Column to look for description</param>
    public string GetFieldDesc(List<FieldDesc> fieldDesc, string column)
    {
      // When no entry matches, the default struct is returned, so the result is null rather than
      // "".
      FieldDesc outDesc = new FieldDesc();
      foreach (FieldDesc entry in fieldDesc)
      {
        if (entry.column == column)
        {
          outDesc = entry;
          break;
        }
      }

      return outDesc.desc;
    }

    /// <summary>
    /// Gets the template description for the table specified.
    /// </summary>
    /// <param name="table">Table to get template from</param>
    /// <returns>Template string</returns>
    public string GetTemplate(string table)
    {
      string cmdStr = "";
      cmdStr += "SELECT value ";
      cmdStr += "FROM sys.extended_properties ";
      // Matches only the table-level property; OBJECT_ID returns NULL for an unknown table, giving
      // an empty result and so "".
      cmdStr += "WHERE major_id = OBJECT_ID(@table) AND name = 'Template'";

      List<string> templateInfo = RunCommand(cmdStr, new SqlParameter("@table", table ?? ""));

      if (templateInfo.Count > 0)
        return templateInfo[0];

      return "";
    }

    /// <summary>
    /// Adds template description for the table specified.
    /// </summary>
    /// <param name="table">Table to add template to</param>
    /// <param name="template">Template description to add to table</param>
    public void AddTemplate(string table, string template)
    {
      string cmdStr = "";
      // sp_addextendedproperty fails if a Template property already exists on the table, so
      // UpdateTemplate must be used then.
      cmdStr += "EXEC sys.sp_addextendedproperty @name=N'Template', ";
      cmdStr += "@value=@template , @level0type=N'SCHEMA', @level0name=N'dbo', @level1type=N'TABLE', ";
      cmdStr += "@level1name=@table";

      RunCommand(cmdStr, new SqlParameter("@template", template ?? ""), new SqlParameter("@table", table ?? ""));
    }

    /// <summary>
    /// Updates template description for the table specified.
    /// </summary>
    /// <param name="table">Table to update template description</param>
    /// <param name="template">Template description to update table with</param>
    public void UpdateTemplate(string table, string template)
    {
      string cmdStr = "";
      // sp_updateextendedproperty fails if no Template property exists yet, so AddTemplate must be
      // used first.
      cmdStr += "EXEC sys.sp_updateextendedproperty @name=N'Template', ";
      cmdStr += "@value=@template , @level0type=N'SCHEMA', @level0name=N'dbo', @level1type=N'TABLE', ";
      cmdStr += "@level1name=@table";

      RunCommand(cmdStr, new SqlParameter("@template", template ?? ""), new SqlParameter("@table", table ?? ""));
    }

    public bool UserHasReadPermission(string username)
    {
      if (!IsOpen())
        return false;

      string cmdStr = "";
      cmdStr += "SELECT ReadPermission ";
      cmdStr += "FROM UserPermissions ";
      cmdStr += "WHERE UserName = @username";

      List<string> userInfo = RunCommand(cmdStr, new SqlParameter("@username", username ?? ""));

      // A bit column reads back through ToString as "True" or "False"; an unknown user or a NULL
      // value gives false.
      if (userInfo.Count > 0 && userInfo[0] == "True")
        return true;

      return false;
    }

    public bool UserHasWritePermission(string username)
    {
      if (!IsOpen())
        return false;

      string cmdStr = "";
      cmdStr += "SELECT WritePermission ";
      cmdStr += "FROM UserPermissions ";
      cmdStr += "WHERE UserName = @username";

      List<string> userInfo = RunCommand(cmdStr, new SqlParameter("@username", username ?? ""));

      if (userInfo.Count > 0 && userInfo[0] == "True")
        return true;

      return false;
    }
  }
}
