/*
 * Tests the database-backed warehouse jobs of PDAService against seeded rows. All classes share
 * the Database xUnit collection, so they never run in parallel with each other. Each test calls a
 * service method, then compares either the returned DataTable or follow-up SQL read through
 * Database.Query with literal expected rows. The Ob helpers build a fresh service per call and
 * flatten tables into arrays of row values, so whole result sets compare in one Assert.Equal.
 * Ob.Table builds the string-typed input tables that the submit methods take.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace PDAService.Tests
{
    // Location checks, outsourcing picking, outbound, production finish, sales and stock queries
    // (data: Data/outbound.sql, factory 93). The methods backed by stored procedures are tested in
    // ProcedureTests.cs.
    static class Ob
    {
        public static com.garravik.PDAService Service() => new com.garravik.PDAService();

        /// <summary>
        /// Each row becomes its ItemArray, so an expected array must match the query's column order
        /// and the runtime type of each cell, for example an int and not its string form.
        /// </summary>
        public static object[][] Rows(DataTable t) => t.Rows.Cast<DataRow>().Select(r => r.ItemArray).ToArray();

        /// <summary>
        /// Reads back what a service call has written, by raw SQL.
        /// </summary>
        public static object[][] Rows(string sql) => Rows(Database.Query(sql));

        /// <summary>
        /// Builds an all-string table: column names come from the comma list and each row string is
        /// split on commas. An empty field between two commas becomes an empty string, as GroupNo
        /// does in the pick submit, so no value may itself hold a comma.
        /// </summary>
        public static DataTable Table(string columns, params string[] rows)
        {
            DataTable t = new DataTable("t");
            foreach (string c in columns.Split(',')) t.Columns.Add(c);
            foreach (string r in rows) t.Rows.Add(r.Split(','));
            return t;
        }
    }

    // Location checks: enabled A, B, C (and P for ValidateMtArea) locations; Mtput lists a group's cartons.
    [Collection("Database")]
    public class LocationCheckTests
    {
        [Fact]
        public void StorageLocationIsAcceptedAndGroupListed()
        {
            // A lower-case "b" type is accepted for the B location OB-B1.
            Assert.True(Ob.Service().ValidateMtArea("OB-A1"));
            Assert.True(Ob.Service().ValidateMtArea1("OB-A1"));
            Assert.True(Ob.Service().CheckMtArea("OB-B1", "b"));
            // For group OB-G1 with 9301, Mtput is expected to give exactly two one-column rows,
            // OB-C1 then OB-C2.
            Assert.Equal(new[] { new object[] { "OB-C1" }, new object[] { "OB-C2" } }, Ob.Rows(Ob.Service().Mtput("OB-G1", "9301")));
        }

        [Theory]
        [InlineData("OB-P1", true, false)]
        [InlineData("OB-A2", false, false)] // disabled
        [InlineData("OB-GYS", false, false)]
        [InlineData("OB-NONE", false, false)]
        public void OtherLocationsAreRefused(string locate, bool any, bool storage)
        {
            // any is what ValidateMtArea gives, and storage is what both ValidateMtArea1 and
            // CheckMtArea give. Only OB-P1 passes the wider check, and CheckMtArea refuses it even
            // when asked for type P.
            Assert.Equal(any, Ob.Service().ValidateMtArea(locate));
            Assert.Equal(storage, Ob.Service().ValidateMtArea1(locate));
            Assert.Equal(storage, Ob.Service().CheckMtArea(locate, "P"));
        }

        [Fact]
        public void CheckMtAreaWantsTheGivenTypeAndMtputABlankGroupNothing()
        {
            Assert.False(Ob.Service().CheckMtArea("OB-B1", "A"));
            // A blank group gives a table with no columns at all, not just no rows.
            Assert.Empty(Ob.Service().Mtput(" ", "9301").Columns);
        }
    }

    // Outsourcing picking: what is still to pick of order OB-O1 (10 pumps of 3 seals and 2 shafts).
    [Collection("Database")]
    public class OutsourcingPickTests
    {
        [Fact]
        public void PickDataThenSubmitMovesCartonsToTheSupplier()
        {
            // The fifth values are 10 × 3 = 30 and 10 × 2 = 20 from the order, and the last value
            // is the fifth minus the sixth: 30 − 12 = 18 and 20 − 0 = 20. A part with nothing
            // picked has an empty location and lot.
            Assert.Equal(new[] { new object[] { "OB-P1", "L1", 9311, "OB-P11", 30, 12, 18 }, new object[] { "", "", 9312, "OB-P12", 20, 0, 20 } },
                Ob.Rows(Ob.Service().GetPickData("OB-O1", "93")));
            // An empty message means the carton may still be picked. After the submit, the same
            // check returns the refusal asserted at the end.
            Assert.Equal("", Ob.Service().CheckCartonNo("OB-C5"));
            DataTable t = Ob.Table("partID,BoxNo,LotNo,GroupNo,Qty,LocateId,DefaultBoxQty", "9313,OB-C5,L1,,4,9306,4", "9313,OB-C6,L1,,4,9306,4");
            // The list holds, in order, the new pick order number, a type code, a reference order
            // and the factory, as the header row read back below shows.
            Assert.True(Ob.Service().PickSubmit(t, new List<string> { "OB-K5", "O", "OB-O5", "93" }));

            Assert.Equal(new object[] { "O", "OB-O5", 93 }, Ob.Rows("select type_code, ref_no, factory_id from g_allocate_ht_listMain where order_no='OB-K5'")[0]);
            // One detail line per carton with Box_qty 1, still showing the source location 9306.
            Assert.Equal(new[] { new object[] { "OB-C5", 4, 1, 9306 }, new object[] { "OB-C6", 4, 1, 9306 } },
                Ob.Rows("select carton_no, qty, Box_qty, locate_id from g_allocate_ht_listDetail where order_no='OB-K5' order by carton_no"));
            // Both the stock row and its history row now show location 9304, not the 9306 given in
            // the input table.
            Assert.Equal(new[] { new object[] { 9304, 9304, 93 }, new object[] { 9304, 9304, 93 } },
                Ob.Rows("select s.locate_id, h.locate_id, h.factory_id from sys_stock s join sys_ht_stock h on h.carton_no=s.carton_no where s.carton_no in ('OB-C5','OB-C6')"));
            Assert.Equal("该箱号已经配料，不能重复扫描！", Ob.Service().CheckCartonNo("OB-C5"));
        }

        [Theory]
        [InlineData("OB-O1", "", "")]
        [InlineData("OB-O2", "该单据已关闭，请重新输入！", "该单据已关闭，请重新输入！")]
        [InlineData("OB-O3", "该单据已配料完成，请重新输入！", "")] // every line picked
        [InlineData("OB-NONE", "该单据不存在，请重新输入！", "该单据不存在，请重新输入！")]
        public void CheckOutOrderByState(string order, string message, string byIn)
        {
            Assert.Equal(message, Ob.Service().CheckOutOrder(order, "93"));
            Assert.Equal(byIn, Ob.Service().CheckOutOrderByIn(order, "93"));
        }

        // OB-O4 has all its components picked, OB-O1 not.
        [Fact]
        public void ChangeStatusClosesOnlyAFullyPickedOrder()
        {
            // Both calls run before the single read, so one query shows OB-O4 closed with status
            // "1" and OB-O1 left at "0".
            Ob.Service().ChangeStatus("OB-O4");
            Ob.Service().ChangeStatus("OB-O1");
            Assert.Equal(new[] { new object[] { "OB-O1", "0" }, new object[] { "OB-O4", "1" } },
                Ob.Rows("select order_no, status from g_out_detail where order_no in ('OB-O1','OB-O4') order by order_no"));
        }
    }

    // Outbound to the delivery area: packed cartons of OB-S1 go to the SH location; the pick counts on the outbound order.
    [Collection("Database")]
    public class DeliveryOutboundTests
    {
        [Fact]
        public void PackedCartonsGoToTheDeliveryArea()
        {
            // This table is passed straight back to PutInSubmit, so its columns are the layout the
            // submit reads.
            DataTable cartons = Ob.Service().GetAllOut("OB-S1");
            Assert.Equal(new[] { new object[] { 9314, "OB-P14", "OB-C11", "L1", 6 }, new object[] { 9314, "OB-P14", "OB-C12", "L1", 4 } }, Ob.Rows(cartons));
            // The list has the same shape as in PickSubmit: order number, type, reference order
            // and factory.
            Assert.True(Ob.Service().PutInSubmit(cartons, new List<string> { "OB-A6", "A", "OB-O6", "93" }));
            Assert.Empty(Ob.Service().GetAllOut("OB-S1").Rows);
            // Both cartons end at 9305 with status B, and the next line finds the same status in
            // history.
            Assert.Equal(new[] { new object[] { 9305, "B", 2 } },
                Ob.Rows("select locate_id, status, count(*) from sys_stock where carton_no in ('OB-C11','OB-C12') group by locate_id, status"));
            Assert.Equal(2, Ob.Rows("select 1 from sys_ht_stock where carton_no in ('OB-C11','OB-C12') and status='B'").Length);

            // The picks of OB-A6 add up to 6 + 4 = 10 over 2 cartons. Unlike the full pick below,
            // status stays "0" and the main order stays enabled.
            Ob.Service().UpdateCount("OB-A6", "OB-O6");
            Assert.Equal(new object[] { 10, 2, "0", "Y" }, Ob.Rows("select rec_qty, rec_carton_qty, status, m.enabled from g_out_detail d join g_out_main m on m.order_no=d.order_no where d.order_no='OB-O6'")[0]);
        }

        // OB-A7 picks both parts of OB-O7 in full: the order closes and its cartons leave stock for history.
        [Fact]
        public void UpdateCountFinishesTheOrder()
        {
            Ob.Service().UpdateCount("OB-A7", "OB-O7");
            // diff_Qty 0 on both lines goes with status "2", and the main order then reads "N".
            Assert.Equal(new[] { new object[] { 6, 0, "2" }, new object[] { 2, 0, "2" } }, Ob.Rows("select rec_qty, diff_Qty, status from g_out_detail where order_no='OB-O7' order by part_id"));
            Assert.Equal("N", Ob.Rows("select enabled from g_out_main where order_no='OB-O7'")[0][0]);
            Assert.Empty(Ob.Rows("select 1 from sys_stock where carton_no in ('OB-C17','OB-C18')"));
            Assert.Equal(2, Ob.Rows("select 1 from sys_ht_stock where carton_no in ('OB-C17','OB-C18')").Length);
        }
    }

    // Production finish: a serial number becomes a carton of its part's box quantity.
    [Collection("Database")]
    public class ProductFinishTests
    {
        [Fact]
        public void SerialBecomesCarton()
        {
            // The arguments line up with the columns read back: create_userid 9301, locate_id
            // 9307, factory 93, then the serial that becomes carton_no.
            Assert.True(Ob.Service().ProductFinish("9301", "9307", "93", "OB-SN1"));
            // lot_no is expected to be the current date written as yyyy/MM/dd.
            string today = DateTime.Now.ToString("yyyy/MM/dd");
            Assert.Equal(new object[] { 9315, today, 5, 9307, 93, 9301, "Y" },
                Ob.Rows("select part_id, lot_no, qty, locate_id, factory_id, create_userid, enabled from sys_stock where carton_no='OB-SN1'")[0]);
        }

        [Fact]
        public void UnknownSerialAddsNothing()
        {
            // An unknown serial makes the call return false and write no stock row.
            Assert.False(Ob.Service().ProductFinish("9301", "9307", "93", "OB-SNX"));
            Assert.Empty(Ob.Rows("select 1 from sys_stock where carton_no='OB-SNX'"));
        }
    }

    // Sales outbound and stock queries.
    [Collection("Database")]
    public class SalesAndStockQueryTests
    {
        [Fact]
        public void OpenSaleOrdersTheirLinesAndScans()
        {
            Assert.Equal(new[] { new object[] { "OB-SO1", "OB Customer", "国内出库单" }, new object[] { "OB-SO2", "OB Customer", "国外出库单" } },
                Ob.Rows(Ob.Service().GetSaleOrder("93")));
            Assert.Equal(new[] { new object[] { "OB-P11", 12, 2, 6, 1 }, new object[] { "OB-P12", 4, 2, 0, 0 } }, Ob.Rows(Ob.Service().GetSaleOrderByOrderNo("OB-SO1")));
            // The same carton counts as scanned against OB-SO1 but not against OB-SO2, so the
            // check is made per order.
            Assert.Equal("该条码已经扫描，不能重复扫描！", Ob.Service().CheckBoxNo("OB-C21", "OB-SO1"));
            Assert.Equal("", Ob.Service().CheckBoxNo("OB-C21", "OB-SO2"));
        }

        [Fact]
        public void StockByLocationPartCartonAndGroup()
        {
            // Sorted before comparing, so the test does not rely on row order. Carton numbers are
            // read from the column named 库位条码.
            Assert.Equal(new[] { "OB-C1", "OB-C2" }, Ob.Service().GetWarehouseById("OB-A1").Rows.Cast<DataRow>().Select(r => r["库位条码"]).OrderBy(x => x));
            // One row per lot and location. The fourth to sixth values fit box size, quantity and
            // carton count: 2 × 6 = 12 and 1 × 6 = 6.
            Assert.Equal(new[] { new object[] { "Seal", "OB-A1", "L2", 6, 12, 2, "OB Factory", "OB Store", "OB Vendor" }, new object[] { "Seal", "OB-P1", "L1", 6, 6, 1, "OB Factory", "OB Store", "OB Vendor" } },
                Ob.Rows(Ob.Service().GetPartById("OB-P11")));
            Assert.Equal(new object[] { "OB-P11", "Seal", "L2", 6, "OB Factory", "OB Store", 6, "OB-V1", "OB Vendor", "OB-A1" }, Ob.Rows(Ob.Service().GetCartonById("OB-C1")).Single());
            // Group OB-G1: three cartons of two lots at OB-A1, one (disabled) at OB-P1; OB-C4 has no group.
            Assert.Equal(new[] { new object[] { "OB-A1", 3 }, new object[] { "OB-P1", 1 } }, Ob.Rows(Ob.Service().QueryMoveCount("OB-C1")));
            // A carton with no group gives an empty table rather than an error.
            Assert.Empty(Ob.Service().QueryMoveCount("OB-C4").Rows);
        }
    }
}
