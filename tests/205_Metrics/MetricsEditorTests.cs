using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Metrics;
using NUnit.Framework;
using SqlServerStandIn;

namespace Tests.Metrics
{
	// The editor reads bin/Metrics.config, which points at the SQL Server stand-in on 127.0.0.1:1433.
	[TestFixture, Timeout(120000)]
	public class MetricsEditorTests
	{
		/// <summary>
		/// Created in StartServer and disposed in StopServer for every test, so no test sees
		/// another's tables.
		/// </summary>
		SqlServer server;
		string dataFolder, previousDirectory;
		/// <summary>
		/// Server-level login with no catalog; ";Initial Catalog=Metrics" is appended for
		/// statements that must run inside the Metrics database.
		/// </summary>
		const string Login = "Data Source=127.0.0.1;User ID=test;Password=test";

		[SetUp]
		public void StartServer()
		{
			dataFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			// The port must match the address in the editor's config, since the editor connects
			// through that and not through Login.
			server = new SqlServer(1433, dataFolder);
			server.Start();
			// Runs without a catalog because the Metrics database does not exist yet.
			Run(Login, "CREATE DATABASE Metrics");
			// Statements run in order on one connection, so Kills exists before the extended
			// property is set on its Position column. The first test expects that description,
			// SVector3, back as Position's stat type, while the plain varchar and int columns come
			// back as ZString and int32.
			Run(Login + ";Initial Catalog=Metrics",
				"CREATE TABLE UserPermissions (UserName NVARCHAR(128), ReadPermission BIT, WritePermission BIT)",
				"CREATE TABLE Metadata (MetadataId varchar(50))",
				"CREATE TABLE Kills (MetadataId varchar(50), SessionID bigint, Weapon varchar, Position varchar, Damage int)",
				"EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'SVector3', @level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'Kills', @level2type=N'COLUMN',@level2name=N'Position'");
			// Relative file look-ups, such as the editor's config, now resolve in the test output
			// folder; StopServer restores the previous directory.
			previousDirectory = Environment.CurrentDirectory;
			Environment.CurrentDirectory = TestContext.CurrentContext.TestDirectory;
		}

		[TearDown]
		public void StopServer()
		{
			Environment.CurrentDirectory = previousDirectory;
			// Pooled connections left by the tests and the editor are dropped before the server
			// stops and its data folder is removed.
			SqlConnection.ClearAllPools();
			server.Dispose();
			Directory.Delete(dataFolder, true);
		}

