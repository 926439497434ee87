/*
 * Tests the import receiving service against the shared database fixture: each test makes a new
 * service, calls receiving, confirmation or look-up methods with the IR-* keys, and checks both
 * the returned values and the rows the calls leave behind. Classes in the "Database" collection
 * share one database, so state written by one test (receipts, confirmations, quantities) stays for
 * the others. The tests avoid clashing by each working on its own cases, bills and sure numbers.
 */
using System;
using System.Data;
using Xunit;

namespace PDAService.Tests
{
    // Import receiving by case and bill of lading (data: Data/import.sql, keys IR-*).
    [Collection("Database")]
    public class ImportReceivingTests
    {
        /// <summary>
        /// A new service per call, so nothing held by the service carries from one call to the next
        /// within a test.
        /// </summary>
        static com.garravik.PDAService Service() { return new com.garravik.PDAService(); }

        [Fact]
        public void AbroadGoodsReceiveAllReceivesCaseAndCountsBill()
        {
            object[] r = Service().AbroadGoodsReceiveAll("IR-C1", "IR-U1", "IR-BL1");
            // r[..6] copies the first six elements into a new array, so only those are compared
            // here.
            Assert.Equal(new object[] { true, "IR-BL1", false, true, true, true }, r[..6]);
            Assert.Equal(2, ((DataTable)r[6]).Rows.Count);
            // IR-C2 is still open; IR-C3 (999) is not counted: 2 cases, 1 received, 1 left.
            Assert.Equal(new object[] { false, 2, 1, 1 }, r[7..]);
            // The call passed the user key IR-U1, but the stored receiver name is IR User, and
            // IR-C1 yields two receipt rows.
            Assert.Equal(2, Database.Query("select 1 from WmsGoodsReceive where MeansOfTransID='IR-C1' and ReceiveByName='IR User'").Rows.Count);

            // Completing the bill must follow the receive above: it marks the same two IR-C1 rows
            // as indexed by IR-U1.
            Assert.True(Service().AbroadGoodsReceiveDoComplete("IR-BL1", "IR-U1"));
            Assert.Equal(2, Database.Query("select 1 from WmsGoodsReceive where MeansOfTransID='IR-C1' and IsIndex='Y' and IsIndexBy='IR-U1'").Rows.Count);
        }

        [Fact]
        public void ReceiveCountsArePackedOverSeveralBills()
        {
            // IR-BL2: C4 received (C5 of plant CN90 left out); IR-BL4: C7, C8 open, C9 received twice.
            Assert.Equal((4 << 16) + 2, Service().GetReceiveInfoByBLNumbers("IR-BL2,IR-BL4"));
            // An unknown bill adds nothing: IR-BL2 alone gives 1 case in the high 16 bits and 1
            // received in the low bits, 65537.
            Assert.Equal((1 << 16) + 1, Service().GetReceiveInfoByBLNumbers("IR-BL2,IR-NONE"));
            // An empty bill list packs to 0.
            Assert.Equal(0, Service().GetReceiveInfoByBLNumbers(""));
            // Same counts as above, unpacked: 4 cases, 2 received, 2 left.
            Assert.Equal(new object[] { true, false, 4, 2, 2 }, Service().AbroadGoodsReceiveAddBLNumber("IR-BL4", "IR-BL2,IR-BL4"));
            // An unknown bill returns false with every count null.
            Assert.Equal(new object[] { false, null, null, null, null }, Service().AbroadGoodsReceiveAddBLNumber("IR-NONE", ""));
        }

        [Fact]
        public void OpenCasesLeaveOutCancelledReceivedAndCN90()
        {
            Assert.True(Service().IsReceiveAllByBLNumberNo("IR-BL2"));
            // IR-BL4 still has open cases, so it is not fully received.
            Assert.False(Service().IsReceiveAllByBLNumberNo("IR-BL4"));
            DataTable open = Service().AbroadGoodsReceiveGetNoReceiveList("IR-BL2,IR-BL4");
            // Exactly one row, so IR-C8, counted open in the packed count of the previous test, is
            // not in this list.
            Assert.Equal("IR-C7", ((DataRow)Assert.Single(open.Rows))["MeansOfTransID"]);
            Assert.False(Service().IsExistCaseNo("IR-C5"));
            // IR-C5 is not found as a case, so receiving it fails and no bill number comes back.
            object[] unknown = Service().AbroadGoodsReceiveAll("IR-C5", "IR-U1", "");
            Assert.Equal(false, unknown[0]);
            Assert.Null(unknown[1]);
        }

