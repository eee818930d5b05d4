/*
 * Checks OracleDAL against the RALLATOR schema. The tests cover connecting by schema name, logging
 * to MESSAGES and ERRORS, nested commit and rollback, filling and paging, adapter updates, and
 * lookups of adapters and stored queries. Table recreates a table so that each test starts empty.
 * Insert binds IDs through adpSelect's select command. Count reads through a separate OracleDAL,
 * so it sees only committed rows. ItemsDAL derives a DAL with its own mapped adapter, and NewName
 * makes names unique to one run, so a search of a shared log finds only that run's lines.
 */
namespace RallaTor.DAL.Tests
{
	using System;
	using System.Data;
	using System.Data.OracleClient;
	using System.IO;
	using Xunit;

	/// <summary>
	/// A DAL derived as a program derives one: a public adapter whose table mapping names its table.
	/// </summary>
	public class ItemsDAL : OracleDAL
	{
		public OracleDataAdapter adpItems = new OracleDataAdapter();

		public ItemsDAL(string table)
		{
			this.adpItems.SelectCommand = this.Command("SELECT ID, NAME FROM " + table + " ORDER BY ID");
			// Each parameter takes its value from the row column named by SourceColumn when the
			// adapter updates. Insert and update bind ID and NAME, and delete binds ID alone.
			this.adpItems.InsertCommand = this.Command("INSERT INTO " + table + " (ID, NAME) VALUES (:ID, :NAME)", "ID", "NAME");
			this.adpItems.UpdateCommand = this.Command("UPDATE " + table + " SET NAME = :NAME WHERE ID = :ID", "ID", "NAME");
			this.adpItems.DeleteCommand = this.Command("DELETE FROM " + table + " WHERE ID = :ID", "ID");
			// FillDataSet is called with the source name "Table", and this mapping gives the
			// filled DataTable the real table's name. FindAdapter relies on this mapping, as
			// FindsTheAdapterThatMapsATable checks.
			this.adpItems.TableMappings.Add("Table", table);
			OracleDALTests.Table(this, table);
		}

		OracleCommand Command(string sql, params string[] columns)
		{
			OracleCommand command = new OracleCommand();
			command.Connection = this.cnn;
			command.CommandText = sql;
			foreach (string column in columns)
			{
				command.Parameters.Add(":" + column, OracleType.VarChar).SourceColumn = column;
			}
			return command;
		}

		public string Rows()
		{
			string rows = "";
			foreach (DataRow row in this.FillDataSet(new DataSet(), "Table", this.adpItems).Tables[0].Rows)
			{
				// Rows 1 "changed" and 3 "added" give "1=changed;3=added;". A NAME left null by
				// Insert prints as nothing, giving "1=;".
				rows += row["ID"] + "=" + row["NAME"] + ";";
			}
			return rows;
		}
	}

	public class OracleDALTests
	{
		internal static OracleDAL Table(OracleDAL dal, string table)
		{
			Assert.True(dal.Connect("RALLATOR"));
			dal.ExecuteNonQuery("CREATE OR REPLACE TABLE " + table + " (ID NUMBER(10) PRIMARY KEY, NAME VARCHAR2(20))");
			return dal;
		}

		static void Insert(OracleDAL dal, string table, int first, int last)
		{
			// Clearing the collection afterwards keeps :id from being carried into the statements
			// that follow.
			OracleParameter id = dal.adpSelect.SelectCommand.Parameters.Add(":id", OracleType.Number);
			for (int i = first; i <= last; i++)
			{
				id.Value = i;
				dal.ExecuteNonQuery("INSERT INTO " + table + " (ID) VALUES (:id)");
			}
			dal.adpSelect.SelectCommand.Parameters.Clear();
		}

		static long Count(string table)
		{
			// This DAL has its own connection, so rows inserted in another DAL's uncommitted
			// transaction don't count here. The transaction tests depend on this.
			OracleDAL other = new OracleDAL();
			other.Connect("RALLATOR");
			return Convert.ToInt64(other.ExecuteScalar("SELECT COUNT(*) FROM " + table));
		}

