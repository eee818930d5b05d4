namespace RallaTor.DAL
{
	using System;
	using System.Data;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Data.OracleClient;
	using System.Collections;
	using RallaTor.Controls;
	using System.IO;
	using Microsoft.Win32;
	using System.Reflection;

	public class OracleDAL : System.Windows.Forms.UserControl, RallaTor.DAL.IDAL
	{
		public event OnLoadQueriesEventHandler OnLoadQueries;

		public static LLEventLog EventLog;
		public static string ExeDir;
		public static string ExeLogDir;

		public OracleConnection cnn;
		public OracleDataAdapter adpSelect;
		public OracleDataAdapter adpPagingSelect;
		Hashtable queryMap;

		// this data adapter is going to use when it is needed to select
		// a page of data without have to create a new one
		OracleCommand cmd;
		OracleCommand cmdPaging;
		OracleTransaction activeTrans;
		int transactionLevel;
		private System.ComponentModel.Container components;

		public string ConnectionString(string connName)
		{
			DataSet ds = new DataSet();
			// The settings file is read on every call; a missing name falls back to the current
			// connection string.
			ds.ReadXml(ExeDir + @"Esquemas.xml" );
			// Keying on Nombre makes Rows.Find work; duplicate names in the file make setting the
			// key throw.
			ds.Tables[0].PrimaryKey = new DataColumn[]{ds.Tables[0].Columns["Nombre"]};
			
			DataRow r = ds.Tables[0].Rows.Find(connName);

			if (r != null)
			{
				return r["Conexion"].ToString();
			}
			else
			{
				return this.cnn.ConnectionString;
			}

			
		}

		public OracleDAL()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Directory lookup order: app config, then registry, then the startup folder, each
			// ending with a backslash because file names are appended directly.
			ExeDir = GetDirByAppConfig();
			if (ExeDir == null || ExeDir == "")
			{
				ExeDir = GetDirByRegistry();
				if (ExeDir == null || ExeDir == "")
				{
					ExeDir = Application.StartupPath + @"\";
				}
			}
			ExeLogDir = @"C:\LogPos\";
			if (Directory.Exists(ExeLogDir))
			{
				EventLog = new LLEventLog(ExeLogDir);
				EventLog.WriteLog("MESSAGES", "Directorio dal Log: " + ExeLogDir);
			}
			else
			{
				Directory.CreateDirectory(ExeLogDir);
				EventLog = new LLEventLog(ExeLogDir);
				EventLog.WriteLog("MESSAGES", "Directorio dal Log: " + ExeLogDir);
			}

			// The handler is attached and raised at once so QueryMap is filled before the control
			// is used.
			OnLoadQueries += new OnLoadQueriesEventHandler(LoadQueries);
			OnLoadQueries();
		}

		private string GetDirByAppConfig()
		{
			try
			{
				return System.Configuration.ConfigurationSettings.AppSettings.Get("DalPath");
			}
			catch
			{
				return "";
			}
		}

		private string GetDirByRegistry()
		{
			try
			{
				return Registry.LocalMachine.OpenSubKey(@"Software\Telbefen").GetValue("DalPath", Application.StartupPath + @"\").ToString();
			}
			catch
			{
				return "";
			}
		}

		#region public properties

		public Hashtable QueryMap
		{
			get { return queryMap; }
			set { queryMap = value; }
		}

		public IDataAdapter PagingAdapter
		{
			get
			{
				return adpPagingSelect;
			}
		}

		public IDbCommand SingleCommand
		{
			get
			{
				return adpSelect.SelectCommand;
			}
		}

		public IDbConnection Connection
		{
			get
			{
				return cnn;
			}
		}

		#endregion

		public IDataAdapter SelectAdapter
		{
			get
			{
				return adpSelect;
			}
		}

		#region transaction functions
		public void BeginTransaction()
		{
			// State is a flag set, so the bit test opens the connection only when it is not
			// already open.
			if ((cnn.State & ConnectionState.Open) == 0)
			{
				// como el mecanismo de manejo de pool de conexiones de ORACLE es ingenuo
				// y solo reciclar la primera que encuentra eh intentado NO usar OPEN y CLOSE
				// Pero esto provoca un timeout porque en QA la conexión se cierra, mas aun
				// viendo que no se cierra cuando debiera, vease CLOSE

				// OJO NO PODEMOS ASUMIR SIEMPRE QUE ALGUIEN ME SERVIRA UNA CONEXION ABIERTA
				// DE HECHO LA PRIMERA VEZ TENGO QUE ACTIVARLE DE MANERA DIRECTA, AL MENOS
				// EN ESTA IMPLEMENTACION, PORQUE CAMBIAR LA LOGICA OCACIONARIA MUCHOS cnn.Open
				cnn.Open();
			}

			// Nesting counter: only the outermost call opens the transaction; inner calls just
			// raise the level, so every BeginTransaction must be paired with exactly one Commit or
			// Rollback.
			if (transactionLevel++ == 0 && activeTrans == null)
			{
				// si usamos begin transaction instead of use cnn.Transaction we can use
				// the IDbTransaction to use with all our IDbCommands otherwise we
				// must use a lot of parameters.
				// At the moment we must keep in mind that we are using an 
				// IsolationLevel.ReadCommited but it might be necessary
				// to change this, so if we do so is necessary to use a 
				// more especific way, not this way of make a trans

				 activeTrans = cnn.BeginTransaction();
			}
		}
		
		public void Commit()
		{
			// Only the call that brings the level back to zero commits and closes the connection;
			// inner commits do nothing, so work is persisted only when the outermost caller
			// commits.
			if (--transactionLevel == 0 && activeTrans != null)
			{
				// The connection is taken before Commit so it can still be closed once the
				// transaction object is finished.
				OracleConnection conn = activeTrans.Connection;
				activeTrans.Commit();
				
				if ((conn.State & ConnectionState.Open) != 0)
				{
					conn.Close();
				}

				activeTrans = null;
			}
		}
		
		public void Rollback()
		{
			// A rollback at an inner level only lowers the counter; the transaction is undone only
			// when the level returns to zero, so inner work stays pending until then. The level is
			// not lowered below zero, as when opening the connection or the commit itself failed.
			if (transactionLevel > 0)
			{
				transactionLevel--;
			}
			if (transactionLevel == 0 && activeTrans != null)
			{
				OracleConnection conn = activeTrans.Connection;
				activeTrans.Rollback();

				if ((conn.State & ConnectionState.Open) != 0)
				{
					conn.Close();
				}

				activeTrans = null;
			}
		}

		#endregion

		public void Update(IDataAdapter adp, ref DataSet ds)
		{
			OracleDataAdapter oraAdp = (OracleDataAdapter) adp;

			oraAdp.RowUpdating -= new OracleRowUpdatingEventHandler(oraAdp_RowUpdating);
			oraAdp.RowUpdating += new OracleRowUpdatingEventHandler(oraAdp_RowUpdating);
			
			oraAdp.RowUpdated -= new OracleRowUpdatedEventHandler(oraAdp_RowUpdated);
			oraAdp.RowUpdated += new OracleRowUpdatedEventHandler(oraAdp_RowUpdated);

			try 
			{
				BeginTransaction();

				if (oraAdp.DeleteCommand != null)
				{
					oraAdp.DeleteCommand.Transaction = activeTrans;
				}

				if (oraAdp.InsertCommand != null)
				{
					oraAdp.InsertCommand.Transaction = activeTrans;
				}

				if (oraAdp.UpdateCommand != null)
				{
					oraAdp.UpdateCommand.Transaction = activeTrans;
				}

				oraAdp.Update(ds);

				// Adapter row errors do not throw, so they are logged here and the whole batch is
				// rolled back.
				if (ds.HasErrors)
				{
					foreach (DataTable table in ds.Tables)
					{
						foreach (DataRow row in table.Rows)
						{
							if (row.HasErrors)
							{
								EventLog.WriteLog("MESSAGES", row.RowError);
							}
						}
					}
					Rollback();
				}
				else
				{
					Commit();
				}
			}
			catch (Exception e) 
			{
				// The rethrow keeps only the message; the original stack trace and exception type
				// are lost to callers.
				Rollback();
				EventLog.WriteLog("MESSAGES", e.Message);
				throw new Exception(e.Message);
			}
		}

		private void oraAdp_RowUpdated(object sender, OracleRowUpdatedEventArgs e)
		{
		}
		
		public int ExecuteNonQuery(string sql)
		{
			int affectedRows = 0;

			EventLog.WriteLog("MESSAGES", sql);

			try
			{
				BeginTransaction();
				this.SingleCommand.CommandText = sql;
				// SingleCommand is shared with the select adapter, so each call overwrites its
				// text and transaction.
				this.SingleCommand.Transaction = activeTrans;

				affectedRows = this.SingleCommand.ExecuteNonQuery();
				Commit();
			}
			catch (Exception e) 
			{
				Rollback();
				EventLog.WriteLog("MESSAGES", e.Message);
				throw new Exception(e.Message);
			}

			return affectedRows;
		}

		public object ExecuteScalar(string sql)
		{
			return ExecuteScalar(sql, false);
		}
		
		/// <summary>
		/// When hidden is true the SQL text is not logged, but errors still are.
		/// </summary>
		public object ExecuteScalar(string sql, bool hidden)
		{
			Object r = null;
				
			if (!hidden)
			{
				EventLog.WriteLog("MESSAGES", sql);
			}

			try
			{
				BeginTransaction();
				this.SingleCommand.CommandText = sql;
				this.SingleCommand.Transaction = activeTrans;

				r = this.SingleCommand.ExecuteScalar();
				Commit();
			}
			catch (Exception e) 
			{
				Rollback();
				EventLog.WriteLog("MESSAGES", e.Message);
				throw new Exception(e.Message);
			}

			return r;
		}

		public DataSet FillDataSet(DataSet ds, IDataAdapter adapter)
		{
			OracleDataAdapter adp = (OracleDataAdapter) adapter;		

			// Constraints are relaxed so a partial fill does not fail on keys or relations the
			// query does not satisfy.
			ds.EnforceConstraints = false;

			EventLog.WriteLog("MESSAGES", adp.SelectCommand.CommandText.ToString());
			try
			{
				adp.Fill(ds);
			}
			catch (Exception e)
			{
				// Fill errors are logged and swallowed; the caller gets the DataSet back possibly
				// empty or partial.
				EventLog.WriteLog(e);
			}
			
			return ds;
		}

		public DataSet FillDataSet(DataSet ds, string pTableName, IDataAdapter adapter)
		{
			OracleDataAdapter adp = (OracleDataAdapter) adapter;		

			ds.EnforceConstraints = false;

			EventLog.WriteLog("MESSAGES", adp.SelectCommand.CommandText.ToString());
			// Unlike the two-argument overload, this one lets Fill exceptions propagate.
			adp.Fill(ds, pTableName);

			return ds;
		}
		
		public string SetSelectCommand(string sql)
		{
			this.adpSelect.SelectCommand.CommandText = sql;
			return "";
		}

		public string SetSelectCommand(string sql, long startRecord, long endRecord)
		{
			try
			{
				this.adpPagingSelect.SelectCommand.CommandText = sql;
				// Parameter lookup by name throws if the names differ from those added at design
				// time; the catch turns that into the returned message, and "" means success.
				this.adpPagingSelect.SelectCommand.Parameters[":beginPaging"].Value = startRecord;
				this.adpPagingSelect.SelectCommand.Parameters[":endPaging"].Value = endRecord;
				this.adpPagingSelect.SelectCommand.Transaction = activeTrans;
			}
			catch (Exception e)
			{
				return e.Message;
			}
			return "";
		}

		public string SetSelectCommand(string sql, long startRecord, long endRecord, string rank, string rankFilter, string rankSort)
		{
			try
			{
				this.adpPagingSelect.SelectCommand.CommandText = sql;
				// The rank arguments are accepted but not used here; this overload behaves like
				// the three-argument one.
				this.adpPagingSelect.SelectCommand.Parameters[":beginPaging"].Value = startRecord;
				this.adpPagingSelect.SelectCommand.Parameters[":endPaging"].Value = endRecord;
				this.adpPagingSelect.SelectCommand.Transaction = activeTrans;
			}
			catch (Exception e)
			{
				return e.Message;
			}
			return "";
		}
		
		public virtual bool Connect(string connName)
		{
			DataSet ds = new DataSet();
			ds.ReadXml(ExeDir + @"Esquemas.xml");
			ds.Tables[0].PrimaryKey = new DataColumn[]{ds.Tables[0].Columns["Nombre"]};
			
			DataRow r = ds.Tables[0].Rows.Find(connName);

			if (r != null)
			{
				this.cnn.ConnectionString = r["Conexion"].ToString();
				return true;
			}
			else
			{
				return false;
			}
		}

		public virtual IDataAdapter FindAdapter(string pTableName)
		{
			// Only public fields are scanned, so adapters must be public fields to be found; the
			// first one mapping the table wins.
			foreach (FieldInfo fi in this.GetType().GetFields())
			{
				if (fi.FieldType.GetInterface("IDataAdapter") != null)
				{
					OracleDataAdapter adp = (OracleDataAdapter) fi.GetValue(this);
					try
					{
						// GetByDataSetTable throws when the table is not mapped, which is used to
						// skip to the next adapter.
						adp.TableMappings.GetByDataSetTable(pTableName); // to use an exception
						return adp;
					}
					catch (Exception e)
					{
						Console.WriteLine(e.Message);
					}
				}
			}
			
			return null;
		}

		public virtual string FindSelectCmdText(string pTableName)
		{
			foreach (FieldInfo fi in this.GetType().GetFields())
			{
				if (fi.FieldType.GetInterface("IDataAdapter") != null)
				{
					OracleDataAdapter adp = (OracleDataAdapter) fi.GetValue(this);
					try
					{
						adp.TableMappings.GetByDataSetTable(pTableName); // to use an exception
						return adp.SelectCommand.CommandText;
					}
					catch (Exception e)
					{
						Console.WriteLine(e.Message);
					}
				}
			}

			return null;
		}

		public string FindQueryInDB(string pQueryName)
		{
			DataSet ds = new DataSet();

			this.SetSelectCommand("SELECT QUERY FROM CG_QUERIES WHERE DALMODULE = :dalModule AND QUERYNAME = :queryName");
			this.adpSelect.SelectCommand.Parameters.Add(":dalModule", OracleType.VarChar).Value = this.GetType().Name;
			// A null name is sent as DBNull, which matches no row.
			this.adpSelect.SelectCommand.Parameters.Add(":queryName", OracleType.VarChar).Value = (object) pQueryName ?? DBNull.Value;
			this.FillDataSet(ds, this.SelectAdapter);
			// Parameters are cleared so the shared select command is reusable; if Fill threw they
			// would remain.
			this.adpSelect.SelectCommand.Parameters.Clear();
			
			// Takes the first row; throws when no stored query matches.
			return ds.Tables[0].Rows[0]["QUERY"].ToString();
		}

		/// <summary>
		/// Fills the QueryMap (a hashtable that holds queries) with the paging and counting queries.
		/// </summary>
		private void LoadQueries()
		{
			this.QueryMap = new Hashtable();

			// beginPaging and endPaging wrap a query so rows numbered beginPaging..endPaging are
			// returned, e.g. 11 and 20 give the second page of ten.
			this.QueryMap.Add("beginPaging", "SELECT * FROM (" +
				"\tSELECT x.*, ROWNUM tupla FROM (");
			this.QueryMap.Add("endPaging", ") x" +
				"\tWHERE ROWNUM <= :endPaging ) y WHERE tupla >= :beginPaging");
			this.QueryMap.Add("count", "SELECT COUNT(1) FROM &TABLENAME&");
			// Placeholders: {0} inner query, {1} last row number, {2} first row number.
			this.QueryMap.Add("PageCmd", "select yo.* from (select xo.*, rownum tupla from ({0}) xo where rownum <= {1}) yo where tupla >= {2} ");
			this.QueryMap.Add("RankCmd", "select * from ({0}) {1}");
			this.QueryMap.Add("SelectRankCmd", "select zo.* from ({0}) zo where (1 = 1) {1} {2}");
			this.QueryMap.Add("TotCmd", "select {0} from ({1}) xo");			
			this.QueryMap.Add("TotCount", "select count(1) from ({0}) xo");
		}

		#region Component Designer generated code
		
		// Este método no debe ser modificado,
		// pues a partir de él se escribe la conexión
		// a la fuente de datos ORACLE.

		#region initialize components
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.cmd = new OracleCommand();
			this.cnn = new OracleConnection();
			this.adpSelect = new OracleDataAdapter();
			this.adpPagingSelect = new OracleDataAdapter();
			this.cmdPaging = new OracleCommand();
			// 
			// cmd
			// 
			this.cmd.Connection = this.cnn;
			// 
			// cnn
			// 
			this.cnn.ConnectionString = "user id=app_user;password=<password>;data source=dbhost.example;pooling=true;Min Pool Size=10;Connection Lifetime=120;";

			this.adpSelect.SelectCommand = this.cmd;
			// 
			// cmdPaging
			// 
			this.adpPagingSelect.SelectCommand = this.cmdPaging;
			this.cmdPaging.Connection = this.cnn;
			this.cmdPaging.Parameters.Add(new OracleParameter(":BeginPaging", OracleType.Number));
			this.cmdPaging.Parameters.Add(new OracleParameter(":EndPaging", OracleType.Number));
			// 
			// OracleDAL
			// 
			this.Name = "OracleDAL";
			this.Size = new System.Drawing.Size(32, 32);
		}
		#endregion


		#endregion
		
		private void oraAdp_RowUpdating(object sender, OracleRowUpdatingEventArgs e)
		{
		}
	}
}