        [Fact]
        public void CaseChecks()
        {
            Assert.True(Service().IsPartsCase("IR-C1", 1));
            // The second argument changes the answer for the same case.
            Assert.False(Service().IsPartsCase("IR-C1", 2));
            Assert.True(Service().IsSDTCCase("IR-C4"));
            Assert.False(Service().IsSDTCCase("IR-C9"));
            Assert.True(Service().IsExistUrgentPartByPO("IR-PO1"));
            Assert.False(Service().IsExistUrgentPartByCaseNo("IR-C2"));
            DataTable labels = Service().GetPartInfoOfSecurityLabel("IR-C1");
            Assert.Equal("S1", labels.Select("Material='IR-M1'")[0]["MG5"]);
            // A material without a label value comes back as the empty string, not DBNull.
            Assert.Equal("", labels.Select("Material='IR-M2'")[0]["MG5"]);
        }
    }

    // Import receipt confirmation.
    [Collection("Database")]
    public class ImportConfirmationTests
    {
        static com.garravik.PDAService Service() { return new com.garravik.PDAService(); }

        /// <summary>
        /// Builds the case table AbroadSureAll and CheckAbroadSureAll take; the columns are serial
        /// number, case number, done, waybill, invoice and sub-waybill, and each row starts as not
        /// done (否) with empty numbers.
        /// </summary>
        static DataTable CaseList(params string[] cases)
        {
            DataTable dt = new DataTable("cases");
            foreach (string c in new[] { "序号", "箱号", "完成", "运单号", "发票号", "分运单号" })
                dt.Columns.Add(c);
            foreach (string c in cases)
                dt.Rows.Add("1", c, "否", "", "", "");
            return dt;
        }

        [Fact]
        public void AbroadSureAllConfirmsLastReceiptOfCase()
        {
            DataTable list = CaseList();
            object[] r = Service().AbroadSureAll("IR-S13", "IR-U1", 2, false, list);
            // The list element is the same DataTable instance that was passed in; the service
            // fills it rather than returning a new one.
            Assert.Equal(new object[] { true, false, false, false, list, 3, false, false }, r);
            // The empty list gains a row for IR-C12, marked done (是), with its waybill, invoice
            // and sub-waybill numbers.
            Assert.Equal(new object[] { "1", "IR-C12", "是", "IR-R6", "IR-B6", "IR-BL6" }, list.Rows[0].ItemArray);
            Assert.Equal("IR User", Database.Query("select SureByName from WmsGoodsReceive where SureNo='IR-S13' and IsSure='是'").Rows[0][0]);
        }

        /// <summary>
        /// Rows: a quantity under the inbound and PO quantities leaves partial statuses; equal or
        /// over closes both, with over capped at the full quantity.
        /// </summary>
        [Theory]
        [InlineData("IR-S10", "IR-G11", 2.0, "240", "IR-P10", 2.0, "Part")]   // under the quantities
        [InlineData("IR-S11", "IR-G12", 10.0, "900", "IR-P20", 10.0, "ALL")]  // equal
        [InlineData("IR-S12", "IR-G13", 10.0, "900", "IR-P30", 10.0, "ALL")]  // over: capped
        public void SureReceiveBySureNoBooksInboundLineAndPOItem(string sureNo, string ib, double hrQty, string status, string po, double grQty, string poStatus)
        {
            // Each row uses its own sure number and inbound line, so the confirmations do not
            // touch one another.
            Assert.True(Service().SureReceiveBySureNo(sureNo, "IR-U1"));
            DataRow ibRow = Database.Query("select HRQty, Status from WmsIB where GUID='" + ib + "'").Rows[0];
            Assert.Equal(new object[] { hrQty, status }, ibRow.ItemArray);
            DataRow poRow = Database.Query("select GRQty, POStatus from WmsPOItem where GUID='" + po + "'").Rows[0];
            Assert.Equal(new object[] { grQty, poStatus }, poRow.ItemArray);
            // After booking, the sure number reports as confirmed.
            Assert.True(Service().IsHadSure(sureNo));
        }

