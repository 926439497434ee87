/*
 * Checks the warehouse side of the service against the shared database: put-away into bins,
 * domestic goods receiving, carton and factory look-ups, and stock returns through ChargeMaterial.
 * Each test calls PDAService methods, then reads the affected tables directly with Database.Query
 * to confirm the rows written. Ids in the 8200 range and codes with a PA- prefix mark the rows
 * these tests expect. Several assertions filter other rows out by that prefix or by id / 100 ==
 * 82.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace PDAService.Tests
{
    // Put-away to bins (SysLocate/SysStock): bin checks, recommended bin, put-away adding to stock.
    [Collection("Database")]
    public class PutAwayTests
    {
        // 5.5 is stored as 5 in the int column, as SQL Server converts it; 2 more make 7.
        [Fact]
        public void SecondPutAwayAddsToTheStock()
        {
            com.garravik.PDAService s = new com.garravik.PDAService();
            // An empty string means the bin accepts this receipt. A refusal comes back as a
            // message text.
            Assert.Equal("", s.CheckMaterialInStock("PA-B01", "PA-S1"));
            Assert.True(s.PutMaterialInStock("PA-B01", "PA-S1", "pa_u"));
            Assert.Equal("", s.CheckMaterialInStock("PA-B01", "PA-S2"));
            // A second instance does the second put-away, so the merged result cannot depend on
            // anything held by s.
            Assert.True(new com.garravik.PDAService().PutMaterialInStock("PA-B01", "PA-S2", "pa_u"));

            DataTable stock = Database.Query("select material, qty, carton_no, type, update_userid from SysStock where locate_id=8205");
            Assert.Single(stock.Rows);
            // The single SysStock row ends with the latest carton PA-S2 and the put-away user,
            // while qty is the running total 5 + 2 = 7.
            Assert.Equal(new object[] { "PA-M1", 7, "PA-S2", "InStock", "pa_u" }, stock.Rows[0].ItemArray);
            DataTable history = Database.Query("select qty, carton_no from SysHtStock where locate_id=8205");
            // The earlier row, qty 5 for carton PA-S1, is kept in SysHtStock, and history holds
            // exactly one row for this bin.
            Assert.Equal(new object[] { 5, "PA-S1" }, history.Rows.Cast<DataRow>().Single().ItemArray);
            // N marks the bin as no longer empty after the put-away.
            Assert.Equal("N", Database.Query("select locate_empty from SysLocate where locate_id=8205").Rows[0][0]);
        }

        // An SDTC receipt is stocked under its SureNo with the sum of its rows; an unknown one is refused.
        [Fact]
        public void SdtcReceiptIsStockedAsOneRowUnderItsSureNo()
        {
            com.garravik.PDAService s = new com.garravik.PDAService();
            // An unknown receipt returns false and stocks nothing.
            Assert.False(s.PutMaterialInStock("PA-D02", "PA-NONE", "pa_u"));
            Assert.True(s.PutMaterialInStock("PA-D02", "PA-S4", "pa_u"));
            DataTable stock = Database.Query("select material, qty, carton_no from SysStock where locate_id=8209");
            // The material column takes the SureNo in place of a material number, and carton_no
            // holds the same SureNo.
            Assert.Equal(new object[] { "PA-S4", 3, "PA-S4" }, stock.Rows.Cast<DataRow>().Single().ItemArray);
        }

        [Theory]
        [InlineData("PA-B01", "PA-NONE", "获取收货信息错误！")]
        [InlineData("PA-NONE", "PA-S1", "货位不存在！")]
        [InlineData("PA-B02", "PA-S1", "非SDTC货位，只能放一种物料！")]
        [InlineData("PA-B03", "PA-S1", "非SDTC货位，不能放多种物料！")]
        [InlineData("PA-D01", "PA-S1", "")]
        public void CheckMaterialInStockRules(string locate, string sureNo, string expected)
        {
            // Each case uses a new service instance. An empty expectation means the bin accepts
            // the receipt, and any other value is the refusal message.
            Assert.Equal(expected, new com.garravik.PDAService().CheckMaterialInStock(locate, sureNo));
        }

        // Nearest empty small bin by distance, same first letter first, skipped bins left out.
        [Theory]
        [InlineData("PA-P01", "", "PA-A01")]
        [InlineData("PA-P01", "'PA-A01'", "PA-A02")]
        [InlineData("QPA-P02", "", "PA-A02")]
        [InlineData("", "", "")]
        public void GetSysRecommandLocatePicksNearestEmptyBin(string pLocate, string skip, string expected)
        {
            // skip holds bin names in single quotes, so 'PA-A01' removes that bin and the next
            // nearest, PA-A02, is chosen. For QPA-P02 the test expects PA-A02 as well, and an
            // empty starting bin yields an empty string.
            Assert.Equal(expected, new com.garravik.PDAService().GetSysRecommandLocate(pLocate, skip));
        }

        [Fact]
        public void BinFlags()
        {
            com.garravik.PDAService s = new com.garravik.PDAService();
            // The bin's distance comes back as a double, with 0.0 for an unknown bin.
            Assert.Equal(8262.5, s.GetLocateDistance("PA-A02"));
            Assert.Equal(0.0, s.GetLocateDistance("PA-NONE"));
            // Each flag is checked on one bin that has the property and on one that lacks it or
            // does not exist.
            Assert.True(s.IsSmallLocate("PA-A01"));
            Assert.False(s.IsSmallLocate("PA-P01"));
            Assert.True(s.IsSDTCLocate("PA-D01"));
            Assert.False(s.IsSDTCLocate("PA-A01"));
            Assert.True(s.IsExistsLocate("PA-A01"));
            Assert.False(s.IsExistsLocate("PA-NONE"));
        }
    }

    // Domestic receiving by PO, vendor and PO look-up.
    [Collection("Database")]
    public class DomesticReceivingTests
    {
        [Fact]
        public void ReceiveByIBItemWritesReceiptAndShowsOnPO()
        {
            com.garravik.PDAService s = new com.garravik.PDAService();
            // The return value is the number of receipts written: 1 for IB id 8201 received with
            // quantity 4.
            Assert.Equal(1, s.CivilGoodsReceiveByIBItem("8201", "4", "pa_u"));
            DataTable gr = Database.Query("select RUID, SureNo, MeansOfTransID, Vendor, Plnt, Bin, MG5, IsUrgent, IsNeedPrintSmall, GRQty, DeliveryQuantity, ReceiveByName, IsSure from WmsGoodsReceive where IBGUID='PA-G1' and Remark is null");
            DataRow row = gr.Rows.Cast<DataRow>().Single();
            // SureNo is filled from the row's own RUID, so the two match after the insert.
            Assert.Equal(row["RUID"].ToString(), row["SureNo"]);
            // Skip(2) drops RUID and SureNo. The rest shows GRQty 4 received against a
            // DeliveryQuantity of 10, and ReceiveByName holds the user's name (Put User) and not
            // the id pa_u.
            Assert.Equal(new object[] { "O00001", "PA-V1", "CN10", "PA-P01", "K1", "是", "是", 4.0, 10.0, "Put User", "否" }, row.ItemArray.Skip(2).ToArray());

            // Open lines in POItem number order, the closed one left out, with the received quantity.
            DataTable po = s.GetIBByPO("PA-PO00001");
            // POItem 9 precedes 10, so the lines sort numerically. As text, 10 would come first.
            Assert.Equal(new[] { "9", "10" }, po.Rows.Cast<DataRow>().Select(r => r["POItem"].ToString()));
            Assert.Equal(4.0, po.Rows[1]["HRQty"]);
            Assert.Equal(4.0, s.GetIBByPOAndItem("PA-PO00001", "10").Rows[0]["HRQty"]);
        }

        [Fact]
        public void ReceiveOfUnknownIBWritesNothing()
        {
            // An IB id with no inbound row writes nothing and returns 0.
            Assert.Equal(0, new com.garravik.PDAService().CivilGoodsReceiveByIBItem("8299", "1", "pa_u"));
        }

        [Fact]
        public void CustomReceiptNeedsKnownMaterial()
        {
            com.garravik.PDAService s = new com.garravik.PDAService();
            // An unknown material is refused with a message and writes no row.
            Assert.Equal("物料号不存在！", s.CivilCustomeReceiveByMaterial("PA-G9", "PA-NOPE", 1, "pa_u"));
            // An empty string means success. The fractional quantity 2.5 is stored as given.
            Assert.Equal("", s.CivilCustomeReceiveByMaterial("PA-G9", "PA-M1", 2.5, "pa_u"));
            DataRow row = Database.Query("select RUID, SureNo, Material, Bin, GRQty, DeliveryQuantity, Remark from WmsGoodsReceive where IBGUID='PA-G9'").Rows.Cast<DataRow>().Single();
            Assert.Equal(row["RUID"].ToString(), row["SureNo"]);
            // A custom receipt takes the material's bin PA-P01, sets both GRQty and
            // DeliveryQuantity to the given quantity, and fills Remark.
            Assert.Equal(new object[] { "PA-M1", "PA-P01", 2.5, 2.5, "自定义" }, row.ItemArray.Skip(2).ToArray());
        }

        [Fact]
        public void UpdateSureNoByGUIDCopiesRUID()
        {
            // The method returns nothing, so its effect is checked by reading the row back.
            new com.garravik.PDAService().UpdateSureNoByGUID("PA-GR9");
            DataRow row = Database.Query("select RUID, SureNo from WmsGoodsReceive where GUID='PA-GR9'").Rows[0];
            Assert.Equal(row["RUID"].ToString(), row["SureNo"]);
        }

        [Fact]
        public void InboundAndMaterialLookUps()
        {
            com.garravik.PDAService s = new com.garravik.PDAService();
            Assert.Equal("PA-G1", s.GetIBDataByID("8201").Rows[0]["GUID"]);
            Assert.Equal("PA-M2", s.GetIBDataByGUID("PA-G2").Rows[0]["Material"]);
            Assert.Equal("900", s.GetIBDataByPoAndItem("PA-PO00001", "30").Rows[0]["Status"]);
            Assert.Equal("K1", s.GetMaterialData("PA-M1").Rows[0]["MG5"]);
            Assert.Equal("是", s.GetMaterialOtherData("PA-M1").Rows[0]["IsNeedPrintSmall"]);
            Assert.True(s.IsExistsViewWmsMappingSOIBInfo("8201"));
            // The check is true only for an IB id found in the view.
            Assert.False(s.IsExistsViewWmsMappingSOIBInfo("8202"));
            Assert.Equal("PA-P01", s.GetBinByMaterial("PA-M1"));
            // An empty string stands both for a known material without a bin and for an unknown
            // material.
            Assert.Equal("", s.GetBinByMaterial("PA-M2"));
            Assert.Equal("", s.GetBinByMaterial("PA-NOPE"));
        }

        // Vendor names match anywhere, in any case; only PO lines not fully received are listed.
        [Fact]
        public void VendorAndOpenPOLookUp()
        {
            com.garravik.PDAService s = new com.garravik.PDAService();
            // Vendors from other data may match the same text, so the results are narrowed to the
            // PA- prefix and sorted before comparing.
            Assert.Equal(new[] { "PA-V1", "PA-V2" }, s.CivilGetVendor("pa vendor").Rows.Cast<DataRow>().Select(r => r["VendorNo"].ToString()).Where(v => v.StartsWith("PA-")).OrderBy(v => v));
            // Sorting removes any dependence on the order in which the method returns the POs.
            Assert.Equal(new[] { "PA-PO00001", "PA-PO00002" }, s.CivilGetPOByVendor("PA-V1").Rows.Cast<DataRow>().Select(r => r["PurchDoc"].ToString()).OrderBy(v => v));
        }
    }

    // Carton and bin look-up for moves (enabled rows only), factory list.
    [Collection("Database")]
    public class CartonBinFactoryTests
    {
        [Fact]
        public void CartonAndBinLookUp()
        {
            com.garravik.PDAService s = new com.garravik.PDAService();
            DataRow carton = s.GetPartInfByCartonNo("PA-C1").Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { "PA-O1", 15, "PA-L1", "PA-PN1", "PA-W1", "PA Factory", 20 },
                new[] { "order_no", "boxqty", "locate_name", "part_no", "warehouse_name", "factory_name", "snpQty" }.Select(c => carton[c]));
            Assert.Equal("PA-F1", s.GetLocateInfByLocateName("PA-L1").Rows.Cast<DataRow>().Single()["factory_code"]);
            // The look-up yields an empty table for PA-L2 and does not throw.
            Assert.Empty(s.GetLocateInfByLocateName("PA-L2").Rows);
        }

        [Fact]
        public void FactoryListsEnabledOrAll()
        {
            com.garravik.PDAService s = new com.garravik.PDAService();
            // Integer division keeps factory ids 8200–8299 (8201 / 100 == 82) and drops all other
            // factories. GetFactoryInfo lists 8201 alone, while GetAllFactory also has 8202.
            Assert.Equal(new[] { 8201 }, s.GetFactoryInfo().Rows.Cast<DataRow>().Select(r => (int)r["factory_id"]).Where(id => id / 100 == 82));
            Assert.Equal(new[] { 8201, 8202 }, s.GetAllFactory().Rows.Cast<DataRow>().Select(r => (int)r["factory_id"]).Where(id => id / 100 == 82).OrderBy(id => id));
        }
    }

    // Stock return: look-ups and ChargeMaterial's full, partial and by-carton removals.
    [Collection("Database")]
    public class StockReturnTests
    {
        [Fact]
        public void ChargeAllEmptiesBinAndCountsBinZero()
        {
            // Quantity 99 with an empty SureNo removes all PA-M8 stock in PA-R3, and the call
            // returns true.
            Assert.True(new com.garravik.PDAService().ChargeMaterial("PA-Z1", "PA-R3", "PA-M8", 99, "", "pa_u"));
            Assert.Empty(Database.Query("select 1 from SysStock where locate_id=8213").Rows);
            // History holds each carton before and after the stamp.
            DataTable history = Database.Query("select carton_no, type from SysHtStock where locate_id=8213 order by carton_no, type");
            // Ordering by carton and then by type puts each carton's row without a type before its
            // ChargeAll row, which gives this fixed sequence.
            Assert.Equal(new[] { "PA-S81:", "PA-S81:ChargeAll", "PA-S82:", "PA-S82:ChargeAll" }, history.Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1]));
            // The emptied bin is marked Y and its update_counter is 0. Bin 8219's update_counter
            // is expected at 4 after the same call.
            Assert.Equal(new object[] { "Y", 0 }, Database.Query("select locate_empty, update_counter from SysLocate where locate_id=8213").Rows[0].ItemArray);
            Assert.Equal(4, Database.Query("select update_counter from SysLocate where locate_id=8219").Rows[0][0]);
        }

        [Fact]
        public void ChargePartLeavesOneRemainderRow()
        {
            // Charging 3 with no SureNo leaves one row of qty 7 whose carton_no is the material
            // number itself, with status C and type ChargeSubs. Two history rows are written for
            // the bin.
            Assert.True(new com.garravik.PDAService().ChargeMaterial("", "PA-R4", "PA-M8", 3, "", "pa_u"));
            DataRow row = Database.Query("select qty, status, carton_no, type from SysStock where locate_id=8214").Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { 7, "C", "PA-M8", "ChargeSubs" }, row.ItemArray);
            Assert.Equal(2, Database.Query("select 1 from SysHtStock where locate_id=8214").Rows.Count);
            // The bin still holds stock, so it stays N.
            Assert.Equal("N", Database.Query("select locate_empty from SysLocate where locate_id=8214").Rows[0][0]);
        }

        [Fact]
        public void ChargeBySureNoRemovesOnlyThatCarton()
        {
            // A SureNo limits the charge to that carton: PA-S85 is removed and PA-S86 remains in
            // bin 8215.
            Assert.True(new com.garravik.PDAService().ChargeMaterial("", "PA-R5", "PA-M8", 1, "PA-S85", "pa_u"));
            Assert.Equal("PA-S86", Database.Query("select carton_no from SysStock where locate_id=8215").Rows.Cast<DataRow>().Single()[0]);
            // max(type) over the carton's history rows returns ChargeByNo, the stamp for a removal
            // by carton.
            Assert.Equal("ChargeByNo", Database.Query("select max(type) from SysHtStock where carton_no='PA-S85'").Rows[0][0]);
        }

        [Fact]
        public void ChargeWithoutStockWritesNothing()
        {
            // With no matching stock the call returns false and leaves no history for bin 8217.
            Assert.False(new com.garravik.PDAService().ChargeMaterial("PA-Z1", "PA-R6", "PA-M8", 1, "", "pa_u"));
            Assert.Empty(Database.Query("select 1 from SysHtStock where locate_id=8217").Rows);
        }

        [Fact]
        public void StockLookUps()
        {
            com.garravik.PDAService s = new com.garravik.PDAService();
            Assert.Equal("PA-M6", s.GetMaterialBySureNo("PA-S62"));
            Assert.Equal("", s.GetMaterialBySureNo("PA-NONE"));
            // Quantities are ints, and a carton that is not in the named bin gives 0.
            Assert.Equal(6, s.GetStockQtyByLocateNameAndSureNo("PA-R1", "PA-S62"));
            Assert.Equal(0, s.GetStockQtyByLocateNameAndSureNo("PA-R2", "PA-S62"));
            Assert.Equal(10, s.GetStockQtyByLocateNameAndMaterial("PA-R1", "PA-M6"));
            // The bin total of 11 covers every material in PA-R1, against 10 for PA-M6 alone.
            Assert.Equal(11, s.GetStockQtyByLocateName("PA-R1"));
            Assert.Equal(0, s.GetStockQtyByLocateName("PA-R7"));
            Assert.Equal(2, s.GetSureNoCount("PA-R1", "PA-M6"));
            Assert.Equal(0, s.GetSureNoCount("PA-R1", "PA-NONE"));
            Assert.Equal(3, s.GetMaterialCountByLocateName("PA-R1"));
            Assert.Equal(0, s.GetMaterialCountByLocateName("PA-R7"));
            // GetMaterialCount takes a numeric locate id, where GetMaterialCountByLocateName takes
            // a name.
            Assert.Equal(3, s.GetMaterialCount(8211));
            Assert.Equal("PA-R2", s.GetRLocateNameBySureNo("PA-S63"));
            // Each of these look-ups returns an empty string, not null, when nothing matches.
            Assert.Equal("", s.GetRLocateNameBySureNo("PA-NONE"));
            Assert.Equal("PA-Z0", s.GetPLocateNameByMaterial("PA-M6"));
            Assert.Equal("", s.GetPLocateNameByMaterial("PA-NONE"));
            Assert.Equal("PA-M6", s.GetMaterialByPLocateName("PA-Z0"));
            Assert.Equal("", s.GetMaterialByPLocateName("PA-NONE"));
        }

        // Oldest date_code first, skipping the listed bins.
        [Theory]
        [InlineData("", "PA-R2")]
        [InlineData("'PA-R2'", "PA-R1")]
        [InlineData("PA-R2, PA-R1", "")]
        public void FifoBinOfMaterial(string skip, string expected)
        {
            // An empty result means no bin is left after the skipped ones are removed.
            Assert.Equal(expected, new com.garravik.PDAService().GetFifoRLocateNameByMaterial("PA-M6", skip));
        }

        [Fact]
        public void RefreshMarksOnlyABinWithoutStockEmpty()
        {
            com.garravik.PDAService s = new com.garravik.PDAService();
            // Refreshing bin 8211, which still holds stock, returns false. For 8218, which has
            // none, it returns true and sets locate_empty to Y.
            Assert.False(s.RefrenshLocateStatus(8211));
            Assert.True(s.RefrenshLocateStatus(8218));
            Assert.Equal("Y", Database.Query("select locate_empty from SysLocate where locate_id=8218").Rows[0][0]);
            // IncStockPCounter takes a bin name and raises that bin's update_counter. PA-Z0 is row
            // 8216, which is checked at 4 afterwards.
            s.IncStockPCounter("PA-Z0");
            Assert.Equal(4, Database.Query("select update_counter from SysLocate where locate_id=8216").Rows[0][0]);
        }
    }
}
