namespace RallaTor.DAL.Tests
{
	using System;
	using Xunit;

	public class OracleDALTests
	{
		[Fact]
		public void ConnectsAndReadsBackAValue()
		{
			OracleDAL dal = new OracleDAL();
			Assert.True(dal.Connect("RALLATOR"));
			dal.ExecuteNonQuery("CREATE OR REPLACE TABLE T_SMOKE (ID NUMBER(10))");
			dal.ExecuteNonQuery("INSERT INTO T_SMOKE SELECT 7 FROM DUAL");
			Assert.Equal(7m, Convert.ToDecimal(dal.ExecuteScalar("SELECT ID FROM T_SMOKE")));
		}
	}
}
