using System.Data;
using Xunit;

namespace PDAService.Tests
{
    // Quality check: ConfirmQcOrder books the rejected quantity and closes the order's part.
    [Collection("Database")]
    public class QcTests
    {
        [Fact]
        public void ConfirmQcOrderBooksRejectedCarton()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("carton_no");
            dt.Columns.Add("nc_qty");
            dt.Rows.Add("QC-C1", "3");
            Assert.Equal("", new com.garravik.PDAService().ConfirmQcOrder("QC-O1", "9601", dt));

            DataTable stock = Database.Query("select carton_no, qty, status from sys_stock where carton_no like 'QC-C1%' order by carton_no");
            Assert.Equal(2, stock.Rows.Count);
            Assert.Equal(7, stock.Rows[0]["qty"]);
            Assert.Equal("QC-C1NC", stock.Rows[1]["carton_no"]);
            Assert.Equal(3, stock.Rows[1]["qty"]);
            Assert.Equal("DJ", stock.Rows[1]["status"]);
            DataTable detail = Database.Query("select qty from g_nc_listDetail where order_no='QC-O1' and carton_no='QC-C1NC'");
            Assert.Equal(3, detail.Rows[0]["qty"]);
            Assert.Equal(0, Database.Query("select 1 from g_qc_list where order_no='QC-O1' and is_qc='N'").Rows.Count);
        }
    }
}
