/*
 * Declares the data-access contract shared by OracleDAL and SqlServerDAL: nested transaction
 * calls, SQL execution, table-to-adapter lookup, select-command setup and a query map filled by
 * the OnLoadQueries event.
 */
namespace RallaTor.DAL
{
	using System.Data;
	using System.Collections;

	public interface IDAL
	{
		#region Transactions functions
		// transaction functions
		void BeginTransaction();
		void Commit();
		void Rollback();
		#endregion

		// update functions
		void Update(IDataAdapter adp, ref DataSet ds);

		int ExecuteNonQuery(string sql);
		object ExecuteScalar(string sql);
		/// <summary>
		/// In OracleDAL, passing true for hidden keeps the SQL text out of the log.
		/// </summary>
		object ExecuteScalar(string sql, bool hidden);

		event OnLoadQueriesEventHandler OnLoadQueries;

		Hashtable QueryMap { get; set; }	// SQL propertys

		bool Connect(string connName);
		string ConnectionString(string connName);

		IDbConnection Connection { get; }
		IDataAdapter SelectAdapter { get; }
		IDataAdapter PagingAdapter { get; }
		IDbCommand SingleCommand { get; }

		#region SQL functions
		string FindSelectCmdText(string pTableName);
		string FindQueryInDB(string pQueryName);
		string SetSelectCommand(string sql);
		/// <summary>
		/// startRecord and endRecord feed the :beginPaging and :endPaging parameters; OracleDAL
		/// returns an error message or an empty string.
		/// </summary>
		string SetSelectCommand(string sql, long startRecord, long endRecord);
		IDataAdapter FindAdapter(string pTableName);
		DataSet FillDataSet(DataSet ds, IDataAdapter adapter);
		DataSet FillDataSet(DataSet ds, string pTableName, IDataAdapter adapter);
		#endregion
	}
	
	public delegate void OnLoadQueriesEventHandler();

}
