/*
 * Implements IDAL as a stub: apart from the QueryMap property, every member returns null, zero or
 * false, or does nothing. The only state set is the query map, which the constructor builds by
 * raising OnLoadQueries with LoadQueries subscribed, leaving a single count entry.
 */
namespace RallaTor.DAL
{
	using System.Data;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Collections;

	public class SqlServerDAL : System.Windows.Forms.UserControl, IDAL
	{
		private System.ComponentModel.Container components;
		public event OnLoadQueriesEventHandler OnLoadQueries;
		Hashtable queryMap;

		public string ConnectionString(string connName)
		{
			return null;
		}

		public SqlServerDAL()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			OnLoadQueries += new OnLoadQueriesEventHandler(LoadQueries);
			// The event is raised right after subscribing, so LoadQueries runs before the
			// constructor returns and QueryMap is set afterwards unless a caller replaces it.
			OnLoadQueries();
		}

		/// <summary>
		/// Fills the QueryMap (a hashtable that holds queries) with the counting query.
		/// </summary>
		private void LoadQueries()
		{
			// A fresh table on each call keeps a second raise of the event from throwing on the
			// duplicate count key, though it discards any entries added in between.
			this.QueryMap = new Hashtable();

			this.QueryMap.Add("count", "SELECT COUNT(1) FROM &TABLENAME&");
		}

		#region Component Designer generated code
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
		
		private void InitializeComponent()
		{
			// 
			// SqlServerDAL
			// 
			this.Name = "SqlServerDAL";
			this.Size = new System.Drawing.Size(24, 24);
		}
		#endregion

		public void BeginTransaction()
		{
		}
		
		public void Commit()
		{
		}
		
		public void Rollback()
		{
		}

		public void Update(IDataAdapter adp, ref DataSet ds)
		{
		}
		
		public int ExecuteNonQuery(string sql)
		{
			// Returns 0 affected rows without running sql.
			return 0;
		}

		public object ExecuteScalar(string sql)
		{
			return null;
		}
		public Hashtable QueryMap
		{
			get { return queryMap; }
			set { queryMap = value; }
		}

		public bool Connect(string connName)
		{
			return false;
		}

		public IDbConnection Connection
		{
			get
			{
				return null;
			}
		}

		public IDataAdapter SelectAdapter
		{
			get
			{
				return null;
			}
		}

		public IDataAdapter PagingAdapter
		{
			get
			{
				return null;
			}
		}

		public IDbCommand SingleCommand
		{
			get
			{
				return null;
			}
		}

		public string FindSelectCmdText(string pTableName)
		{
			return null;
		}

		public string SetSelectCommand(string sql)
		{
			return null;
		}

		/// <summary>
		/// Explicit implementations such as this one are reachable only through an IDAL reference,
		/// not through a SqlServerDAL variable.
		/// </summary>
		string IDAL.SetSelectCommand(string sql, long startRecord, long endRecord)
		{
			return null;
		}

		public IDataAdapter FindAdapter(string pTableName)
		{
			return null;
		}

		public DataSet FillDataSet(DataSet ds, string pTableName, IDataAdapter adapter)
		{
			return null;
		}

		object IDAL.ExecuteScalar(string sql, bool hidden)
		{
			return null;
		}

		DataSet IDAL.FillDataSet(DataSet ds, IDataAdapter adapter)
		{
			return null;
		}

		public string FindQueryInDB(string pQueryName)
		{
			return null;
		}
	}
}
