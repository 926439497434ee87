/*
 * Runs the procedure-backed jobs of PDAService on PRC-prefixed rows in the shared Database
 * collection. Most calls return a DataTable whose first row carries r_code, which Code reads. A
 * step that is accepted gives 0 and a refused one gives 1, so a receive, confirm or move repeated
 * on the same data shows 0 then 1. Results are checked through other service look-ups, mainly
 * GetPartInfByCartonNo through Locate, and through raw SQL through Scalar.
 */
using System;
using System.Data;
using Xunit;

namespace PDAService.Tests
{
    // The jobs served by stored procedures (db/garravik_wms.sql), on the data in Data/procedures.sql.
    [Collection("Database")]
    public class ProcedureTests
    {
        private static com.garravik.PDAService Service()
        {
            return new com.garravik.PDAService();
        }

        private static int Code(DataTable result)
        {
            // Convert.ToInt32 takes r_code whether it comes back as a number or as numeric text;
            // an empty result throws at Rows[0].
            return Convert.ToInt32(result.Rows[0]["r_code"]);
        }

        private static object Scalar(string sql)
        {
            // First column of the first row, so the query must return at least one row.
            return Database.Query(sql).Rows[0][0];
        }

        private static string Locate(string cartonNo)
        {
            DataTable info = Service().GetPartInfByCartonNo(cartonNo);
            // Gives null when the carton has no stock row, so a carton that has left stock reads
            // as null instead of throwing.
            return info.Rows.Count == 0 ? null : info.Rows[0]["locate_name"].ToString();
        }

        [Fact]
        public void ReceiveByCaseNo()
        {
            Service().ReceiveByCaseNo("PRC-CASE1", "prc_u");
            // PRC-CASE1 is received twice and still has 2 rows afterwards.
            Service().ReceiveByCaseNo("PRC-CASE1", "prc_u");
            DataTable rows = Service().GetGoodsReceiveDataByCase("PRC-CASE1");
            Assert.Equal(2, rows.Rows.Count);
            DataRow first = rows.Select("Material='PRC-M1'")[0];
            // On this case each row's SureNo equals its own RUID. On PRC-CASE2, which IsSDTCCase
            // flags, both rows share a single SureNo.
            Assert.Equal(first["RUID"].ToString(), first["SureNo"].ToString());
            Assert.Equal("PRC-BIN1", first["Bin"]);
            Assert.Equal("PRC Vendor", first["VendorName"]);
            Assert.Equal("否", first["IsSure"]);
            Assert.Equal("否", first["IsPrintBig"]);
            Assert.Equal("PRC User", first["ReceiveByName"]);
            Assert.True(Service().IsReceiveByCaseNo("PRC-CASE1"));
            Assert.True(Service().IsExistNoSure("PRC-CASE1"));

            Service().ReceiveByCaseNo("PRC-CASE2", "prc_u");
            DataTable sdtc = Service().GetGoodsReceiveDataByCase("PRC-CASE2");
            Assert.Equal(2, sdtc.Rows.Count);
            Assert.Equal(sdtc.Rows[0]["SureNo"], sdtc.Rows[1]["SureNo"]);
            Assert.True(Service().IsSDTCCase("PRC-CASE2"));
        }

        [Fact]
        public void CartonReceivingAndQualityCheck()
        {
            Assert.Equal(1, Code(Service().ReceiveCarton("PRC-NONE", "", 10, "77", 7701)));
            Assert.Equal(0, Code(Service().ReceiveCarton("PRC-C1", "", 10, "77", 7701)));
            Assert.Equal(1, Code(Service().ReceiveCarton("PRC-C1", "", 10, "77", 7701)));
            Assert.Equal(0, Code(Service().ReceiveCartonGroup("PRC-C2", "PRC-G1", 0, "77", 7701)));
            Assert.Equal(1, Code(Service().ReceiveCartonGroup("PRC-C2", "PRC-G1", 0, "77", 7701)));
            Assert.Equal("PRC-SH", Locate("PRC-C3"));
            DataTable day = Service().GetDayReceivedInfo("PRC-C1");
            // Looked up by one carton, the day totals report 3 cartons and 30 pieces.
            Assert.Equal(30, Convert.ToInt32(day.Rows[0]["rec_qty"]));
            Assert.Equal(3, Convert.ToInt32(day.Rows[0]["rec_carton_qty"]));

            Assert.Equal(0, Code(Service().ConfirmReceive(7701)));
            Assert.Equal(1, Code(Service().ConfirmReceive(7701)));
            Assert.Single(Service().GetQcCartonInfo("PRC-C2").Rows);
            DataRow qc = Service().GetQcList().Select("order_no='PRC-ORD1'")[0];
            Assert.Equal(3, Convert.ToInt32(qc["carton_qty"]));
            // A null table of rejects still confirms PRC-ORD1 with an empty message, after which
            // PRC-C1 shows status D.
            Assert.Equal("", Service().ConfirmQcOrder("PRC-ORD1", "7701", null));
            Assert.Equal("D", Service().GetPartInfByCartonNo("PRC-C1").Rows[0]["status"]);
        }

