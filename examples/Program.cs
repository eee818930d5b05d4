/*
 * Runs one OracleDAL against the RALLATOR schema from start to finish. It recreates EXAMPLE_ITEMS,
 * inserts 25 numbered rows, prints their count and prints one page of them through the QueryMap
 * paging templates. It then stores a query in CG_QUERIES and reads it back. Statement values are
 * bound by adding parameters to adpSelect's select command, and the collection is cleared after
 * each group of statements.
 */
namespace RallaTor.DAL.Example
{
	using System;
	using System.Data;
	using System.Data.OracleClient;

	/// <summary>
	/// A program's part: connect, fill a table, count it, read its second page and a stored query.
	/// </summary>
	class Program
	{
		static void Main()
		{
			OracleDAL dal = new OracleDAL();
			if (!dal.Connect("RALLATOR"))
			{
				Console.WriteLine("No connection RALLATOR in " + OracleDAL.ExeDir + "Esquemas.xml");
				return;
			}
			dal.ExecuteNonQuery("CREATE OR REPLACE TABLE EXAMPLE_ITEMS (ID NUMBER(10) PRIMARY KEY, NAME VARCHAR2(20))");
			OracleParameterCollection parameters = dal.adpSelect.SelectCommand.Parameters;
			OracleParameter id = parameters.Add(":id", OracleType.Number);
			OracleParameter name = parameters.Add(":name", OracleType.VarChar);
			for (int i = 1; i <= 25; i++)
			{
				id.Value = i;
				name.Value = "Item " + i;
				dal.ExecuteNonQuery("INSERT INTO EXAMPLE_ITEMS (ID, NAME) VALUES (:id, :name)");
			}
			parameters.Clear();
			Console.WriteLine("Rows: " + dal.ExecuteScalar("SELECT COUNT(*) FROM EXAMPLE_ITEMS"));

			// Rows 11 to 20 of the 25, ordered by ID, make up the second page of ten.
			dal.SetSelectCommand(dal.QueryMap["beginPaging"] + "SELECT ID, NAME FROM EXAMPLE_ITEMS ORDER BY ID" + dal.QueryMap["endPaging"], 11, 20);
			Console.WriteLine("Second page:");
			foreach (DataRow row in dal.FillDataSet(new DataSet(), dal.PagingAdapter).Tables[0].Rows)
			{
				Console.WriteLine("  " + row["ID"] + " " + row["NAME"]);
			}

			parameters.Add(":dalModule", OracleType.VarChar).Value = dal.GetType().Name;
			parameters.Add(":queryName", OracleType.VarChar).Value = "EXAMPLE_COUNT";
			parameters.Add(":query", OracleType.VarChar).Value = "SELECT COUNT(*) FROM EXAMPLE_ITEMS";
			// Deleting first lets the example run again without leaving a second EXAMPLE_COUNT row
			// for this class.
			dal.ExecuteNonQuery("DELETE FROM CG_QUERIES WHERE DALMODULE = :dalModule AND QUERYNAME = :queryName");
			dal.ExecuteNonQuery("INSERT INTO CG_QUERIES (DALMODULE, QUERYNAME, QUERY) VALUES (:dalModule, :queryName, :query)");
			parameters.Clear();
			Console.WriteLine("Stored query EXAMPLE_COUNT: " + dal.FindQueryInDB("EXAMPLE_COUNT"));
		}
	}
}
