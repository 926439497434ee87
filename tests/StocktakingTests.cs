/*
 * Tests the stocktaking methods: listing open count orders and their warehouses, location and
 * carton look-ups, recording counts with UpateMtQty and its corrections, adding cartons to an
 * order, and freezing a location's cartons. Service creates a new PDAService for each call, and
 * Int reads one scalar. Rows flattens chosen columns into slash-joined strings so a whole result
 * compares as one string array. Most tests change order rows and then read g_Checking_listSub (one
 * row per part and card) and g_Checking_listDetail (one row per carton) directly.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace PDAService.Tests
{
    // Stocktaking (data: Data/qc.sql for GetStockDateByLocate, Data/stocktaking.sql for the rest).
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

        static com.garravik.PDAService Service() => new com.garravik.PDAService();

        /// <summary>
        /// Convert.ToInt32 accepts whatever numeric type the column returns. A query with no rows
        /// throws on Rows[0].
        /// </summary>
        static int Int(string sql) => Convert.ToInt32(Database.Query(sql).Rows[0][0]);

        [Fact]
        public void GetAllOrderListsOpenOrdersUntilCheckOver()
        {
            DataTable orders = Service().GetAllOrder("9201");
            // Entries are order_no/checkType. Because the comparison is exact, the method's own
            // row order is fixed by this test.
            Assert.Equal(new[] { "ST-O2/年", "ST-O4/季", "ST-O1/线上盘点" }, Rows(orders, "order_no", "checkType"));
            Assert.Equal("ST-W1", orders.Rows[0]["warehouseName"]);
            // CheckOver closes ST-O4, which then drops out of the open list.
            Service().CheckOver("ST-O4");
            Assert.Equal(new[] { "ST-O2/年", "ST-O1/线上盘点" }, Rows(Service().GetAllOrder("9201"), "order_no", "checkType"));
            // GetFactory returns an order's warehouse as id and name. An unknown order gives an
            // empty table.
            Assert.Equal(new[] { "9201/ST-W1" }, Rows(Service().GetFactory("ST-O1"), "warehouse_id", "warehouse_name"));
            Assert.Empty(Service().GetFactory("ST-NONE").Rows);
        }

        [Fact]
        public void LocationLookups()
        {
            // One location of a counted type in the warehouse lists all its locations; two list none.
            Assert.Equal(new[] { "9201/ST-L1", "9202/ST-L2", "9205/ST-L5" }, Rows(Service().CheckLocateType("9201"), "locate_id", "locate_name"));
            Assert.Empty(Service().CheckLocateType("9202").Rows);
            // CheckLocate returns the locate id when the location belongs to the order, and 0
            // otherwise.
            Assert.Equal(9203, Service().CheckLocate("ST-L3", "ST-O3"));
            Assert.Equal(0, Service().CheckLocate("ST-L4", "ST-O3"));
            Assert.Equal(0, Service().CheckLocate("ST-L1", "ST-O5")); // on orders ST-O1 and ST-O3 only
            Assert.Equal("ST-L3", Service().GetLocateByBoxNo("ST-C7"));
            Assert.Equal("", Service().GetLocateByBoxNo("ST-NONE"));
            // GetCheckDetail takes a location id and lists its lines with checkQty still 0.
            // GetCheckDetailByLocate takes an order and lists its lines with mt_qty, here 2 for
            // ST-L3.
            Assert.Equal(new[] { "ST-L1/ST-P1/0" }, Rows(Service().GetCheckDetail("9201"), "locate_name", "part_no", "checkQty"));
            Assert.Equal(new[] { "ST-L1/ST-P1/0", "ST-L3/ST-P2/2" }, Rows(Service().GetCheckDetailByLocate("ST-O3"), "locate", "part", "mt_qty"));
            // The part id comes back as a string for the given order and location id.
            Assert.Equal("9202", Service().GetPartIDByOrder("ST-O3", "9203"));
        }

        [Fact]
        public void CartonAndPartLookups()
        {
            Assert.True(Service().CheckBoxNoIsHas("ST-C1"));
            Assert.False(Service().CheckBoxNoIsHas("ST-NONE"));
            // GetCount returns the carton's quantity as an int, here 10 for ST-C1.
            Assert.Equal(10, Service().GetCount("ST-C1"));
            Assert.Equal("9201", Service().GetPartID("ST-C1"));
            Assert.Equal("ST-P1", Service().GetPartNo("9201"));
            Assert.Equal("Bolt", Service().GetPartNote("9201"));
            Assert.Equal(new[] { "9201/ST-P1" }, Rows(Service().GetPartNoInf("ST-C1"), "part_id", "part_no"));
            // Unknown keys are expected to throw NullReferenceException, so callers must pass ids
            // that exist.
            Assert.Throws<NullReferenceException>(() => Service().GetPartNote("9299"));
            Assert.Throws<NullReferenceException>(() => Service().GetCount("ST-NONE"));
        }

        [Fact]
        public void UpateMtQtyCodes()
        {
            // ST-C9 returns 1 and leaves no detail row on order ST-O1. A first count returns 3.
            Assert.Equal("1", Service().UpateMtQty("ST-O1", "ST-C9", "9201", -1, "9201", "2024-01-06", "10:00:00"));
            // -1 takes the carton's stock quantity (10); another count is taken as it is.
            Assert.Equal("3", Service().UpateMtQty("ST-O1", "ST-C1", "9201", -1, "9201", "2024-01-06", "10:00:00"));
            // A second count of ST-C1 returns 2 and leaves its recorded 10 unchanged, as the table
            // check below shows.
            Assert.Equal("2", Service().UpateMtQty("ST-O1", "ST-C1", "9201", 4, "9201", "2024-01-06", "10:00:00"));
            Assert.Equal("3", Service().UpateMtQty("ST-O1", "ST-C2", "9201", 5, "9201", "2024-01-06", "10:00:00"));
            // ST-C3's stock is at another location: -1 counts it as 0 and the part's total stays.
            Assert.Equal("3", Service().UpateMtQty("ST-O1", "ST-C3", "9201", -1, "9201", "2024-01-06", "10:00:00"));
            Assert.Equal(new[] { "ST-C1/10", "ST-C2/5", "ST-C3/0" }, Rows(Database.Query("select carton_no, chk_qty from g_Checking_listDetail where order_no='ST-O1' order by carton_no"), "carton_no", "chk_qty"));
            // The part's subtotal is 10 + 5 + 0 = 15, from the three recorded cartons.
            Assert.Equal(15, Int("select chk_qty from g_Checking_listSub where order_no='ST-O1'"));
        }

        [Fact]
        public void CheckMtQtyAndCorrections()
        {
            // CheckMtQty answers 0, 2 and 1 here. The third call differs from the second only in
            // its third argument, 9201 in place of 9202.
            Assert.Equal("0", Service().CheckMtQty("ST-O5", "ST-C3", "9202", 0));
            Assert.Equal("2", Service().CheckMtQty("ST-O5", "ST-C4", "9202", 0));
            Assert.Equal("1", Service().CheckMtQty("ST-O5", "ST-C4", "9201", 0));
            // Corrections move the carton's count and the part's subtotal together (12 -> 10 -> 8).
            Assert.True(Service().UnUpdateMtQty("ST-O5", "ST-C4", "9202", "2", "9201"));
            Assert.Equal(10, Service().GetCountCheck("ST-C4", "ST-O5", "9202"));
            // ChangeCheckBoxCount sets the carton count to 8 outright, and the part subtotal
            // follows to 8.
            Assert.True(Service().ChangeCheckBoxCount("ST-O5", "ST-C4", 8, "9202", "9201", "2024-01-06", "12:00:00"));
            Assert.Equal(8, Service().GetCountCheck("ST-C4", "ST-O5", "9202"));
            Assert.Equal(8, Int("select chk_qty from g_Checking_listSub where order_no='ST-O5'"));
            // A quantity string that is not a number throws FormatException.
            Assert.Throws<FormatException>(() => Service().UnUpdateMtQty("ST-O5", "ST-C4", "9202", "x", "9201"));
        }

        [Fact]
        public void ChangeCheckBoxNoMovesKnownAndAddsNewCarton()
        {
            // ST-C8 already belongs to the order. After the call its detail and sys_stock rows
            // point at location 9206, and chk_qty is 9.
            Assert.True(Service().ChangeCheckBoxNo("ST-O6", "9206", "ST-C8", "9201", "2024-01-06", "11:00:00"));
            // ST-C9 (part ST-P2, disabled) is new to the order: a sub-row with the next card number and a detail row.
            Assert.True(Service().ChangeCheckBoxNo("ST-O6", "9206", "ST-C9", "9201", "2024-01-06", "11:00:00"));
            // Card 7 is ST-C8's sub-row at location 9203. Card 8 is the next number, added for
            // ST-C9's part at target location 9206 with stock 3.
            Assert.Equal(new[] { "7/9203/9201/9", "8/9206/9202/3" }, Rows(Database.Query("select card_no, locate_id, part_id, stock_qty from g_Checking_listSub where order_no='ST-O6' order by card_no"), "card_no", "locate_id", "part_id", "stock_qty"));
            Assert.Equal(new[] { "ST-C8/9202/9206/9", "ST-C9/9202/9206/0" }, Rows(Database.Query("select carton_no, warehouse_id, locate_id, chk_qty from g_Checking_listDetail where order_no='ST-O6' order by carton_no"), "carton_no", "warehouse_id", "locate_id", "chk_qty"));
            // ST-C9 also ends in sys_stock at 9206 with enabled set to Y.
            Assert.Equal(new[] { "ST-C8/9206/Y", "ST-C9/9206/Y" }, Rows(Database.Query("select carton_no, locate_id, enabled from sys_stock where carton_no in ('ST-C8','ST-C9') order by carton_no"), "carton_no", "locate_id", "enabled"));
        }

        [Fact]
        public void InsertStockNewAndGetDetailByLocate()
        {
            // The lot is the box number's characters 14-19; the quantities are the part's box quantity.
            Assert.True(Service().InsertStockNew("ST-P1", "ST-NEW-0000001240101", "9206", "9200"));
            // The unknown part ST-PX still returns true, but the query below finds only one ST-NEW
            // row.
            Assert.True(Service().InsertStockNew("ST-PX", "ST-NEW-0000002240101", "9206", "9200"));
            Assert.Equal(new[] { "ST-NEW-0000001240101/240101/20/E/9206" }, Rows(Database.Query("select carton_no, lot_no, qty, status, locate_id from sys_stock where carton_no like 'ST-NEW%'"), "carton_no", "lot_no", "qty", "status", "locate_id"));
            // A box number too short to hold the lot throws ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => Service().InsertStockNew("ST-P1", "ST-SHORT", "9206", "9200"));

            Assert.True(Service().GetDetailByLocate("ST-O7", "9202", "9201", "2024-01-06", "13:00:00"));
            Assert.True(Service().GetDetailByLocate("ST-O7", "9202", "9201", "2024-01-07", "14:00:00"));
            // The call returns true even for location 9299. Only one detail row results, and its
            // date is the one from the second call.
            Assert.True(Service().GetDetailByLocate("ST-O7", "9299", "9201", "2024-01-07", "14:00:00"));
            Assert.Equal(new[] { "9201/9202/2024-01-07" }, Rows(Database.Query("select warehouse_id, locate_id, update_ymd from g_Checking_listDetail where order_no='ST-O7'"), "warehouse_id", "locate_id", "update_ymd"));
        }

        [Fact]
        public void InsertLocateToFreezeFreezesItsCartons()
        {
            Assert.True(Service().CheckFreezePart("9200", "ST-C5"));
            // Freezing location 9205 for ST-O2 adds a detail row per carton and one sub-row for
            // the part, whose stock is 4 + 6 = 10.
            Assert.True(Service().InsertLocateToFreeze("ST-O2", "9205"));
            Assert.Equal(new[] { "ST-C5/4", "ST-C6/6" }, Rows(Database.Query("select carton_no, stock_qty from g_Checking_listDetail where order_no='ST-O2' order by carton_no"), "carton_no", "stock_qty"));
            Assert.Equal(new[] { "1/9202/10" }, Rows(Database.Query("select card_no, part_id, stock_qty from g_Checking_listSub where order_no='ST-O2'"), "card_no", "part_id", "stock_qty"));
            // Once ST-C5 is frozen on an open order, CheckFreezePart returns false for it. With
            // first argument 9299 the same carton still gives true.
            Assert.False(Service().CheckFreezePart("9200", "ST-C5"));
            Assert.True(Service().CheckFreezePart("9299", "ST-C5"));
            Assert.True(Service().CheckFreezePart("9200", "ST-C7")); // its order ST-O3 is in status 0
        }

        [Fact]
        public void GetPartForPersonKnownAndUnknownCode()
        {
            // A known carton gives the stock table emptied, with its columns.
            DataTable known = Service().GetPartForPerson("ST-C1");
            // Only the structure comes back: the columns, with no rows.
            Assert.Empty(known.Rows);
            Assert.Contains("carton_no", known.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // An unknown code: every part whose number is a prefix of its first 14 characters.
            Assert.Equal(new[] { "9201/ST-P1", "9203/ST-P1-9" }, Rows(Service().GetPartForPerson("ST-P1-9XXXXXXXXX"), "part_id", "part_no"));
            // A code shorter than 14 characters throws ArgumentOutOfRangeException when its first
            // 14 are taken.
            Assert.Throws<ArgumentOutOfRangeException>(() => Service().GetPartForPerson("ST-X"));
        }

        /// <summary>
        /// Joins the named columns of each row with a slash, with DBNull becoming an empty string,
        /// so a table compares as a string array.
        /// </summary>
        static string[] Rows(DataTable table, params string[] columns) =>
            table.Rows.Cast<DataRow>().Select(r => string.Join("/", columns.Select(c => r[c].ToString()))).ToArray();
    }
}