		/// <summary>
		/// Opens one connection and executes each statement as a non-query in the given order; a
		/// failing statement throws and the rest are not run.
		/// </summary>
		static void Run(string connectionString, params string[] statements)
		{
			using (var connection = new SqlConnection(connectionString))
			{
				connection.Open();
				foreach (string sql in statements)
				{
					using (var command = new SqlCommand(sql, connection)) command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Inserts a UserPermissions row for the current Windows account with the given read flag
		/// and write permission 0. Tests call it before constructing the editor, whose lists are
		/// checked straight after construction.
		/// </summary>
		static void AllowReading(bool read)
		{
			using (var connection = new SqlConnection(Login + ";Initial Catalog=Metrics"))
			using (var command = new SqlCommand("INSERT INTO UserPermissions (UserName, ReadPermission, WritePermission) VALUES (@user, @read, 0)", connection))
			{
				connection.Open();
				command.Parameters.AddWithValue("@user", WindowsIdentity.GetCurrent().Name);
				command.Parameters.AddWithValue("@read", read);
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Reads an instance member by name whatever its visibility, trying a field first and a
		/// property second.
		/// </summary>
		static object Get(object target, string name)
		{
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			FieldInfo field = target.GetType().GetField(name, all);
			return field != null ? field.GetValue(target) : target.GetType().GetProperty(name, all).GetValue(target);
		}

		/// <summary>
		/// Of the three tables only Kills should be listed, with its stored template in the second
		/// column. Its stats should be Weapon, Position and Damage in table order, with MetadataId
		/// and SessionID left out.
		/// </summary>
		[Test]
		public void EditorListsTheMetricTablesWithTemplateAndStatTypes()
		{
			AllowReading(true);
			// Written through the editor's own back end, as a commit does.
			DBConnection.Instance.ConnectionString = Login + ";Initial Catalog=Metrics";
			// The template is stored before the editor is constructed, because the assertions run
			// straight after construction with no reload.
			DBConnection.Instance.CreateConnection();
			DBConnection.Instance.AddTemplate("Kills", "Spatial");
			DBConnection.Instance.CloseConnection();

			using (var editor = new MetricsEditor())
			{
				var view = (DataGridView)Get(editor, "MetricView");
				Assert.AreEqual(new[] { "Kills" }, view.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value).ToArray());
				Assert.AreEqual("Spatial", view.Rows[0].Cells[1].Value);

				// MetricList holds the metric objects behind the grid; index 0 is Kills.
				object metric = ((IList)Get(editor, "MetricList"))[0];
				var stats = ((IEnumerable)Get(metric, "StatList")).Cast<object>()
					.Select(s => Get(s, "Name") + ":" + Get(s, "DataType")).ToArray();
				Assert.AreEqual(new[] { "Weapon:ZString", "Position:SVector3", "Damage:int32" }, stats);
			}
		}

		/// <summary>
		/// Counts rows of sys.tables with exactly this name, so it is true after a create and false
		/// after a drop or rename away.
		/// </summary>
		static bool TableExists(string name)
		{
			using (var connection = new SqlConnection(Login + ";Initial Catalog=Metrics"))
			using (var command = new SqlCommand("SELECT COUNT(*) FROM sys.tables WHERE name = @name", connection))
			{
				connection.Open();
				command.Parameters.AddWithValue("@name", name);
				return Convert.ToInt64(command.ExecuteScalar()) > 0;
			}
		}

		/// <summary>
		/// Walks a new metric through the three commit commands on one open connection, checking
		/// the table after each: created as DefaultMetric_0, renamed to Shots, then dropped.
		/// </summary>
		[Test]
		public void MetricIsAddedRenamedAndRemovedByTheCommitCommands()
		{
			AllowReading(true);
			using (var editor = new MetricsEditor())
			{
				const BindingFlags all = BindingFlags.Instance | BindingFlags.NonPublic;
				Action<string, object> run = (name, argument) => editor.GetType().GetMethod(name, all).Invoke(editor, new[] { argument });
				// The handler takes a null sender; the new metric is appended at index 1, after
				// Kills.
				editor.GetType().GetMethod("AddMetricButton_Click", all).Invoke(editor, new object[] { null, EventArgs.Empty });
				object metric = ((IList)Get(editor, "MetricList"))[1];
				metric.GetType().GetProperty("Template").SetValue(metric, MetricTemplateManager.Instance.GetTemplate("Spatial"));
				// As the commit button does, on the editor's configured connection.
				DBConnection.Instance.ConnectionString = MetricsConfig.Instance.GetAppSetting("ConnectionString");
				DBConnection.Instance.CreateConnection();

				run("AddMetricToDatabase", metric);
				Assert.IsTrue(TableExists("DefaultMetric_0"));
				// OldName must hold the current table name, because the rename command receives
				// only the metric and reads the new name from Name.
				metric.GetType().GetProperty("OldName").SetValue(metric, "DefaultMetric_0");
				metric.GetType().GetProperty("Name").SetValue(metric, "Shots");
				run("ChangeMetricInDatabase", metric);
				Assert.IsTrue(TableExists("Shots") && !TableExists("DefaultMetric_0"));
				run("RemoveMetricFromDatabase", metric);
				Assert.IsFalse(TableExists("Shots"));
				DBConnection.Instance.CloseConnection();
			}
		}

		/// <summary>
		/// Adds two metrics, renames the first added one as a grid edit would, adds a third, and
		/// requires every name in MetricList, Kills included, to differ.
		/// </summary>
		[Test]
		public void AMetricAddedAfterARenameGetsANameOfItsOwn()
		{
			AllowReading(true);
			using (var editor = new MetricsEditor())
			{
				const BindingFlags all = BindingFlags.Instance | BindingFlags.NonPublic;
				Action add = () => editor.GetType().GetMethod("AddMetricButton_Click", all).Invoke(editor, new object[] { null, EventArgs.Empty });
				var metrics = (IList)Get(editor, "MetricList");
				add();
				add();
				// As a new name typed into the grid does.
				metrics[1].GetType().GetProperty("Name").SetValue(metrics[1], "Shots");
				// This add follows the rename, so the name it generates must not clash with any
				// name now in the list.
				add();

				CollectionAssert.AllItemsAreUnique(metrics.Cast<object>().Select(m => (string)Get(m, "Name")).ToArray());
			}
		}

		[Test]
		public void StatsOfACommittedMetricKeepTheirTypesAfterTheReload()
		{
			AllowReading(true);
			using (var editor = new MetricsEditor())
			{
				const BindingFlags all = BindingFlags.Instance | BindingFlags.NonPublic;
				editor.GetType().GetMethod("AddMetricButton_Click", all).Invoke(editor, new object[] { null, EventArgs.Empty });
				object metric = ((IList)Get(editor, "MetricList"))[1];
				// Stat is a private nested type of the editor; CreateInstance with nonPublic true
				// reaches its constructor.
				object stat = Activator.CreateInstance(editor.GetType().GetNestedType("Stat", BindingFlags.NonPublic), true);
				// Only the type is set; the name checked after the reload, DefaultStat, is the one
				// a new Stat starts with.
				stat.GetType().GetProperty("DataType").SetValue(stat, "int32");
				((IList)Get(metric, "StatList")).Add(stat);
				// As the commit button does: the commands on the configured connection, then the reload.
				DBConnection.Instance.ConnectionString = MetricsConfig.Instance.GetAppSetting("ConnectionString");
				DBConnection.Instance.CreateConnection();
				editor.GetType().GetMethod("AddMetricToDatabase", all).Invoke(editor, new[] { metric });
				DBConnection.Instance.CloseConnection();
				editor.GetType().GetMethod("LoadMetrics", all).Invoke(editor, null);

				// Single fails unless exactly one reloaded metric carries the generated name.
				object reloaded = ((IList)Get(editor, "MetricList")).Cast<object>().Single(m => (string)Get(m, "Name") == "DefaultMetric_0");
				CollectionAssert.Contains(((IEnumerable)Get(reloaded, "StatList")).Cast<object>()
					.Select(s => Get(s, "Name") + ":" + Get(s, "DataType")).ToArray(), "DefaultStat:int32");
			}
		}

		[Test]
		public void StatTypeChosenInTheGridsDropDownIsCommittedAndReloaded()
		{
			AllowReading(true);
			using (var editor = new MetricsEditor())
			{
				// The form is shown so the grid has a handle and BeginEdit can create its ComboBox
				// editing control.
				editor.Show();
				var view = (DataGridView)Get(editor, "StatView");
				// As a click on a stat's Type cell does: the cell becomes current and its edit begins.
				view.CurrentCell = view.Rows[2].Cells[1];
				// The current cell is row 2, Damage, the third stat of Kills, in column 1, its
				// Type.
				view.BeginEdit(true);
				((ComboBox)view.EditingControl).SelectedItem = "int64";
				// EndEdit commits the selection to the cell and on to the stat object that
				// ChangeStatInDatabase receives below.
				view.EndEdit();
				// As the commit button does for a changed stat, then the reload.
				const BindingFlags all = BindingFlags.Instance | BindingFlags.NonPublic;
				object metric = ((IList)Get(editor, "MetricList"))[0];
				DBConnection.Instance.ConnectionString = MetricsConfig.Instance.GetAppSetting("ConnectionString");
				DBConnection.Instance.CreateConnection();
				editor.GetType().GetMethod("ChangeStatInDatabase", all).Invoke(editor, new[] { metric, ((IList)Get(metric, "StatList"))[2] });
				DBConnection.Instance.CloseConnection();
				editor.GetType().GetMethod("LoadMetrics", all).Invoke(editor, null);

				object reloaded = ((IList)Get(editor, "MetricList"))[0];
				// Last takes the final stat, which the reload must still give as Damage.
				Assert.AreEqual("Damage:int64", ((IEnumerable)Get(reloaded, "StatList")).Cast<object>()
					.Select(s => Get(s, "Name") + ":" + Get(s, "DataType")).Last());
			}
		}

		/// <summary>
		/// Leaving the Type cell with Tab must keep the chosen value, raise no grid error and mark
		/// the edited row LightYellow.
		/// </summary>
		[Test]
		public void StatTypeChosenInTheGridsDropDownIsKeptWhenTheCellIsLeftWithTab()
		{
			AllowReading(true);
			// Mono hands a grid's error while the window closes to Application.ThreadException, which
			// without a handler ends the test run.
			var errors = new List<Exception>();
			ThreadExceptionEventHandler onError = (s, e) => errors.Add(e.Exception);
			Application.ThreadException += onError;
			try
			{
				using (var editor = new MetricsEditor())
				{
					editor.Show();
					var view = (DataGridView)Get(editor, "StatView");
					view.CurrentCell = view.Rows[0].Cells[1];
					view.BeginEdit(true);
					((ComboBox)view.EditingControl).SelectedItem = "int64";
					// Tab in the drop-down, handed on as the window's message loop does.
					Message tab = Message.Create(view.EditingControl.Handle, 0x100, (IntPtr)Keys.Tab, IntPtr.Zero);
					// PreProcessMessage gives the grid its chance to handle Tab as a key that
					// leaves the cell; DoEvents then runs the messages that queued.
					view.EditingControl.PreProcessMessage(ref tab);
					Application.DoEvents();

					CollectionAssert.IsEmpty(errors);
					Assert.AreEqual("int64", view.Rows[0].Cells[1].Value);
					Assert.AreEqual(Color.LightYellow, view.Rows[0].DefaultCellStyle.BackColor);
				}
			}
			finally
			{
				// Detached in finally so a failed assertion does not leave the handler attached
				// for later tests.
				Application.ThreadException -= onError;
			}
		}

		/// <summary>
		/// A row with ReadPermission false makes the editor list no metrics and report the missing
		/// access in its Output box.
		/// </summary>
		[Test]
		public void EditorWithoutReadPermissionListsNothing()
		{
			AllowReading(false);
			using (var editor = new MetricsEditor())
			{
				Assert.AreEqual(0, ((DataGridView)Get(editor, "MetricView")).Rows.Count);
				StringAssert.Contains("does not have read access", ((RichTextBox)Get(editor, "Output")).Text);
			}
		}
	}
}