        [Fact]
        public void SureReceiveBySureNoBooksEveryLineOfSdtcSureNo()
        {
            // One call books both inbound lines of the SDTC sure number in full, and both PO items
            // of IR-PO7.
            Assert.True(Service().SureReceiveBySureNo("IR-S16", "IR-U1"));
            DataTable ib = Database.Query("select HRQty, Status from WmsIB where GUID in ('IR-G14', 'IR-G15') order by GUID");
            Assert.Equal(new object[] { 5.0, "900", 7.0, "900" }, new[] { ib.Rows[0][0], ib.Rows[0][1], ib.Rows[1][0], ib.Rows[1][1] });
            DataTable po = Database.Query("select GRQty, POStatus from WmsPOItem where PurchDoc='IR-PO7' order by Item");
            Assert.Equal(new object[] { 5.0, "ALL", 7.0, "ALL" }, new[] { po.Rows[0][0], po.Rows[0][1], po.Rows[1][0], po.Rows[1][1] });
        }

        [Fact]
        public void CheckAbroadSureAllOnlyReads()
        {
            object[] r = Service().CheckAbroadSureAll("IR-S15", 0, false, CaseList("IR-C10"));
            Assert.Equal(new object[] { true, false, true, true }, r[..4]);
            Assert.Equal(new object[] { true, true, false, "IR-C10" }, r[6..]);
            // Checking does not confirm: IR-S15 is still unconfirmed afterwards.
            Assert.False(Service().IsHadSure("IR-S15"));
            // A sure number with an empty case list gives null as the third element.
            Assert.Equal(new object[] { true, true, null }, Service().CheckAbroadSureAll("IR-S14", 0, false, CaseList())[..3]);
            // An unknown sure number fails at the first element.
            Assert.Equal(false, Service().CheckAbroadSureAll("IR-NONE", 0, false, CaseList())[0]);
        }

        [Fact]
        public void SureNoChecks()
        {
            Assert.True(Service().IsNSBySureNo("IR-S15"));
            Assert.False(Service().IsNSBySureNo("IR-S10"));
            Assert.True(Service().IsSDTCBySureNo("IR-S15"));
            Assert.True(Service().IsPartsBySureNo("IR-S15"));
            Assert.False(Service().IsPartsBySureNo("IR-S12"));
            Assert.True(Service().IsExistNoSure("IR-C10"));
            Assert.False(Service().IsExistNoSure("IR-C13"));
        }
    }

    // Receipt look-ups.
    [Collection("Database")]
    public class ReceiptLookupTests
    {
        static com.garravik.PDAService Service() { return new com.garravik.PDAService(); }

        [Fact]
        public void LooksUpReceiptsByCasePOSureNoAndInboundLine()
        {
            DataTable byCase = Service().GetGoodsReceiveByCase("IR-C10");
            // Select() with no filter returns every row; the materials come back in this order.
            Assert.Equal(new[] { "IR-M1", "IR-M2", "IR-M4" }, Array.ConvertAll(byCase.Select(), r => (string)r["Material"]));
            Assert.Equal(2, Service().GetGoodsReceiveCaseByPO("IR-PO5").Rows.Count);
            // GetGoodsReceiveCaseBySureNo is keyed on RUID, the sure number of a receipt booked by case.
            string ruid = Database.Query("select RUID from WmsGoodsReceive where SureNo='IR-S12'").Rows[0][0].ToString();
            Assert.Equal("IR-C11", Service().GetGoodsReceiveCaseBySureNo(ruid).Rows[0][0]);
            // A second argument of 2 finds the IR-S10 receipt for this inbound line, and 0 finds
            // none.
            Assert.Equal("IR-S10", ((DataRow)Assert.Single(Service().GetGoodsReceiveDataByIBGUID("IR-G11", 2).Rows))["SureNo"]);
            Assert.Empty(Service().GetGoodsReceiveDataByIBGUID("IR-G11", 0).Rows);
            Assert.Equal(new[] { "IR-M1", "IR-BIN1" }, Service().GetMaterialNoAndBinBySureNo("IR-S10"));
            // An unknown sure number gives two empty strings, not nulls.
            Assert.Equal(new[] { "", "" }, Service().GetMaterialNoAndBinBySureNo("IR-NONE"));
        }

        [Fact]
        public void UpdateGRQtyOfWmsPOItemSetsQuantity()
        {
            // The stored GRQty becomes exactly 4.5, which the next line reads back through the
            // service's own PO item look-up.
            Service().UpdateGRQtyOfWmsPOItem("IR-PO6", "10", 4.5);
            Assert.Equal(4.5, Service().GetPOItemData("IR-PO6", "10").Rows[0]["GRQty"]);
        }
    }
}