        private static DataTable Cartons(params object[][] rows)
        {
            DataTable dt = new DataTable();
            // Every column is an untyped string column, and locate_no holds the target location
            // name.
            foreach (string c in new[] { "carton_no", "part_id", "part_no", "lot_no", "qty", "locate_no", "vendor_id" })
                dt.Columns.Add(c);
            foreach (object[] row in rows)
                dt.Rows.Add(row);
            return dt;
        }

        [Fact]
        public void StorageOfPurchasedAssembledAndFinishedCartons()
        {
            // The sta_order_no of a stored carton starts with NC followed by today's date as
            // yyyyMMdd.
            string prefix = "NC" + DateTime.Now.ToString("yyyyMMdd");
            Assert.True(Service().NcCart_Storage(Cartons(new object[] { "PRC-N1", "7701", "PRC-P-1", "PRC-L1", "8", "PRC-A1", "1" })));
            // An unknown location name still books the carton, which is then found at PRC-SH.
            Assert.True(Service().NcCart_Storage(Cartons(new object[] { "PRC-N2", "7701", "PRC-P-1", "PRC-L1", "8", "PRC-NOWHERE", "1" })));
            // A carton with no stock row stops the whole booking: the cartons before it stay where they were.
            Assert.Throws<IndexOutOfRangeException>(() => Service().NcCart_Storage(Cartons(new object[] { "PRC-N2", "7701", "PRC-P-1", "PRC-L1", "8", "PRC-A1", "1" },
                new object[] { "PRC-NONE", "7701", "PRC-P-1", "PRC-L1", "8", "PRC-A1", "1" })));
            DataRow n1 = Service().CheckNC_Cart_no("PRC-N1", "DJ").Rows[0];
            Assert.Equal("PRC-A1", n1["locate_name"]);
            Assert.StartsWith(prefix, n1["sta_order_no"].ToString());
            Assert.Equal("PRC-SH", Locate("PRC-N2"));
            Assert.NotEqual(n1["sta_order_no"], Scalar("select max(order_no) from g_nc_listMain where type_code='D'"));

            // Both cartons go to the bin named in the second argument, and the call answers "1".
            // An unknown bin such as PRC-NOWHERE gives "0".
            Assert.Equal("1", Service().NcZLCart_Storage(Cartons(new object[] { "PRC-Z1", "7702", "PRC-P-2", "PRC-L2", "5", "", "1" },
                new object[] { "PRC-Z2", "7702", "PRC-P-2", "PRC-L2", "20", "", "1" }), "PRC-B1"));
            Assert.Equal("PRC-B1", Locate("PRC-Z1"));
            // boxqty follows the carton's own qty of 5.
            Assert.Equal(5, Convert.ToInt32(Service().GetPartInfByCartonNo("PRC-Z1").Rows[0]["boxqty"]));
            Assert.Equal("PRC-B1", Locate("PRC-Z2"));
            Assert.Equal("0", Service().NcZLCart_Storage(Cartons(new object[] { "PRC-Z1", "7702", "PRC-P-2", "PRC-L2", "5", "", "1" }), "PRC-NOWHERE"));
            // A disabled location is found as the caller finds it.
            Assert.Equal("1", Service().NcZLCart_Storage(Cartons(new object[] { "PRC-Z3", "7702", "PRC-P-2", "PRC-L2", "5", "", "1" }), "PRC-OFF"));
            Assert.Equal("PRC-OFF", Locate("PRC-Z3"));

            Assert.Single(Service().GetCaronNoAll("PRC-F1").Rows);
            // Only carton_no is filled in; the other columns are empty strings.
            Assert.True(Service().FGrk(Cartons(new object[] { "PRC-F1", "", "", "", "", "", "" }), "7702"));
            Assert.Empty(Service().GetCaronNoAll("PRC-F1").Rows);
            Assert.Equal("PRC-A1", Locate("PRC-F1"));
            // The finished carton's active NC detail line has an order number of FG followed by
            // today's date.
            Assert.StartsWith("FG" + DateTime.Now.ToString("yyyyMMdd"), Scalar("select order_no from g_nc_listDetail where carton_no='PRC-F1' and enabled='Y'").ToString());
        }

