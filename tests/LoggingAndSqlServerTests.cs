// A program makes its controls on one thread: Mono's Windows Forms may fail to open the display when
// two test classes make their first controls at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RallaTor.DAL.Tests
{
	using System;
	using System.IO;
	using System.Threading.Tasks;
	using Xunit;

	public class LoggingAndSqlServerTests
	{
		[Fact]
		public void LogsOneFilePerNameFromManyThreads()
		{
			new OracleDAL();
			string name = OracleDALTests.NewName("L");
			Parallel.For(0, 200, delegate(int i) { OracleDAL.EventLog.WriteLog(name, "line " + i); });
			Assert.Equal(200, File.ReadAllLines(Path.Combine(OracleDAL.ExeLogDir, name + ".log")).Length);
			try
			{
				throw new InvalidOperationException(name);
			}
			catch (Exception e)
			{
				OracleDAL.EventLog.WriteLog(e);
			}
			Assert.Contains("InvalidOperationException: " + name, OracleDALTests.Log("ERRORS"));
			Assert.Contains("LogsOneFilePerNameFromManyThreads", OracleDALTests.Log("ERRORS"));
		}

		[Fact]
		public void SqlServerDALIsAPlaceholderWithTheCountQuery()
		{
			IDAL dal = new SqlServerDAL();
			Assert.Equal("SELECT COUNT(1) FROM &TABLENAME&", dal.QueryMap["count"]);
			Assert.False(dal.Connect("RALLATOR"));
		}
	}
}
