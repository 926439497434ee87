/*
 * Walks the carton flows on the shared database: day receipts, NC carton checks, assembly and
 * finished-goods storage, and a full transfer from picking through shipping, receiving and
 * put-away. It also covers open task lines, lot checks, location checks and order numbering. Table
 * builds a DataTable from comma-separated text, Column reads one column as strings, and Stock
 * reads a single sys_stock value for a carton. Tests change rows and then confirm them through the
 * service or through direct queries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace PDAService.Tests
{
    // Carton receiving, storage, finished goods and transfers between factories on Data/transfer.sql.
    // What the stored procedures do is tested in ProcedureTests.
    [Collection("Database")]
    public class TransferTests
    {
        static com.garravik.PDAService Service()
        {
            return new com.garravik.PDAService();
        }

        // A table as the scanner builds it: "col1,col2" and one "v1,v2" per row.
        static DataTable Table(string columns, params string[] rows)
        {
            // Every column is an untyped string column. Each row string must split into no more
            // values than there are columns, or Rows.Add throws.
            DataTable dt = new DataTable();
            foreach (string c in columns.Split(','))
                dt.Columns.Add(c);
            foreach (string r in rows)
                dt.Rows.Add(r.Split(','));
            return dt;
        }

        static string[] Column(DataTable dt, string column)
        {
            return dt.Rows.Cast<DataRow>().Select(r => r[column].ToString()).ToArray();
        }

        static string Stock(string carton, string column)
        {
            // A carton with no sys_stock row throws IndexOutOfRangeException on Rows[0].
            return Database.Query("select " + column + " from sys_stock where carton_no='" + carton + "'").Rows[0][0].ToString();
        }

        [Fact]
        public void DayReceivedInfoListsTheCartonsOrder()
        {
            DataTable day = Service().GetDayReceivedInfo("TR-R1");
            // Rows come in the method's own order, with both TR-P1 lots before TR-P2.
            Assert.Equal(new[] { "TR-P1", "TR-P1", "TR-P2" }, Column(day, "part_no"));
            Assert.Equal(new[] { "L1", "L2", "L1" }, Column(day, "lot_no"));
            Assert.Empty(Service().GetDayReceivedInfo("TR-NONE").Rows);
        }

        [Fact]
        public void CheckNcCartonMatchesItsStatus()
        {
            Assert.Equal("TR-SH4", Service().CheckNC_Cart_no("TR-N1", "DJ").Rows[0]["locate_name"]);
            // The same carton matches under status DJ but not under E.
            Assert.Empty(Service().CheckNC_Cart_no("TR-N1", "E").Rows);
        }

        [Fact]
        public void AssemblyStorageOrderTakesTheLocationsType()
        {
            string columns = "carton_no,part_id,part_no,lot_no,qty,vendor_id";
            // Storing one row returns "1", and the new order's type_code A follows location
            // TR-A4's type. An empty table returns "0" and stores nothing.
            Assert.Equal("1", Service().NcZLCart_Storage(Table(columns, "TR-Z1,9102,TR-P2,L3,5,9101"), "TR-A4"));
            Assert.Equal("A", Database.Query("select m.type_code from g_nc_listMain m join g_nc_listDetail d on d.order_no=m.order_no where d.carton_no='TR-Z1'").Rows[0][0]);
            Assert.Equal("0", Service().NcZLCart_Storage(Table(columns), "TR-A4"));
        }

        [Fact]
        public void FinishedGoodsAreStoredAtAReceivingLocation()
        {
            DataTable areas = Service().CheckWarea("tr_u");
            Assert.Equal(new[] { "TR-SH4" }, Column(areas, "locate_name"));
            // Filtering by the TR- prefix ignores waiting cartons from other data.
            Func<string[]> waiting = () => Column(Service().LadWarea("tr_u"), "carton_no").Where(c => c.StartsWith("TR-")).ToArray();
            Assert.Equal(new[] { "TR-FG1", "TR-FG2" }, waiting());

            // FGrk takes the cartons and the receiving location id read from CheckWarea.
            Assert.True(Service().FGrk(Table("carton_no", "TR-FG1", "TR-FG2"), areas.Rows[0]["locate_id"].ToString()));
            Assert.Empty(waiting());
            Assert.Equal("9109", Stock("TR-FG2", "locate_id"));
            Assert.Equal("SH", Stock("TR-FG2", "status"));
            // After storage, the finished-goods order TR-FGO1 is disabled with N.
            Assert.Equal("N", Database.Query("select enabled from g_nc_listMain where order_no='TR-FGO1'").Rows[0][0]);
        }

        // TR-F2 picks TR-F1's task, ships it, TR-F1 receives and puts the cartons away.
        [Fact]
        public void TransferPickShipReceiveAndPutAway()
        {
            string pick = "partID,BoxNo,LotNo,GroupNo,DefaultBoxQty,LocateID,typeName,AllocQty";
            List<string> header = new List<string> { "TR-O1", "T", "", "TR-CAR", "TR-F1" };
            // Submit and SubmitOne with the same header TR-O1 leave a single main row, so the
            // second call adds to the existing order.
            Assert.True(Service().Submit(Table(pick, "9101,TR-C1,L1,TR-GR,10,9101,否,10"), header, "9102", "TR-F1", 9101));
            Assert.True(Service().SubmitOne(Table(pick, "9101,TR-C2,L1,TR-GR,10,9102,否,10"), header, "9102", "TR-F1", 9101));
            Assert.Equal(1, Database.Query("select 1 from g_allocate_ht_listMain where order_no='TR-O1'").Rows.Count);

            DataTable scan = Service().GetAllScan("TR-F1", "9102");
            Assert.Equal(new[] { "TR-C1", "TR-C2" }, Column(scan, "carton_no"));
            // InsertScan reads default_box_qty, while GetAllScan names the column defaultBoxQty,
            // so the column is renamed first.
            scan.Columns["defaultBoxQty"].ColumnName = "default_box_qty";
            Assert.True(Service().InsertScan(scan, new List<string> { "TR-O2", "S", "TR-CAR" }, "9101", "TR-F1", 9101));
            Assert.Empty(Service().GetAllScan("TR-F1", "9102").Rows);
            // Shipping moves TR-C1 to location 9105.
            Assert.Equal("9105", Stock("TR-C1", "locate_id"));

            DataTable shipped = Service().GetZTOrder("TR-O2");
            Assert.Equal(2, shipped.Rows.Count);
            // Receiving against shipped order TR-O2 empties its list and sets task TR-T1 to status
            // Y.
            Assert.True(Service().InsertInPur(shipped, new List<string> { "TR-O3", "R", "TR-O2", "9101" }, "9101", "TR-O2", 9101));
            Assert.Empty(Service().GetZTOrder("TR-O2").Rows);
            Assert.Equal("Y", Database.Query("select status from g_allocate_task_listMain where order_no='TR-T1'").Rows[0][0]);

            DataTable arrived = Service().GetInPur("9101");
            Assert.Equal(new[] { "TR-C1", "TR-C2" }, Column(arrived, "carton_no"));
            string locate = Service().GetLocateID("TR-A1");
            Assert.Equal("A", Service().GetLocateType("TR-A1"));
            Assert.Equal("", Service().CheckLocatTy("9101", locate));
            // InsertMove reads locate_id and default_box_qty from each row, so the target location
            // and a box quantity of 10 are set before the call.
            arrived.Columns.Add("default_box_qty");
            foreach (DataRow row in arrived.Rows)
            {
                row["locate_id"] = locate;
                row["default_box_qty"] = 10;
            }
            Assert.True(Service().InsertMove(arrived, new List<string> { "TR-O4", "M", "", "9101" }, "9101"));
            Assert.Empty(Service().GetInPur("9101").Rows);
            // After put-away, TR-C2 sits at 9107, the id that GetLocateID gave for TR-A1.
            Assert.Equal("9107", Stock("TR-C2", "locate_id"));
        }

        // TR-F3's open lines: urgent first, then by need time; each with TR-F2's oldest lot in a
        // usable location (TR-C5's older lot sits at a location of type X).
        [Fact]
        public void OpenTaskLinesSuggestTheOldestUsableLot()
        {
            DataTable lines = Service().GetOrderByFac("TR-F3", "9102");
            // An empty locateName means no location was suggested for that line.
            Assert.Equal(new[] { "TR-P3", "TR-P2", "TR-P2" }, Column(lines, "partNo"));
            Assert.Equal(new[] { "加急", "加急", "正常" }, Column(lines, "typeName"));
            Assert.Equal(new[] { "", "TR-B2", "TR-B2" }, Column(lines, "locateName"));
            Assert.Equal("L1", lines.Rows[1]["lot_no"]);

            Assert.Equal("TR-A2", Service().GetStockByBox("TR-C3").Rows[0]["locateName"]);
            // GetStockByBox returns nothing for TR-C5, whose location is of type X.
            Assert.Empty(Service().GetStockByBox("TR-C5").Rows);
        }

        [Theory]
        [InlineData("TR-C3", "", true)]
        [InlineData("TR-C3", "TR-C4", false)]
        [InlineData("TR-C4", "", false)]
        public void CheckLotNoFindsAnOlderLotNotPicked(string carton, string picked, bool older)
        {
            // An empty picked list still has the BoxNo column.
            DataTable pickedTable = picked == "" ? Table("BoxNo") : Table("BoxNo", picked);
            // TR-C3 counts as having an older lot unless TR-C4 is already picked, and TR-C4 itself
            // has none older.
            Assert.Equal(older, Service().CheckLotNo(carton, "9102", pickedTable));
        }

        [Fact]
        public void LocationChecks()
        {
            // The second argument is a location id. An empty string means the location passes both
            // checks, and each failure has its own message.
            Assert.Equal("该库位不属于本厂区！", Service().CheckLocatTy("9101", "9101"));
            Assert.Equal("该库位不是正常库位！", Service().CheckLocatTy("9101", "9106"));
            // Unknown names give empty strings.
            Assert.Equal("", Service().GetLocateID("TR-NONE"));
            Assert.Equal("", Service().GetLocateType("TR-NONE"));
        }

        [Fact]
        public void NewOrderNoCountsTheDaysOrders()
        {
            string today = DateTime.Now.ToString("yyyyMMdd");
            // The number is today's date as yyyyMMdd plus a four-digit sequence, 0001 for the
            // day's first order. After one insert the next number is 0002.
            string first = Service().GetNewOrderNo("g_allocate_ht_listMain", "order_no");
            Assert.Equal(today + "0001", first);
            // A table with only a part_id column and no rows is enough for InsertMove to write the
            // order, which moves the sequence on.
            Assert.True(Service().InsertMove(Table("part_id"), new List<string> { first, "M", "", "9101" }, "9101"));
            Assert.Equal(today + "0002", Service().GetNewOrderNo("g_allocate_ht_listMain", "order_no"));
        }
    }
}