        [Fact]
        public void PutAwayAndLocationLists()
        {
            // MtPutaway places PRC-D1 at PRC-P1. MtPutaway1 refuses PRC-P1 but accepts PRC-A2. The
            // calls with PRC-W1 and with an unknown carton are refused.
            Assert.Equal(0, Code(Service().MtPutaway("PRC-P1", "PRC-D1", 7701)));
            Assert.Equal(1, Code(Service().MtPutaway1("PRC-P1", "PRC-D2", 7701)));
            Assert.Equal(0, Code(Service().MtPutaway1("PRC-A2", "PRC-D2", 7701)));
            Assert.Equal(1, Code(Service().MtPutaway("PRC-A2", "PRC-W1", 7701)));
            Assert.Equal(1, Code(Service().MtPutaway("PRC-A2", "PRC-NONE", 7701)));
            Assert.Equal("PRC-P1", Locate("PRC-D1"));
            // After put-away PRC-D2 has status E, plus one history row under 7701.
            Assert.Equal("E", Service().GetPartInfByCartonNo("PRC-D2").Rows[0]["status"]);
            Assert.Equal(1, Convert.ToInt32(Scalar("select count(*) from sys_ht_stock where carton_no='PRC-D2' and locate_id=7701")));
            DataTable cartons = Service().GetCartonList("PRC-A2");
            Assert.Single(cartons.Rows);
            Assert.Equal("PRC-D2", cartons.Rows[0]["carton_no"]);
            DataTable parts = Service().GetPartList("PRC-A2");
            Assert.Equal("PRC-P-1", parts.Rows[0]["part_no"]);
            Assert.Equal(10, Convert.ToInt32(parts.Rows[0]["qty"]));
        }

        [Fact]
        public void LineFeeding()
        {
            Assert.Equal(0, Code(Service().ValidateLineLocate("PRC-L1")));
            Assert.Equal(1, Code(Service().ValidateLineLocate("PRC-A1")));
            // Four pieces go from PRC-E1 to line PRC-L1. Seven are then refused and the carton
            // keeps 6, so it held 10. PRC-A1 is refused as a line, and taking the last 6 removes
            // the stock row.
            Assert.Equal(0, Code(Service().MtPrd("PRC-L1", "PRC-E1", "4", 7701, 77)));
            Assert.Equal(1, Code(Service().MtPrd("PRC-L1", "PRC-E1", "7", 7701, 77)));
            Assert.Equal(1, Code(Service().MtPrd("PRC-A1", "PRC-E1", "1", 7701, 77)));
            DataTable info = Service().GetPartInfByCartonNo("PRC-E1");
            Assert.Equal("PRC-L1", info.Rows[0]["locate_name"]);
            Assert.Equal(6, Convert.ToInt32(info.Rows[0]["boxqty"]));
            Assert.Equal(0, Code(Service().MtPrd("PRC-L1", "PRC-E1", "6", 7701, 77)));
            Assert.Empty(Service().GetPartInfByCartonNo("PRC-E1").Rows);
        }

        [Fact]
        public void SerialAndTrayCheck()
        {
            Assert.Equal(0, Code(Service().ValidateSerialNo("PRC-SN1", 7701)));
            Assert.Equal(1, Code(Service().ValidateSerialNo("PRC-SNX", 7701)));
            Assert.Equal(0, Code(Service().ValidateTray("PRC-SN1", "PRC-TRAY1", 7701)));
            // The tray accepts PRC-SN1 but refuses PRC-SN2.
            Assert.Equal(1, Code(Service().ValidateTray("PRC-SN2", "PRC-TRAY1", 7701)));
        }

        [Fact]
        public void MovesBetweenLocations()
        {
            Assert.Equal(0, Code(Service().MtMoveSingle("PRC-MV1", "PRC-MV2", "PRC-M1", 7701)));
            // After the first move PRC-M1 is at PRC-MV2, and the same move from PRC-MV1 is then
            // refused.
            Assert.Equal(1, Code(Service().MtMoveSingle("PRC-MV1", "PRC-MV2", "PRC-M1", 7701)));
            Assert.Equal("PRC-MV2", Locate("PRC-M1"));
            Assert.Equal(1, Code(Service().MtMoveSingleJLC("PRC-MV1", "PRC-MVX", "PRC-M2", 7701, 77, "Y")));
            Assert.Equal(0, Code(Service().MtMoveSingleJLC("PRC-MV1", "PRC-MV3", "PRC-M2", 7701, 77, "Y")));
            // PRC-M3 is not named in the move of PRC-M2, yet it is found at PRC-MV3 afterwards.
            Assert.Equal("PRC-MV3", Locate("PRC-M3"));
            Assert.Equal(0, Code(Service().MtMoveBatch("PRC-MV3", "PRC-MV2", 0, 7701)));
            // A second batch move from PRC-MV3 is refused after the first, and PRC-MV2 then lists
            // 3 cartons.
            Assert.Equal(1, Code(Service().MtMoveBatch("PRC-MV3", "PRC-MV2", 0, 7701)));
            Assert.Equal(3, Service().GetCartonList("PRC-MV2").Rows.Count);
        }
    }
}
