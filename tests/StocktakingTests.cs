using System.Data;
using Xunit;

namespace PDAService.Tests
{
    // Stocktaking.
    [Collection("Database")]
    public class StocktakingTests
    {
        [Fact]
        public void GetStockDateByLocateListsThatLocationOnly()
        {
            DataTable table = new com.garravik.PDAService().GetStockDateByLocate("9601");
            Assert.Equal(2, table.Rows.Count);
            foreach (DataRow row in table.Rows)
            {
                Assert.Equal("QC-P1", row["part_no"]);
                Assert.StartsWith("QC-C", row["carton_no"].ToString());
                Assert.NotEqual("QC-C3", row["carton_no"]);
            }
        }
    }
}