		internal static string Log(string name)
		{
			// FileShare.ReadWrite lets the log be read even while it is open for appending.
			using (StreamReader reader = new StreamReader(new FileStream(Path.Combine(OracleDAL.ExeLogDir, name + ".log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
			{
				return reader.ReadToEnd();
			}
		}

		internal static string NewName(string prefix)
		{
			// The "N" format gives 32 hex digits without hyphens. After a letter prefix, the
			// result is a plain SQL identifier that can serve as a column name or alias.
			return prefix + Guid.NewGuid().ToString("N");
		}

		[Fact]
		public void ConstructsFromAppConfigWithLogAndQueries()
		{
			OracleDAL dal = new OracleDAL();
			Assert.Equal("./", OracleDAL.ExeDir);
			Assert.Contains(@"Directorio dal Log: C:\LogPos\", Log("MESSAGES"));
			Assert.Equal("SELECT COUNT(1) FROM &TABLENAME&", dal.QueryMap["count"]);
		}

		[Fact]
		public void ConnectsByNameAndKeepsTheConnectionForUnknownNames()
		{
			OracleDAL dal = new OracleDAL();
			string designed = dal.Connection.ConnectionString;
			// An unknown schema name fails and leaves the connection string as it was.
			Assert.False(dal.Connect("NO_SUCH_SCHEMA"));
			Assert.Equal(designed, dal.ConnectionString("NO_SUCH_SCHEMA"));
			Assert.True(dal.Connect("RALLATOR"));
			Assert.Equal(dal.Connection.ConnectionString, dal.ConnectionString("RALLATOR"));
			Assert.NotEqual(designed, dal.ConnectionString("RALLATOR"));
		}

		[Fact]
		public void ExecutesAndCommitsLoggingUnlessHidden()
		{
			OracleDAL dal = Table(new OracleDAL(), "T_EXEC");
			Insert(dal, "T_EXEC", 1, 3);
			Assert.Equal(3L, Count("T_EXEC"));
			string shown = NewName("S"), hidden = NewName("H");
			// The alias carries the unique name into the SQL text, so the log search can tell
			// whether the statement was written. Passing true as the second argument keeps it out
			// of MESSAGES.
			Assert.Equal(1, Convert.ToInt32(dal.ExecuteScalar("SELECT 1 AS " + shown + " FROM DUAL")));
			Assert.Equal(1, Convert.ToInt32(dal.ExecuteScalar("SELECT 1 AS " + hidden + " FROM DUAL", true)));
			Assert.Contains(shown, Log("MESSAGES"));
			Assert.DoesNotContain(hidden, Log("MESSAGES"));
		}

		[Fact]
		public void BadSqlRollsBackLogsAndThrows()
		{
			OracleDAL dal = Table(new OracleDAL(), "T_BAD");
			string column = NewName("C");
			// Failed SQL surfaces as a plain Exception whose message names the bad column. That
			// message is written to MESSAGES, and the connection is closed again afterwards.
			Exception e = Assert.Throws<Exception>(delegate { dal.ExecuteNonQuery("INSERT INTO T_BAD (" + column + ") VALUES (1)"); });
			Assert.Contains(column, e.Message);
			Assert.Contains(e.Message, Log("MESSAGES"));
			Assert.Equal(ConnectionState.Closed, dal.Connection.State);
			Assert.Throws<Exception>(delegate { dal.ExecuteScalar("SELECT " + column + " FROM T_BAD", true); });
			Assert.Equal(ConnectionState.Closed, dal.Connection.State);
			string good = dal.Connection.ConnectionString;
			// Port 1 makes the open fail, which checks that a connection failure also surfaces as
			// an Exception.
			dal.Connection.ConnectionString = good.Replace("port=3307", "port=1");
			Assert.Throws<Exception>(delegate { dal.ExecuteNonQuery("INSERT INTO T_BAD (ID) VALUES (1)"); });
			dal.Connection.ConnectionString = good;
			dal.BeginTransaction();
			dal.ExecuteNonQuery("INSERT INTO T_BAD (ID) VALUES (1)");
			dal.Rollback();
			Assert.Equal(0L, Count("T_BAD"));
		}

		[Fact]
		public void OnlyTheOutermostTransactionCommitsOrRollsBack()
		{
			OracleDAL dal = Table(new OracleDAL(), "T_NEST");
			// Two levels are begun. The first Commit ends only the inner level, so Count still
			// sees 0. The outer Rollback then discards both rows. With a single level, Commit
			// makes the 2 rows visible.
			dal.BeginTransaction();
			dal.BeginTransaction();
			Insert(dal, "T_NEST", 1, 2);
			dal.Commit();
			Assert.Equal(0L, Count("T_NEST"));
			dal.Rollback();
			Assert.Equal(0L, Count("T_NEST"));
			dal.BeginTransaction();
			Insert(dal, "T_NEST", 1, 2);
			dal.Commit();
			Assert.Equal(2L, Count("T_NEST"));
		}

		[Fact]
		public void UpdatesInsertsAndDeletesInOneTransaction()
		{
			ItemsDAL dal = new ItemsDAL("T_UPDATE");
			Insert(dal, "T_UPDATE", 1, 2);
			DataSet ds = dal.FillDataSet(new DataSet(), "Table", dal.adpItems);
			ds.Tables[0].Rows[0]["NAME"] = "changed";
			ds.Tables[0].Rows[1].Delete();
			// The DataSet now holds one modified row, one deleted row and one added row, and all
			// three are sent in a single Update.
			ds.Tables[0].Rows.Add(3, "added");
			dal.Update(dal.adpItems, ref ds);
			Assert.Equal("1=changed;3=added;", dal.Rows());
		}

		[Fact]
		public void UpdateThatFailsPartWayLeavesNothingBehind()
		{
			ItemsDAL dal = new ItemsDAL("T_UPDATE_FAIL");
			Insert(dal, "T_UPDATE_FAIL", 1, 1);
			foreach (bool continueOnError in new bool[] { false, true })
			{
				DataSet ds = dal.FillDataSet(new DataSet(), "Table", dal.adpItems);
				ds.Tables[0].Rows[0]["NAME"] = "changed";
				// The added row 1 duplicates the existing primary key, so the third change fails
				// after the first two have run. In both modes, the NAME change and the insert of
				// row 2 are undone, leaving "1=;". With ContinueUpdateOnError, Update does not
				// throw, but the failed row's RowError is written to MESSAGES.
				ds.Tables[0].Rows.Add(2, "added");
				ds.Tables[0].Rows.Add(1, "duplicate");
				dal.adpItems.ContinueUpdateOnError = continueOnError;
				if (continueOnError)
				{
					dal.Update(dal.adpItems, ref ds);
					Assert.Contains(ds.Tables[0].Rows[2].RowError, Log("MESSAGES"));
				}
				else
				{
					Assert.Throws<Exception>(delegate { dal.Update(dal.adpItems, ref ds); });
				}
				Assert.Equal("1=;", dal.Rows());
				Assert.Equal(ConnectionState.Closed, dal.Connection.State);
			}
		}

		[Fact]
		public void FillsSwallowingOrThrowingErrors()
		{
			OracleDAL dal = Table(new OracleDAL(), "T_FILL");
			Insert(dal, "T_FILL", 1, 3);
			dal.SetSelectCommand("SELECT ID FROM T_FILL");
			Assert.Equal(3, dal.FillDataSet(new DataSet(), dal.SelectAdapter).Tables[0].Rows.Count);
			string missing = NewName("T");
			dal.SetSelectCommand("SELECT ID FROM " + missing);
			// Without a source table name, a failing fill gives a DataSet with no tables and
			// writes the error to ERRORS. The overload that takes "Table" throws instead.
			Assert.Equal(0, dal.FillDataSet(new DataSet(), dal.SelectAdapter).Tables.Count);
			Assert.Contains(missing, Log("ERRORS"));
			Assert.ThrowsAny<Exception>(delegate { dal.FillDataSet(new DataSet(), "Table", dal.SelectAdapter); });
		}

		[Fact]
		public void PagesThroughTheQueryMapTemplates()
		{
			OracleDAL dal = Table(new OracleDAL(), "T_PAGE");
			Insert(dal, "T_PAGE", 1, 30);
			string sql = dal.QueryMap["beginPaging"] + "SELECT ID FROM T_PAGE ORDER BY ID" + dal.QueryMap["endPaging"];
			// An empty string means the command was set. Positions 11 to 20 of 30 rows give
			// exactly 10 rows, with IDs 11 through 20.
			Assert.Equal("", dal.SetSelectCommand(sql, 11, 20));
			DataTable page = dal.FillDataSet(new DataSet(), dal.PagingAdapter).Tables[0];
			Assert.Equal(10, page.Rows.Count);
			// IDs come back from the NUMBER(10) column as decimals, hence 11m.
			Assert.Equal(11m, page.Rows[0]["ID"]);
			Assert.Equal(20m, page.Rows[9]["ID"]);
			// Positions 25 to 40 run past the 30 rows, so only IDs 25 to 30 come back, which is 6
			// rows.
			Assert.Equal("", dal.SetSelectCommand(sql, 25, 40, null, null, null));
			page = dal.FillDataSet(new DataSet(), dal.PagingAdapter).Tables[0];
			Assert.Equal(6, page.Rows.Count);
			Assert.Equal(25m, page.Rows[0]["ID"]);
		}

		[Fact]
		public void FindsTheAdapterThatMapsATable()
		{
			ItemsDAL dal = new ItemsDAL("T_ITEMS");
			Assert.Same(dal.adpItems, dal.FindAdapter("T_ITEMS"));
			Assert.Equal(dal.adpItems.SelectCommand.CommandText, dal.FindSelectCmdText("T_ITEMS"));
			Assert.Null(dal.FindAdapter("T_NONE"));
			Assert.Null(dal.FindSelectCmdText("T_NONE"));
		}

		[Fact]
		public void FindsTheStoredQueryOfThisDalsClass()
		{
			OracleDAL dal = Table(new OracleDAL(), "T_QUERY");
			string name = NewName("Q");
			OracleParameterCollection parameters = dal.adpSelect.SelectCommand.Parameters;
			// Queries are stored under a DAL class name, and this one matches dal.GetType().Name.
			parameters.Add(":dalModule", OracleType.VarChar).Value = "OracleDAL";
			parameters.Add(":queryName", OracleType.VarChar).Value = name;
			parameters.Add(":query", OracleType.VarChar).Value = "SELECT ID FROM T_QUERY";
			dal.ExecuteNonQuery("INSERT INTO CG_QUERIES (DALMODULE, QUERYNAME, QUERY) VALUES (:dalModule, :queryName, :query)");
			parameters.Clear();
			Assert.Equal("SELECT ID FROM T_QUERY", dal.FindQueryInDB(name));
			// An ItemsDAL looks under its own class name, so a query stored for OracleDAL is not
			// found and the lookup throws, as it does for a name that was never stored.
			Assert.ThrowsAny<Exception>(delegate { new ItemsDAL("T_QUERY").FindQueryInDB(name); });
			Assert.ThrowsAny<Exception>(delegate { dal.FindQueryInDB(NewName("Q")); });
		}
	}
}
