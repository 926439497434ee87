/*
 * Tests the quality-check jobs on QC-prefixed rows. They cover a confirmation driven by a table of
 * carton numbers and rejected quantities, the grouped list of cartons still to check, and look-ups
 * of rejected cartons and reject locations. Results are read back both through the service and
 * through SQL on sys_stock, g_nc_listDetail and g_qc_list.
 */
using System.Data;
using Xunit;

namespace PDAService.Tests
{
    // Quality check: ConfirmQcOrder books the rejected quantity and closes the order's part; the lists
    // and look-ups of the check.
    [Collection("Database")]
    public class QcTests
    {
        [Fact]
        public void ConfirmQcOrderBooksRejectedCarton()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("carton_no");
            dt.Columns.Add("nc_qty");
            // The nc_qty "x" is not a number. The two rows of QC-O1 still at is_qc 'N' show the
            // order was left open.
            dt.Rows.Add("QC-C2", "x");
            // A failing batch is rolled back and reported: QC-O1 stays open.
            Assert.NotEqual("", new com.garravik.PDAService().ConfirmQcOrder("QC-O1", "9601", dt));
            Assert.Equal(2, Database.Query("select 1 from g_qc_list where order_no='QC-O1' and is_qc='N'").Rows.Count);
            dt.Rows.Clear();
            // Rejecting 3 of QC-C1 leaves the carton at 7 and adds QC-C1NC with 3 in status DJ, so
            // QC-C1 held 7 + 3 = 10. The same 3 are booked on the NC detail.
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
            // Both rows of QC-O1 are now checked, including the carton that had no reject row.
            Assert.Equal(0, Database.Query("select 1 from g_qc_list where order_no='QC-O1' and is_qc='N'").Rows.Count);
        }

        // Order QC-O2: one row per pack size; only unchecked, enabled cartons count.
        [Fact]
        public void QcListGroupsByPackSize()
        {
            // Sorted by snp_qty: pack 6 holds 6 in 1 carton and pack 10 holds 20 in 2, so here qty
            // = snp_qty × carton_qty.
            DataRow[] rows = new com.garravik.PDAService().GetQcList().Select("order_no='QC-O2'", "snp_qty");
            Assert.Equal(2, rows.Length);
            Assert.Equal(new object[] { 6, 6, 1 }, new[] { rows[0]["snp_qty"], rows[0]["qty"], rows[0]["carton_qty"] });
            Assert.Equal(new object[] { 10, 20, 2 }, new[] { rows[1]["snp_qty"], rows[1]["qty"], rows[1]["carton_qty"] });
            Assert.Equal("Valve", rows[1]["part_name"]);
            Assert.Equal("L4", new com.garravik.PDAService().GetQcCartonInfo("QC-C4").Rows[0]["lot_no"]);
            // QC-C7 and QC-C8 give empty tables rather than errors.
            Assert.Empty(new com.garravik.PDAService().GetQcCartonInfo("QC-C7").Rows);
            Assert.Empty(new com.garravik.PDAService().GetQcCartonInfo("QC-C8").Rows);
        }

        [Fact]
        public void RejectedCartonAndLocationLookups()
        {
            com.garravik.PDAService service = new com.garravik.PDAService();
            // The second argument filters by status: QC-C9NC is found under DJ, the status given
            // to a rejected carton above, but not under D.
            Assert.Equal("QC-NC1", service.CheckQc_Carton_no("QC-C9NC", "DJ").Rows[0]["order_no"]);
            Assert.Empty(service.CheckQc_Carton_no("QC-C9NC", "D").Rows);
            Assert.Equal("NC", service.CheckQc_Nclocate("QC-NCL").Rows[0]["locate_type"]);
            Assert.Empty(service.CheckQc_Nclocate("QC-NONE").Rows);
        }
    }
}
