// Stand-in for Oracle's System.Data.OracleClient, whose native client can't be had here: only the types
// and members that OracleDAL calls, each on its System.Data.Common base, handing every call on to
// MySqlConnector and the MariaDB server in its Oracle mode that stubs/start-server.sh starts.
namespace System.Data.OracleClient
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using System.Text.RegularExpressions;
	using MySqlConnector;

	/// <summary>
	/// Only Number and VarChar exist here, while the Oracle client's OracleType has many more
	/// members.
	/// </summary>
	public enum OracleType
	{
		Number,
		VarChar
	}

	public class OracleConnection : DbConnection
	{
		internal MySqlConnection inner = new MySqlConnection();
		string connectionString = "";

		public override string ConnectionString { get { return this.connectionString; } set { this.connectionString = value; } }

		public override string Database { get { return this.inner.Database; } }
		public override string DataSource { get { return this.inner.DataSource; } }
		public override string ServerVersion { get { return this.inner.ServerVersion; } }
		public override ConnectionState State { get { return this.inner.State; } }

		public override void Open()
		{
			// A command runs in its connection's open transaction, as in an Oracle session.
			MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(this.connectionString);
			builder.IgnoreCommandTransaction = true;
			this.inner.ConnectionString = builder.ConnectionString;
			this.inner.Open();
		}

		public override void Close()
		{
			this.inner.Close();
		}

		public override void ChangeDatabase(string databaseName)
		{
			this.inner.ChangeDatabase(databaseName);
		}

		public new OracleTransaction BeginTransaction()
		{
			return (OracleTransaction) this.BeginDbTransaction(IsolationLevel.Unspecified);
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return new OracleTransaction(this, this.inner.BeginTransaction(isolationLevel));
		}

		protected override DbCommand CreateDbCommand()
		{
			OracleCommand command = new OracleCommand();
			command.Connection = this;
			return command;
		}
	}

	public class OracleTransaction : DbTransaction
	{
		OracleConnection connection;
		MySqlTransaction inner;

		internal OracleTransaction(OracleConnection connection, MySqlTransaction inner)
		{
			this.connection = connection;
			this.inner = inner;
		}

		/// <summary>
		/// Null once the transaction is committed or rolled back.
		/// </summary>
		public new OracleConnection Connection { get { return this.connection; } }
		protected override DbConnection DbConnection { get { return this.connection; } }
		public override IsolationLevel IsolationLevel { get { return this.inner.IsolationLevel; } }

		public override void Commit()
		{
			this.inner.Commit();
			this.connection = null;
		}

		public override void Rollback()
		{
			this.inner.Rollback();
			this.connection = null;
		}
	}

	public class OracleCommand : DbCommand
	{
		OracleConnection connection;
		OracleTransaction transaction;
		OracleParameterCollection parameters = new OracleParameterCollection();
		string commandText = "";
		int commandTimeout = 30;
		CommandType commandType = CommandType.Text;
		bool designTimeVisible = true;
		UpdateRowSource updatedRowSource = UpdateRowSource.None;

		public override string CommandText { get { return this.commandText; } set { this.commandText = value; } }
		public override int CommandTimeout { get { return this.commandTimeout; } set { this.commandTimeout = value; } }
		public override CommandType CommandType { get { return this.commandType; } set { this.commandType = value; } }
		public override bool DesignTimeVisible { get { return this.designTimeVisible; } set { this.designTimeVisible = value; } }
		public override UpdateRowSource UpdatedRowSource { get { return this.updatedRowSource; } set { this.updatedRowSource = value; } }
		public new OracleConnection Connection { get { return this.connection; } set { this.connection = value; } }
		protected override DbConnection DbConnection { get { return this.connection; } set { this.connection = (OracleConnection) value; } }
		public new OracleTransaction Transaction { get { return this.transaction; } set { this.transaction = value; } }
		protected override DbTransaction DbTransaction { get { return this.transaction; } set { this.transaction = (OracleTransaction) value; } }

		public new OracleParameterCollection Parameters { get { return this.parameters; } }
		protected override DbParameterCollection DbParameterCollection { get { return this.parameters; } }

		public override void Cancel()
		{
			// This always throws here, whereas the Oracle client's Cancel tries to stop a running
			// command.
			throw new NotSupportedException();
		}

		public override void Prepare()
		{
		}

		protected override DbParameter CreateDbParameter()
		{
			return new OracleParameter();
		}

		public override int ExecuteNonQuery()
		{
			return this.CreateInner().ExecuteNonQuery();
		}

		public override object ExecuteScalar()
		{
			return this.CreateInner().ExecuteScalar();
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return this.CreateInner().ExecuteReader(behavior);
		}

		/// <summary>
		/// The command as MySqlConnector runs it: each :name that names a parameter, whatever its case,
		/// becomes @p and the parameter's index. The server runs it in the connection's open transaction.
		/// </summary>
		MySqlCommand CreateInner()
		{
			MySqlCommand command = new MySqlCommand(Regex.Replace(this.commandText, @":\w+", new MatchEvaluator(this.Placeholder)), this.connection.inner);
			command.CommandTimeout = this.commandTimeout;
			command.CommandType = this.commandType;
			for (int i = 0; i < this.parameters.Count; i++)
			{
				// Only each parameter's Value is passed, and always as an input. Direction, DbType
				// and Size are never used, so unlike the Oracle client, no output or return value
				// ever comes back into a parameter.
				command.Parameters.AddWithValue("@p" + i, this.parameters[i].Value);
			}
			return command;
		}

		string Placeholder(Match match)
		{
			int index = this.parameters.IndexOf(match.Value);
			return index < 0 ? match.Value : "@p" + index;
		}
	}

	public class OracleParameter : DbParameter
	{
		string parameterName = "";
		object value;
		DbType dbType = DbType.AnsiString;
		ParameterDirection direction = ParameterDirection.Input;
		DataRowVersion sourceVersion = DataRowVersion.Current;
		string sourceColumn = "";
		bool sourceColumnNullMapping;
		bool isNullable;
		int size;

		public OracleParameter()
		{
		}

		public OracleParameter(string name, OracleType oracleType)
		{
			this.parameterName = name;
			this.dbType = oracleType == OracleType.Number ? DbType.Decimal : DbType.AnsiString;
		}

		public override string ParameterName { get { return this.parameterName; } set { this.parameterName = value; } }
		public override object Value { get { return this.value; } set { this.value = value; } }
		public override DbType DbType { get { return this.dbType; } set { this.dbType = value; } }
		public override ParameterDirection Direction { get { return this.direction; } set { this.direction = value; } }
		public override DataRowVersion SourceVersion { get { return this.sourceVersion; } set { this.sourceVersion = value; } }
		public override string SourceColumn { get { return this.sourceColumn; } set { this.sourceColumn = value; } }
		public override bool SourceColumnNullMapping { get { return this.sourceColumnNullMapping; } set { this.sourceColumnNullMapping = value; } }
		public override bool IsNullable { get { return this.isNullable; } set { this.isNullable = value; } }
		public override int Size { get { return this.size; } set { this.size = value; } }

		public override void ResetDbType()
		{
			this.dbType = DbType.AnsiString;
		}
	}

	public class OracleParameterCollection : DbParameterCollection
	{
		List<OracleParameter> items = new List<OracleParameter>();

		public OracleParameter Add(OracleParameter value)
		{
			this.items.Add(value);
			return value;
		}

		public OracleParameter Add(string parameterName, OracleType oracleType)
		{
			return this.Add(new OracleParameter(parameterName, oracleType));
		}

		public override int Count { get { return this.items.Count; } }
		public override object SyncRoot { get { return ((ICollection) this.items).SyncRoot; } }

		public override int Add(object value)
		{
			this.items.Add((OracleParameter) value);
			return this.items.Count - 1;
		}

		public override void AddRange(Array values)
		{
			foreach (object value in values)
			{
				this.Add(value);
			}
		}

		public override void Clear()
		{
			this.items.Clear();
		}

		public override bool Contains(object value)
		{
			return this.IndexOf(value) >= 0;
		}

		public override bool Contains(string parameterName)
		{
			return this.IndexOf(parameterName) >= 0;
		}

		public override void CopyTo(Array array, int index)
		{
			((ICollection) this.items).CopyTo(array, index);
		}

		public override IEnumerator GetEnumerator()
		{
			return this.items.GetEnumerator();
		}

		public override int IndexOf(object value)
		{
			return this.items.IndexOf(value as OracleParameter);
		}

		/// <summary>
		/// Names are compared ignoring case, as Oracle's client does.
		/// </summary>
		public override int IndexOf(string parameterName)
		{
			return this.items.FindIndex(delegate(OracleParameter p) { return string.Compare(p.ParameterName, parameterName, true) == 0; });
		}

		public override void Insert(int index, object value)
		{
			this.items.Insert(index, (OracleParameter) value);
		}

		public override void Remove(object value)
		{
			this.items.Remove((OracleParameter) value);
		}

		public override void RemoveAt(int index)
		{
			this.items.RemoveAt(index);
		}

		public override void RemoveAt(string parameterName)
		{
			this.items.RemoveAt(this.IndexOfName(parameterName));
		}

		protected override DbParameter GetParameter(int index)
		{
			return this.items[index];
		}

		protected override DbParameter GetParameter(string parameterName)
		{
			return this.items[this.IndexOfName(parameterName)];
		}

		protected override void SetParameter(int index, DbParameter value)
		{
			this.items[index] = (OracleParameter) value;
		}

		protected override void SetParameter(string parameterName, DbParameter value)
		{
			this.items[this.IndexOfName(parameterName)] = (OracleParameter) value;
		}

		int IndexOfName(string parameterName)
		{
			int index = this.IndexOf(parameterName);
			if (index < 0)
			{
				throw new IndexOutOfRangeException("No parameter named " + parameterName + " in the collection.");
			}
			return index;
		}
	}

	public delegate void OracleRowUpdatingEventHandler(object sender, OracleRowUpdatingEventArgs e);
	public delegate void OracleRowUpdatedEventHandler(object sender, OracleRowUpdatedEventArgs e);

	public class OracleRowUpdatingEventArgs : RowUpdatingEventArgs
	{
		public OracleRowUpdatingEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
			: base(row, command, statementType, tableMapping)
		{
		}
	}

	public class OracleRowUpdatedEventArgs : RowUpdatedEventArgs
	{
		public OracleRowUpdatedEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
			: base(row, command, statementType, tableMapping)
		{
		}
	}

	public class OracleDataAdapter : DbDataAdapter
	{
		public event OracleRowUpdatingEventHandler RowUpdating;
		public event OracleRowUpdatedEventHandler RowUpdated;

		public new OracleCommand SelectCommand { get { return (OracleCommand) base.SelectCommand; } set { base.SelectCommand = value; } }
		public new OracleCommand InsertCommand { get { return (OracleCommand) base.InsertCommand; } set { base.InsertCommand = value; } }
		public new OracleCommand UpdateCommand { get { return (OracleCommand) base.UpdateCommand; } set { base.UpdateCommand = value; } }
		public new OracleCommand DeleteCommand { get { return (OracleCommand) base.DeleteCommand; } set { base.DeleteCommand = value; } }

		protected override RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
		{
			return new OracleRowUpdatingEventArgs(dataRow, command, statementType, tableMapping);
		}

		protected override RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
		{
			return new OracleRowUpdatedEventArgs(dataRow, command, statementType, tableMapping);
		}

		protected override void OnRowUpdating(RowUpdatingEventArgs value)
		{
			if (this.RowUpdating != null)
			{
				this.RowUpdating(this, (OracleRowUpdatingEventArgs) value);
			}
		}

		protected override void OnRowUpdated(RowUpdatedEventArgs value)
		{
			if (this.RowUpdated != null)
			{
				this.RowUpdated(this, (OracleRowUpdatedEventArgs) value);
			}
		}
	}
}
