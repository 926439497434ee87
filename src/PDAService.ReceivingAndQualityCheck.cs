/*
 * Handles warehouse receiving and quality check for the PDA service. Labels are printed by writing
 * BarTender helper text files and then printing a label template, with all of it serialized on
 * _lock_print_object. Imported goods are scanned by case number, BL number or sure number, and the
 * results come back as object arrays with fixed slots. Domestic receipts insert unconfirmed
 * WmsGoodsReceive rows, give each a sure number through UpdateSureNoByGUID, and are later
 * confirmed by SureReceiveBySureNo, which adds the received quantities to the IB and PO item rows.
 * Carton receiving and QC confirmation run stored procedures or batched SQL through the shared
 * _database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.IO;

using DataAccessLayer;
using Utility;

namespace com.garravik
{
    public partial class PDAService
    {
        /// <summary>
        /// 判断是否从国际进来的件 如果是国际库 无法打印
        /// </summary>
        /// <param name="IBGUID"></param>
        /// <param name="userNo"></param>
        /// <returns></returns>
        public bool PrintLabelByIBGUID(string IBGUID, string userNo, int type)
        {
            // Loads the receipt rows for this IB GUID and type; these same rows are what
            // PrintLabelByData prints from.
            DataTable dtReceive = this.GetGoodsReceiveDataByIBGUID(IBGUID, type);
            // No label is printed and false is returned when CheckDataValid rejects the receipt
            // table.
            if (!this.CheckDataValid(dtReceive))
            {
                return false;
            }
            return this.PrintLabelByData(dtReceive, userNo, type);


        }

        /// <summary>
        /// 打印小标签
        /// </summary>
        /// <param name="material">物料号</param>
        /// <param name="pageCount">打印份数</param>
        public void PrintSmallLabelByMaterial(String material, int pageCount)
        {
            // The .btw template reads its data from the SmallLabel.txt helper file, so both paths
            // must point into the same LabelPath folder.
            String labelFull = Path.Combine(LabelPath, "SmallLabel.btw");
            String labelHelpTxtFull = Path.Combine(LabelPath, "SmallLabel.txt");
            StringBuilder sb = new StringBuilder();
            // One line is written per copy, so for material "A1" and pageCount 3 the file holds
            // "A1\r\nA1\r\nA1\r\n". A pageCount of 0 or less writes an empty file but still runs
            // the print.
            for (int i = 0; i < pageCount; i++)
            {
                sb.Append(material);
                sb.Append("\r\n");
            }
            // Every print method shares these fixed helper file names, so the write-print-clear
            // sequence must not interleave with another thread's sequence.
            lock (_lock_print_object)  //添加线程锁
            { 
                //先写入打印文件
                BarTenderPrint.WriteFile(labelHelpTxtFull, sb.ToString(), Encoding.UTF8, false);
                //打印
                BarTenderPrint.Print(BarTenderPath, labelFull);
                //清空打印文件
                BarTenderPrint.WriteFile(labelHelpTxtFull, null, Encoding.UTF8, false);
            }
        }

        /// <summary>
        /// Empties the big, simple and small label helper files, so a template printed before new
        /// data is written finds no leftover rows.
        /// </summary>
        public void PrintInitLabel()
        {
            // Uses the same lock as the printing methods, so a file is never cleared while a print
            // is reading it.
            lock (_lock_print_object)  //添加线程锁
            {
                BarTenderPrint.WriteFile(Path.Combine(LabelPath, "BigLabel.txt"), null, Encoding.UTF8, false);
                BarTenderPrint.WriteFile(Path.Combine(LabelPath, "SimpleLabel.txt"), null, Encoding.UTF8, false);
                BarTenderPrint.WriteFile(Path.Combine(LabelPath, "SmallLabel.txt"), null, Encoding.UTF8, false);
            }
        }

        /// <summary>
        /// 扫描箱号，接收所有分运单，返回提示信息和件数。检查箱号、是否接收、零件件、SDTC件、急件、特殊零件号
        /// [0].(bool)“箱号”是否存在
        /// [1].(string)根据箱号查询出的分运单号，判断值是否为空
        /// [2].(bool)根据箱号判断是否已接收
        /// [3].(bool)判断是否零件件(0-非零件件/1-零件件)
        /// [4].(bool)判断是否SDTC件(0-不是SDTC件/1-是SDTC件)
        /// [5].(bool)判断是否急件(0-不是/1-是)
        /// [6].(string)取出需打印安全标签的信息，判断值是否为空
        /// [7].(bool)判断分运单所有零件件是否全到
        /// [8].(int)根据分运单集合判断此次需接收的件数 [9].已接收件数 [10]剩余件数
        /// </summary>
        public object[] AbroadGoodsReceiveAll(String MeansOfTransID, String UserNo, String strBLNumbers)
        {

#region 方法内部使用 变量定义
            // Slots that are not reached before an early return stay null. The caller must check
            // [0] and then [1] before reading the later slots.
            object[] arrRes = new object[11];

            // A case number that is not found sets only [0]=false and returns at once.
            bool isExistCaseNo = IsExistCaseNo(MeansOfTransID); //判断此箱号是否存在

            arrRes[0] = isExistCaseNo;
            if (!isExistCaseNo)
            {
                // Nothing is received and nothing else is looked up for a case number that does
                // not exist.
                return arrRes;
            }
                    //[8] 需接收 // [9]:已接收 // [10]:剩余 [7]分运单下所有件是否已到
                    int receiveInfo; bool isReceiveAllByBLNumberNo; int allReceiveNum; int alredyReceiveNum; int residueReceiveNum;

#endregion
            //[1]分运单号
            string blNumber = GetBLNumberByCaseNo(MeansOfTransID);
            // The method returns early only when the BL number equals string.Empty, and in that
            // case [2] to [10] stay null.
            arrRes[1] = blNumber;
            if (blNumber == string.Empty)
            {
                return arrRes;
            }
                    //[2]是否已接收
            bool isReceive = IsReceiveByCaseNo(MeansOfTransID);
            // [2] holds the state from before this call, so a case received by this scan still
            // reports false here.
            arrRes[2] = isReceive;
            if (!isReceive)
            {
                // The case is received only on the first scan, so repeated scans of the same case
                // do not receive it twice.
                this.ReceiveByCaseNo(MeansOfTransID, UserNo);
            }
            //[3]是否零件件
            arrRes[3] = IsPartsCase(MeansOfTransID, 1);
            //[4]是否SDTC件
            arrRes[4] = IsSDTCCase(MeansOfTransID);
            //[5]是否急件
            arrRes[5] = IsExistUrgentPartByCaseNo(MeansOfTransID);
            //[6]是否需打印安全标签
            arrRes[6] = GetPartInfoOfSecurityLabel(MeansOfTransID);

            //[8] //[9] //[10]
            isReceiveAllByBLNumberNo = IsReceiveAllByBLNumberNo(blNumber); //分运单下所有件是否已到
            // When the caller already holds a list of BL numbers, the counts cover that whole
            // list; otherwise they cover only this case's BL number.
            receiveInfo = GetReceiveInfoByBLNumbers(string.IsNullOrEmpty(strBLNumbers) ? blNumber : strBLNumbers);
            // Both counts are packed into one int: the total to receive sits in the high 16 bits
            // and the count already received in the low 16 bits. For example, 0x00050003 (327683)
            // gives 5 to receive and 3 received.
            allReceiveNum = receiveInfo >> 16;
            alredyReceiveNum = receiveInfo & 0xffff;
            // The remaining count is the difference of the two halves; with 5 and 3 it is 2.
            residueReceiveNum = allReceiveNum - alredyReceiveNum;
            arrRes[7] = isReceiveAllByBLNumberNo;
            arrRes[8] = allReceiveNum;
            arrRes[9] = alredyReceiveNum;
            arrRes[10] = residueReceiveNum;

            // The slots returned are [0] to [10], in the order described in the summary.
            return arrRes;
        }


        /// <summary>
        /// 扫描分运单号，用于增加分运单。检查是否存在、是否重复，零件件、SDTC件、急件、特殊零件号
        /// [0].(bool)是否存在 [1].(bool)判断分运单所有零件件是否全到(true:全到 false:没有全到)
        /// [2].(int)需接收件数 [3].已接收件数  [4].剩余
        /// false:不存在此运单
        /// </summary>
        public object[] AbroadGoodsReceiveAddBLNumber(String BLNumber, String strBLNumbers)
        {
            // Slots [1] to [4] stay null when the BL number does not exist.
            object[] arrRes = new object[5];
            bool isExistBLNumber = IsExistBLNumber(BLNumber);
            arrRes[0] = isExistBLNumber;
            if (!isExistBLNumber) //[0]:分运单是否存在
            {
                return arrRes;
            }
            arrRes[1] = IsReceiveAllByBLNumberNo(BLNumber); //[1]:分运单下所有件是否已到
            // Uses the same packed count format as AbroadGoodsReceiveAll: the high 16 bits hold
            // the total and the low 16 bits the count already received. Passing the accumulated
            // list in strBLNumbers makes the totals cover every BL number scanned so far.
            int receiveInfo = GetReceiveInfoByBLNumbers(string.IsNullOrEmpty(strBLNumbers) ? BLNumber : strBLNumbers);
            int allReceiveNum = receiveInfo >> 16;
            int alredyReceiveNum = receiveInfo & 0xffff;
            // For a packed value of 0x000A0004 this gives 10 to receive, 4 received and 6
            // remaining.
            int residueReceiveNum = allReceiveNum - alredyReceiveNum;
            arrRes[2] = allReceiveNum; //[2]:需接收
            arrRes[3] = alredyReceiveNum; //[3]:已接收
            arrRes[4] = residueReceiveNum; //[4]:剩余
            // Nothing is written to the database here; the method only looks up and counts.
            return arrRes;
        }


        /// <summary>
        /// 国际确认接收 扫描确认号，检查确认状态
        /// [0]确认号是否存在
        /// [1]此确认号是否已确认
        /// [2]是否零件件
        /// [3](bool)此箱号是否还有未确认的记录
        /// [4]确认明细集合
        /// [6]是否零件件
        /// [7]是否已存在此箱号在显示列表里
        /// [8]是否自定义接收
        /// [9]箱号
        /// </summary>
        /// <param name="sureNo">确认号</param>
        /// <param name="caseCount">成功确认数</param>
        /// <param name="caseLists">确认记录集合</param>
        public object[] CheckAbroadSureAll(String sureNo, int caseCount, bool isPartsCase, DataTable caseLists)
        {

            // Read-only check that mirrors AbroadSureAll without confirming anything or changing
            // caseLists. The array has 10 slots so that [8] and [9] fit.
            object[] arrRes = new object[10];
            bool isExistSureNo = IsExistSureNo(sureNo); //判断是否存在此确认号
            arrRes[0] = isExistSureNo;
            if (!isExistSureNo)
            {
                // Returns with only [0] set when the sure number is unknown.
                return arrRes;
            }
            bool isHadSure = IsHadSure(sureNo); //判断是否已确认
            arrRes[1] = isHadSure;
            if (isHadSure)
            {
                // An already confirmed sure number stops the check, with [0] and [1] set.
                return arrRes;
            }
           
            // The caller's table is handed back by reference in [4]; this method does not change
            // it.
            arrRes[4] = caseLists;
#region 方法内部使用 变量定义
            //[7]是否已存在此箱号在显示列表里
            bool caseExist = false;
            DataTable dtReceive;
            string caseNo = ""; bool isPartsCaseTem;
#endregion
            dtReceive = this.GetGoodsReceiveDataBySureNo(sureNo);

            // When CheckDataValid rejects the receipt table, slots [2], [3] and [5] to [9] stay
            // null.
            if (!this.CheckDataValid(dtReceive))
            {
                return arrRes;
            }
            // Only the first receipt row decides the custom flag. Rows created by
            // CivilCustomeReceiveByMaterial carry the Remark value 自定义.
            if (dtReceive.Rows[0]["Remark"].ToString() == "自定义")
            {
                arrRes[8] = true;
            }
            else
            {
                arrRes[8] = false;
            }
            // The case number comes from the first receipt row of the sure number; it is then used
            // for every later lookup and list match.
            caseNo = dtReceive.Rows[0]["MeansOfTransID"].ToString();
            arrRes[9] = caseNo;
            // Because nothing has been confirmed yet, [3] reports whether the case still has
            // unconfirmed rows before this sure number is applied.
            bool noSure = IsExistNoSure(caseNo);
            arrRes[3] = noSure;//[3]是否还有未确认的记录


            isPartsCaseTem = IsPartsCase(caseNo, 1);
            arrRes[2] = isPartsCaseTem;
            arrRes[6] = isPartsCaseTem;

            caseExist = false;
            // caseLists must have a column named 箱号. The case counts as already shown when at
            // least one row matches.
            if (caseLists.Select(string.Format("箱号='{0}'", caseNo)).Length > 0)
            {
                caseExist = true;
            }
            arrRes[7] = caseExist;
            return arrRes;

        }



        /// <summary>
        /// 国际确认接收 扫描确认号，在WmsGoodsReceive表中确认
        /// [0]确认号是否存在
        /// [1]此确认号是否已确认
        /// [2](bool)[2]是否零件件
        /// [3](bool)[3]此箱号是否还有未确认的记录
        /// [4]确认明细集合
        /// [5](int)成功确认数
        /// [6]是否零件件
        /// [7]是否已存在此箱号在显示列表里
        /// </summary>
        /// <param name="sureNo">确认号</param>
        /// <param name="userNo">用户号</param>
        /// <param name="caseCount">成功确认数</param>
        /// <param name="caseLists">确认记录集合</param>
        public object[] AbroadSureAll(String sureNo, String userNo, int caseCount, bool isPartsCase, DataTable caseLists)
        {

            // Confirms a sure number, adds its case to the caller's display table, and counts how
            // many cases are now fully confirmed. Slot [5] carries the updated count.
            object[] arrRes = new object[8];
            bool isExistSureNo = IsExistSureNo(sureNo); //判断是否存在此确认号
            arrRes[0] = isExistSureNo;
            if (!isExistSureNo)
            {
                // Unknown sure numbers return with only [0] set, and nothing is changed.
                return arrRes;
            }
            bool isHadSure = IsHadSure(sureNo); //判断是否已确认
            arrRes[1] = isHadSure;
            if (isHadSure)
            {
                // An already confirmed sure number returns without confirming it again, so a
                // repeated scan does not add its quantities twice.
                return arrRes;
            }



            // [4] points to the same DataTable that this method later changes, so the caller sees
            // the new or updated row through either reference.
            arrRes[4] = caseLists;
            #region 方法内部使用 变量定义
            
            bool caseExist = false;

            bool noSure;
            string caseNo;
            bool isPartsCaseTem;
            int num;

            #endregion




            DataTable dtReceive = this.GetGoodsReceiveDataBySureNo(sureNo);

            // When CheckDataValid rejects the receipt table, the method returns before anything is
            // confirmed, and [2], [3], [5], [6] and [7] stay null.
            if (!this.CheckDataValid(dtReceive))
            {
                return arrRes;
            }
            caseNo = dtReceive.Rows[0]["MeansOfTransID"].ToString();


            isPartsCaseTem = IsPartsCase(caseNo, 1);
            arrRes[2] = isPartsCaseTem;
            arrRes[6] = isPartsCaseTem;

            caseExist = false;
            if (caseLists.Select(string.Format("箱号='{0}'", caseNo)).Length > 0)
            {
                caseExist = true;
            }
            arrRes[7] = caseExist;

            // A case is added to the display list only once. Its 序号 is the row count plus one, so
            // rows 1, 2 and 3 are followed by 4.
            if (!caseExist)
            {
                DataRow row = caseLists.NewRow();
                row["序号"] = caseLists.Rows.Count + 1;
                row["箱号"] = caseNo;
                row["完成"] = "否";
                // The waybill, invoice and BL numbers for the new list row are copied from the
                // first receipt row of the sure number.
                row["运单号"] = dtReceive.Rows[0]["Reference"].ToString();
                row["发票号"] = dtReceive.Rows[0]["BillOfLading"].ToString();
                row["分运单号"] = dtReceive.Rows[0]["BLNumber"].ToString();
                caseLists.Rows.Add(row);
            }

            //执行核准接收
            this.SureReceiveBySureNo(sureNo, userNo);
            //判断是否还有没全部接收的
            noSure = IsExistNoSure(caseNo);
            arrRes[3] = noSure;//[3]是否还有未确认的记录

            // The count of finished cases starts from the caller's value and goes up by one at
            // most per call.
            num = caseCount;
            if (!noSure)//已全部接收
            {
                // The Select always finds the row here, because a row with this case number either
                // existed already or was added above. For example, caseCount 2 with no pending
                // rows left marks the case 是 and returns 3.
                caseLists.Select(string.Format("箱号='{0}'", caseNo))[0]["完成"] = "是";
                num++;
            }
            arrRes[5] = num;
            return arrRes;
        }

        /// <summary>
        /// Creates one unconfirmed WmsGoodsReceive row for each IB row found for ibRUID, filled
        /// from the matching PO item and material data, and returns how many rows were created.
        /// </summary>
        public int CivilGoodsReceiveByIBItem(String ibRUID, String hrQty, String userNo)
        {
            // Returns 0 and inserts nothing when CheckDataValid rejects the IB table.
            DataTable dtIB = this.GetIBDataByID(ibRUID);
            if (!this.CheckDataValid(dtIB))
            {
                return 0;
            }
            Hashtable htReceive;
            foreach (DataRow row in dtIB.Rows)
            {
                // A fresh Hashtable for each IB row, so the conditional columns below are missing
                // from the insert when their lookup fails, rather than carried over from the
                // previous row.
                htReceive = new Hashtable();
                DataTable dtPOItem = this.GetPOItemData(row["PurchDoc"].ToString(), row["POItem"].ToString());
                if (this.CheckDataValid(dtPOItem))
                {
                    htReceive.Add("Vendor", dtPOItem.Rows[0]["Vendor"].ToString());
                    htReceive.Add("VendorName", dtPOItem.Rows[0]["VendorName"].ToString());
                    htReceive.Add("Plnt", dtPOItem.Rows[0]["Plnt"].ToString());
                }
                DataTable dtMaterial = this.GetMaterialData(row["Material"].ToString());
                if (this.CheckDataValid(dtMaterial))
                {
                    htReceive.Add("Bin", dtMaterial.Rows[0]["Bin"].ToString());
                    htReceive.Add("MG5", dtMaterial.Rows[0]["MG5"].ToString());
                }
                DataTable dtMaterialOther = this.GetMaterialOtherData(row["Material"].ToString());
                if (this.CheckDataValid(dtMaterialOther))
                {
                    htReceive.Add("IsNeedPrintSmall", dtMaterialOther.Rows[0]["IsNeedPrintSmall"].ToString());
                }
                string isUrgent = "否";
                // The urgent flag depends only on ibRUID, so every row inserted in this call gets
                // the same value.
                if (this.IsExistsViewWmsMappingSOIBInfo(ibRUID))
                {
                    isUrgent = "是";
                }
                //	获取是否急件
                htReceive.Add("IsUrgent", isUrgent);
                //	入库日期
                htReceive.Add("AcGIDate", DateTime.Now.ToString("yyyy-MM-dd"));
                //	国内件发运数量赋值给收货数量
                htReceive.Add("DeliveryQuantity", row["DeliveryQuantity"].ToString());
                htReceive.Add("Domafor", "国内");
                htReceive.Add("GRQty", Convert.ToDouble(hrQty));
                htReceive.Add("IsPrintBig", "否");
                htReceive.Add("IsPrintSimple", "否");
                htReceive.Add("IsPrintSmall", "否");
                htReceive.Add("Material", row["Material"].ToString());
                htReceive.Add("MaterialNumber", row["MaterialNumber"].ToString());
                string meansOfTransID = row["PurchDoc"].ToString();
                // Keeps the last six characters of the purchase document, so "4500123456" becomes
                // "123456". A PurchDoc shorter than six characters makes Substring throw.
                meansOfTransID = meansOfTransID.Substring(meansOfTransID.Length - 6, 6);
                htReceive.Add("MeansOfTransID", meansOfTransID);
                htReceive.Add("POItem", row["POItem"].ToString());
                htReceive.Add("PurchDoc", row["PurchDoc"].ToString());
                htReceive.Add("IBGUID", row["GUID"].ToString());
                // New receipts start unconfirmed; SureReceiveBySureNo later changes this to 是.
                htReceive.Add("IsSure", "否");
                /*接收部分
                 */
                htReceive.Add("ReceiveBy", userNo);

                htReceive.Add("ReceiveByName", GetUserName(userNo));
                htReceive.Add("ReceiveYmd", DateTime.Now.ToString("yyyy-MM-dd"));
                htReceive.Add("ReceiveHms", DateTime.Now.ToString("HH:mm:ss"));
                // The GUID is generated here so that the row can be found again right after the
                // insert.
                string guid = Guid.NewGuid().ToString();
                htReceive.Add("GUID", guid);
                _database.Insert("WmsGoodsReceive", htReceive);

                // The sure number can be set only after the insert, because it is looked up by the
                // GUID of the new row.
                UpdateSureNoByGUID(guid);

            }
            // The count equals the number of IB rows, because one receipt row is inserted for each
            // IB row.
            return dtIB.Rows.Count;
        }

        /// <summary>
        /// Custom receipts are only flagged as confirmed. Otherwise each receipt row of the sure
        /// number first adds its GRQty to its own IB line and PO item, then all get flagged. Rows[0] throws if the sure number has no receipt
        /// row.
        /// </summary>
        public bool SureReceiveBySureNo(String sureNo, String userNo)
        {
            // The same table drives both the custom check and the loop, so every row of the sure
            // number is processed.
            DataTable dtReceive = this.GetGoodsReceiveDataBySureNo(sureNo);
            DataRow rowReceive = dtReceive.Rows[0];
            // For custom receipts only the first row's Remark is checked. IB and PO quantities are
            // left untouched, and only the confirmation fields are set.
            if (rowReceive["Remark"].ToString() == "自定义")
            {
                UpdateGoodsReceiveIsSure(sureNo, userNo);
                return true;
            }
            foreach (DataRow row in dtReceive.Rows)
            {
                rowReceive = row;
                //	我们认为GRQty这个字段记录的都是正数
                double grQty = Convert.ToDouble(rowReceive["GRQty"].ToString());
                DataTable dtIB = this.GetIBDataByGUID(rowReceive["IBGUID"].ToString());

                if (this.CheckDataValid(dtIB))
                {
                    //更新国内件的状态
                    Hashtable htIB = new Hashtable();
                    DataRow rowIB = dtIB.Rows[0];
                    double ibDeliveryQty = Convert.ToDouble(rowIB["DeliveryQuantity"].ToString());
                    double ibHRQty = Convert.ToDouble(rowIB["HRQty"].ToString());
                    // The received quantity is capped at the delivery quantity. For example,
                    // delivery 10, already received 7 and this receipt 5 gives 12, which is stored
                    // as 10 with Status 900. With a receipt of 2 the total is 9, which is stored
                    // with Status 240 and no goods-issue date.
                    double ibHrSumQty = grQty + ibHRQty;
                    //	这次接收后，接收的数量 大于实际需要接收的数量
                    if (ibHrSumQty > ibDeliveryQty)
                    {
                        htIB.Add("HRQty", ibDeliveryQty.ToString());
                        htIB.Add("AcGIDate", DateTime.Now.ToString("yyyy-MM-dd"));
                        htIB.Add("Status", "900");
                        htIB.Add("ATACSC", DateTime.Now.ToString("yyyy-MM-dd"));
                    }
                    else if (ibHrSumQty == ibDeliveryQty)
                    {
                        //	这次接收后，发运数量=接收数量
                        htIB.Add("HRQty", ibHrSumQty.ToString());
                        htIB.Add("AcGIDate", DateTime.Now.ToString("yyyy-MM-dd"));
                        htIB.Add("Status", "900");
                        htIB.Add("ATACSC", DateTime.Now.ToString("yyyy-MM-dd"));
                    }
                    else
                    {
                        //	这次接收后，发运数量>接收数量
                        htIB.Add("HRQty", ibHrSumQty.ToString());
                        htIB.Add("Status", "240");
                    }
                    // Writes only the columns that were added to htIB, so the partial branch
                    // leaves AcGIDate and ATACSC unchanged.
                    _database.Update("WmsIB", htIB, "Where GUID='" + rowIB["GUID"].ToString() + "'");
                }
                DataTable dtPOItem = this.GetPOItemData(rowReceive["PurchDoc"].ToString(), rowReceive["POItem"].ToString());
                if (this.CheckDataValid(dtPOItem))
                {
                    //更新POItem的相关状态
                    Hashtable htPOItem = new Hashtable();
                    DataRow rowPO = dtPOItem.Rows[0];
                    // The same capping applies to the PO item. For example, Quantity 100, GRQty 95
                    // and this receipt 10 store GRQty 100 with ALL/Complete, while a receipt of 3
                    // stores 98 with Part/Confirmed.
                    double poQty = Convert.ToDouble(rowPO["Quantity"].ToString());
                    double poAlreadyReceive = Convert.ToDouble(rowPO["GRQty"].ToString());
                    double poGrSumQty = poAlreadyReceive + grQty;
                    //	这次接收后，接收的数量 大于实际需要接收的数量
                    if (poGrSumQty > poQty)
                    {
                        htPOItem.Add("GRQty", poQty.ToString());
                        htPOItem.Add("POStatus", "ALL");
                        htPOItem.Add("Flag", "Complete");
                    }
                    else if (poGrSumQty == poQty)
                    {
                        //	这次接收后，合同数量=接收数量
                        htPOItem.Add("GRQty", poGrSumQty.ToString());
                        htPOItem.Add("POStatus", "ALL");
                        htPOItem.Add("Flag", "Complete");
                    }
                    else
                    {
                        //	这次接收后，合同数量>接收数量
                        htPOItem.Add("GRQty", poGrSumQty.ToString());
                        htPOItem.Add("POStatus", "Part");
                        htPOItem.Add("Flag", "Confirmed");
                    }
                    // Each receipt row updates its own IB row and PO item, so several rows that
                    // share a PO item add to it one after another within the loop.
                    _database.Update("WmsPOItem", htPOItem, "Where GUID='" + rowPO["GUID"].ToString() + "'");
                }
            }
            // The receipts are flagged as confirmed only after every row's quantities have been
            // posted.
            UpdateGoodsReceiveIsSure(sureNo, userNo);
            return true;
        }
      

        /// <summary>
        /// Marks every WmsGoodsReceive row that has this sure number as confirmed (是), and stamps
        /// it with the user, the user name and the local date and time.
        /// </summary>
        private void UpdateGoodsReceiveIsSure(string sureNo,string userNo)
        {
            string sql = "update WmsGoodsReceive set IsSure='是', SureBy=@UserNo, SureByName=@UserName, SureYmd=@SureYmd, SureHms=@SureHms where SureNo=@SureNo";
            Hashtable htPara = new Hashtable(4);
            htPara.Add("@UserNo", userNo);
            htPara.Add("@UserName", GetUserName(userNo));
            htPara.Add("@SureYmd", DateTime.Now.ToString("yyyy-MM-dd"));
            htPara.Add("@SureHms", DateTime.Now.ToString("HH:mm:ss"));
            htPara.Add("@SureNo", sureNo);
            _database.ExecuteSQL(sql, htPara);
        }


        /// <summary>
        /// Returns the bin of a material, or an empty string when the query yields no value.
        /// </summary>
        public string GetBinByMaterial(string material)
        {
            string sql = "select bin from WmsMaterial where material=@material";
            Hashtable ht = new Hashtable(1);
            ht.Add("@material", material);
            Object obj = _database.GetScalar(sql,ht);
            if (obj == null)
                return string.Empty;
            return obj.ToString();
        }

        /// <summary>
        /// Records a receipt by material number that is not tied to an IB line. It returns an error
        /// message when the material is unknown, and an empty string after the insert.
        /// </summary>
        public string CivilCustomeReceiveByMaterial(string ibGUID, string material, double qty, string userID)
        {
            if (!IsExistMaterialNo(material))
            {
                return "物料号不存在！";
            }

            Hashtable htReceive = new Hashtable();
            // This row always asks for a small label to be printed, unlike
            // CivilGoodsReceiveByIBItem, which copies that flag from the material data.
            htReceive.Add("IsNeedPrintSmall", "是");
            htReceive.Add("IsUrgent", "否");
            htReceive.Add("AcGIDate", DateTime.Now.ToString("yyyy-MM-dd"));
            // The delivered quantity and the received quantity are both the given qty, so the
            // receipt counts as complete.
            htReceive.Add("DeliveryQuantity", qty.ToString());
            htReceive.Add("Domafor", "国内");
            htReceive.Add("GRQty", qty.ToString());
            htReceive.Add("IsPrintBig", "否");
            htReceive.Add("IsPrintSimple", "否");
            htReceive.Add("IsPrintSmall", "否");
            htReceive.Add("Material", material);
            htReceive.Add("Bin", GetBinByMaterial(material));
            htReceive.Add("DTCMode", "");
            htReceive.Add("IsSure", "否");
            /*接收部分
             */
            htReceive.Add("ReceiveBy", userID);

            htReceive.Add("ReceiveByName", GetUserName(userID));
            htReceive.Add("ReceiveYmd", DateTime.Now.ToString("yyyy-MM-dd"));
            htReceive.Add("ReceiveHms", DateTime.Now.ToString("HH:mm:ss"));
            // The Remark value 自定义 makes SureReceiveBySureNo only flag these rows as confirmed,
            // and makes CheckAbroadSureAll report [8]=true.
            htReceive.Add("Remark","自定义");
            string guid = Guid.NewGuid().ToString();
            htReceive.Add("GUID", guid);
            htReceive.Add("IBGUID", ibGUID);
            _database.Insert("WmsGoodsReceive", htReceive);
            // As with IB receipts, the sure number is assigned after the insert, using the new
            // GUID.
            UpdateSureNoByGUID(guid);


            return string.Empty;
        }

        /// <summary>
        /// 获取厂别信息
        /// </summary>
        /// <returns></returns>
        public DataTable GetFactoryInfo()
        {
            // Lists only the factories whose enabled flag is Y.
            string sql = "SELECT factory_id,factory_name FROM sys_factory WHERE enabled='Y'";
            return _database.GetDataTable(sql);
        }

        /// <summary>
        /// 箱号收货
        /// </summary>
        /// <param name="cartonNo"></param>
        /// <param name="groupNo"></param>
        /// <param name="qty"></param>
        /// <param name="factoryId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public DataTable ReceiveCarton(string cartonNo, string groupNo, int qty, string factoryId, int userId)
        {
            // The stored procedure does the receiving and returns its own result table; the two
            // trailing arguments are always passed as empty strings.
            string sql = "EXEC receive_carton @carton_no,@group_no,@qty,@factory_id,@user_id,'',''";
            Hashtable ht = new Hashtable(5);
            ht.Add("@carton_no", cartonNo);
            ht.Add("@group_no", groupNo);
            ht.Add("@qty", qty);
            ht.Add("@factory_id", factoryId);
            ht.Add("@user_id", userId);
            return _database.GetDataTable(sql, ht);
        }

        /// <summary>
        /// 国际箱号收货
        /// </summary>
        /// <param name="cartonNo"></param>
        /// <param name="groupNo"></param>
        /// <param name="qty"></param>
        /// <param name="factoryId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public DataTable ReceiveCartonGroup(string cartonNo, string groupNo, int qty, string factoryId, int userId)
        {
            // Same parameters and call shape as ReceiveCarton, but runs the receive_carton_group
            // procedure.
            string sql = "EXEC receive_carton_group @carton_no,@group_no,@qty,@factory_id,@user_id,'',''";
            Hashtable ht = new Hashtable(5);
            ht.Add("@carton_no", cartonNo);
            ht.Add("@group_no", groupNo);
            ht.Add("@qty", qty);
            ht.Add("@factory_id", factoryId);
            ht.Add("@user_id", userId);
            return _database.GetDataTable(sql, ht);
        }

        /// <summary>
        /// 显示箱号的当获得的收货明细数据
        /// </summary>
        /// <param name="cartonNo"></param>
        /// <returns></returns>
        public DataTable GetDayReceivedInfo(string cartonNo)
        {
            StringBuilder sb = new StringBuilder(1024);
            sb.Remove(0, sb.Length);
            sb.Append("SELECT a.part_id,b.part_no,b.part_spec,a.lot_no,a.qty,a.rec_qty,a.carton_qty,a.rec_carton_qty ");
            sb.Append(" FROM g_buy_day_fact AS a LEFT JOIN sys_part AS b ON a.part_id=b.part_id ");
            // The order number is taken from one enabled stock row of the carton. Without ORDER
            // BY, which order_no TOP 1 returns is not defined when several rows match.
            sb.Append(" WHERE order_no=(SELECT TOP 1 order_no FROM sys_stock WHERE carton_no=@carton_no AND enabled='Y') ");
            // The LEFT JOIN keeps plan rows whose part is missing from sys_part; part_no and
            // part_spec come back null for them.
            sb.Append(" ORDER BY b.part_no,a.lot_no");
            Hashtable ht = new Hashtable(1);
            ht.Add("@carton_no", cartonNo);
            return _database.GetDataTable(sb.ToString(),ht);
        }
        /// <summary>
        /// 确认收货
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public DataTable ConfirmReceive(int userId)
        {
            // Confirms pending receipts for the user inside the stored procedure and returns
            // whatever table it produces.
            string sql = "EXEC confirm_receive @user_id,'',''";
            Hashtable ht = new Hashtable(1);
            ht.Add("@user_id", userId);
            return _database.GetDataTable(sql, ht);
        }

        /// <summary>
        /// 获取待质检批号
        /// </summary>
        /// <returns></returns>
        public DataTable GetQcList()
        {
            StringBuilder sb = new StringBuilder(1024);
            sb.Remove(0, sb.Length);
            // Groups pending QC cartons by order, part and carton quantity. Three cartons of 50
            // give snp_qty 50, qty 150 and carton_qty 3, and a carton of 40 for the same part
            // forms a separate row.
            sb.Append("SELECT order_no,part_id,qty AS snp_qty,SUM(qty) AS qty,COUNT(part_id) AS carton_qty ");
            sb.Append(" ,(SELECT TOP 1 part_spec FROM sys_part WHERE part_id=a.part_id) AS part_name ");
            sb.Append(" ,(SELECT TOP 1 part_no FROM sys_part WHERE part_id=a.part_id) AS part_no ");
            sb.Append(" FROM g_qc_list AS a ");
            sb.Append("  WHERE is_qc='N' AND enabled='Y' GROUP BY order_no,part_id,qty ORDER BY part_no");

            return _database.GetDataTable(sb.ToString());
        }

        /// <summary>
        /// 获取箱号的待质检货品信息
        /// </summary>
        /// <param name="cartonNo"></param>
        /// <returns></returns>
        public DataTable GetQcCartonInfo(string cartonNo)
        {
            StringBuilder sb = new StringBuilder(1024);
            sb.Remove(0, sb.Length);
            // Returns the pending QC rows of one carton, including the nc_qty already recorded for
            // it.
            sb.Append("SELECT order_no,part_id,lot_no,qty,nc_qty FROM g_qc_list ");
            sb.Append("  WHERE carton_no=@carton_no AND is_qc='N' AND enabled='Y' ");
            sb.Append(" AND order_no IN (SELECT DISTINCT order_no FROM g_qc_list ");
            sb.Append(" WHERE is_qc='N' AND enabled='Y') ");
            Hashtable ht = new Hashtable(1);
            ht.Add("@carton_no", cartonNo);
            return _database.GetDataTable(sb.ToString(),ht);
        }

        /// <summary>
        /// 确认质检
        /// </summary>
        /// <param name="orderNo"></param>
        /// <param name="partId"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string ConfirmQcOrder(string orderNo, string partId, DataTable dt)
        {
            // list and htList are parallel lists: each SQL text at index i runs with the
            // parameters at the same index, so they must always be added in pairs.
            List<string> list = new List<string>();
            List<Hashtable> htList = new List<Hashtable>();
            StringBuilder sbSQL = new StringBuilder(1024);
            Hashtable ht = new Hashtable();

            
            sbSQL.Remove(0, sbSQL.Length);
            // The nonconformance header is added first, so it is created even when dt holds no
            // rows.
            sbSQL.Append("insert into g_nc_listMain(order_no,type_code,guid)");
            sbSQL.Append(" values(@order_no,'DJ',newid())");
            ht = new Hashtable(2);
            ht.Add("@order_no", orderNo);
            list.Add(sbSQL.ToString());
            htList.Add(ht);

            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    // dt must have carton_no and nc_qty columns; each row describes one carton and
                    // the quantity rejected from it.
                    string cartonNo = row["carton_no"].ToString();
                    string ncQty = row["nc_qty"].ToString();
                    sbSQL.Remove(0, sbSQL.Length);
                    sbSQL.Append("select * from sys_stock where carton_no=@carton_no");
                    ht = new Hashtable(1);
                    ht.Add("@carton_no", cartonNo);
                    // This lookup runs immediately, outside the batch and outside the try below. A
                    // carton with no sys_stock row makes Rows[0] throw to the caller before
                    // anything is written.
                    DataTable dtDetail = _database.GetDataTable(sbSQL.ToString(), ht);
                    string lotNo = dtDetail.Rows[0]["lot_no"].ToString();
                    string vendorId = dtDetail.Rows[0]["vendor_id"].ToString();
                    string locateId = dtDetail.Rows[0]["locate_id"].ToString();
                    string oldOrderNo = dtDetail.Rows[0]["order_no"].ToString();
                    string weekOoderNo = dtDetail.Rows[0]["weekly_order_no"].ToString();
                    string typeId = dtDetail.Rows[0]["type_id"].ToString();
                    string buyNo = dtDetail.Rows[0]["buy_no"].ToString();
                    string seDate = dtDetail.Rows[0]["se_date"].ToString();
                    string snpQty = dtDetail.Rows[0]["snp_qty"].ToString();
                    string planQty = dtDetail.Rows[0]["plan_qty"].ToString();
                    string groupNo = dtDetail.Rows[0]["group_no"].ToString();
                    string factoryId = dtDetail.Rows[0]["factory_id"].ToString();
                    //插入备份批次表
                    sbSQL.Remove(0, sbSQL.Length);
                    // The backup copies the carton's stock rows when the batch runs. Because it
                    // comes before the update below, it keeps the quantity from before the
                    // subtraction.
                    sbSQL.Append("INSERT INTO [garravik_wms].[dbo].[sys_ht_stock] (ruid,[order_no]");
                    sbSQL.Append(",[weekly_order_no],[type_id],[buy_no],[vendor_id] ");
                    sbSQL.Append(",[se_date],[part_id],[carton_no],[lot_no],[qty] ");
                    sbSQL.Append(",[snp_qty],[plan_qty],[status],[iss_seq],[group_no]  ");
                    sbSQL.Append(",[locate_id],[date_code],[sta_order_no],[enabled],[guid])  ");
                    sbSQL.Append("select ruid,order_no,weekly_order_no,type_id,buy_no,vendor_id,se_date, ");
                    sbSQL.Append("part_id,carton_no,lot_no,qty,snp_qty,plan_qty,status,iss_seq,group_no,  ");
                    sbSQL.Append("locate_id,date_code,sta_order_no,enabled,newid() ");
                    sbSQL.Append(" from sys_stock where carton_no=@carton_no");
                    ht = new Hashtable(1);
                    ht.Add("@carton_no", cartonNo);
                    list.Add(sbSQL.ToString());
                    htList.Add(ht);

                    sbSQL.Remove(0, sbSQL.Length);
                    sbSQL.Append("UPDATE g_qc_list SET nc_qty=@nc_qty WHERE order_no=@order_no AND is_qc='N' ");
                    sbSQL.Append(" AND carton_no=@carton_no AND enabled='Y'");
                    ht = new Hashtable(3);
                    ht.Add("@nc_qty", ncQty);
                    ht.Add("@order_no", orderNo);
                    ht.Add("@carton_no", cartonNo);
                    list.Add(sbSQL.ToString());
                    htList.Add(ht);

                    sbSQL.Remove(0, sbSQL.Length);
                    // Only rows with status C are reduced. For example, qty 50 with nc_qty 2
                    // leaves 48.
                    sbSQL.Append("UPDATE sys_stock SET qty=qty-@nc_qty WHERE carton_no=@carton_no AND enabled='Y' ");
                    sbSQL.Append(" AND status='C' ");
                    ht = new Hashtable(2);
                    ht.Add("@nc_qty", ncQty);
                    ht.Add("@carton_no", cartonNo);
                    list.Add(sbSQL.ToString());
                    htList.Add(ht);

                    sbSQL.Remove(0, sbSQL.Length);
                    // The rejected quantity moves to a new stock row with the carton number plus
                    // "NC" and status DJ. Carton "C001" with nc_qty 2 gets a row "C001NC" with qty
                    // 2.
                    sbSQL.Append("insert into sys_stock(order_no,weekly_order_no,type_id,buy_no,vendor_id,se_date,part_id,");
                    sbSQL.Append("carton_no,lot_no,qty,snp_qty,plan_qty,group_no,locate_id,factory_id,status) ");
                    sbSQL.Append("values(@order_no,@weekly_order_no,@type_id,@buy_no,@vendor_id,@se_date,@part_id,@carton_no,@lot_no,@qty,@snp_qty,@plan_qty,");
                    sbSQL.Append("@group_no,@locate_id,@factory_id,'DJ')");
                    ht = new Hashtable(2);
                    ht.Add("@order_no", oldOrderNo);
                    ht.Add("@weekly_order_no", weekOoderNo); 
                    ht.Add("@type_id", typeId); 
                    ht.Add("@buy_no", buyNo);
                    ht.Add("@vendor_id", vendorId);
                    ht.Add("@se_date", seDate);
                    // The part comes from the partId argument, not from the carton's stock row.
                    ht.Add("@part_id", partId);
                    ht.Add("@carton_no", cartonNo + "NC");
                    ht.Add("@lot_no", lotNo); 
                    ht.Add("@qty", ncQty);
                    ht.Add("@snp_qty", snpQty);
                    ht.Add("@plan_qty", planQty);
                    ht.Add("@group_no", groupNo);
                    ht.Add("@locate_id", locateId);
                    ht.Add("@factory_id", factoryId);
                    list.Add(sbSQL.ToString());
                    htList.Add(ht);
                    sbSQL.Remove(0, sbSQL.Length);
                    // The detail row uses the same "NC" carton number, so it matches the stock row
                    // inserted just before.
                    sbSQL.Append("insert into g_nc_listDetail(order_no,part_id,carton_no,lot_no,qty,vendor_id,guid) ");
                    sbSQL.Append("values(@order_no,@part_id,@carton_no,@lot_no,@qty,@vendor_id,newid())");
                    ht = new Hashtable(2);
                    ht.Add("@order_no", orderNo);
                    ht.Add("@part_id", partId);
                    ht.Add("@carton_no", cartonNo + "NC");
                    ht.Add("@lot_no", lotNo); 
                    ht.Add("@qty", ncQty);
                     ht.Add("@vendor_id", vendorId);
                    list.Add(sbSQL.ToString());
                    htList.Add(ht);
                }
            }
              sbSQL.Remove(0, sbSQL.Length);
              // Closes QC for every pending row of this order and part, including cartons that
              // were not listed in dt.
              sbSQL.Append("UPDATE g_qc_list SET is_qc='Y' WHERE order_no=@order_no AND part_id=@part_id AND is_qc='N'");
              ht = new Hashtable(2);
              ht.Add("@order_no", orderNo);
              ht.Add("@part_id", partId);
              list.Add(sbSQL.ToString());
              htList.Add(ht);

              sbSQL.Remove(0, sbSQL.Length);
              // Sets status D on every stock row whose carton is in this order and part's QC list.
              // The NC cartons are written only to sys_stock and g_nc_listDetail here, so this
              // update does not select them.
              sbSQL.Append("UPDATE sys_stock SET status='D' WHERE carton_no IN (SELECT carton_no FROM g_qc_list WHERE ");
              sbSQL.Append(" order_no=@order_no AND part_id=@part_id) ");
              ht = new Hashtable(2);
              ht.Add("@order_no", orderNo);
              ht.Add("@part_id", partId);
              list.Add(sbSQL.ToString());
              htList.Add(ht);



            // Success returns an empty string. Failure returns a message, with the exception text
            // appended when the batch throws.
            try
            {
                // The batch is rolled back and reports false when one of its statements fails.
                if (!_database.ExecuteSQL(list, htList))
                    return "此据质检提交失败，请确认网骆连接!";
            }
            catch (Exception ex)
            {

                return "此据质检提交失败，请确认网骆连接!\r\n" + ex.Message;
            }
            return "";

        }

        /// <summary>
        /// 根据串号取得信息
        /// </summary>
        /// <param name="carton_no"></param>
        /// <returns></returns>
        public DataTable CheckQc_Carton_no(string carton_no, string type_code)
        {
            StringBuilder sql = new StringBuilder(1024);
            sql.Remove(0, sql.Length);
            // Because the query also fixes a.type_code to 'DJ', rows come back only when type_code
            // is 'DJ'.
            sql.Append("SELECT *FROM vw_nc_listDetail a inner join [g_nc_listMain] b on a.order_no=b.order_no");
            sql.Append(" WHERE a.type_code=@type_code AND a.carton_no=@carton_no and a.enabled='Y' and a.type_code='DJ' ");
            Hashtable ht = new Hashtable(2);
            ht.Add("@type_code", type_code);
            ht.Add("@carton_no", carton_no);
            return _database.GetDataTable(sql.ToString(), ht);
        }
        /// <summary>
        /// 根据仓位名称取得信息
        /// </summary>
        /// <param name="locate_name"></param>
        /// <returns></returns>
        public DataTable CheckQc_Nclocate(string locate_name)
        {
            StringBuilder sql = new StringBuilder(1024);
            sql.Remove(0, sql.Length);
            // Returns the locate_type of each location with this name; the table is empty when the
            // name is unknown.
            sql.Append("select locate_type from sys_locate");
            sql.Append(" where locate_name=@locate_name");
            Hashtable ht = new Hashtable(1);
            ht.Add("@locate_name", locate_name);
            return _database.GetDataTable(sql.ToString(), ht);
        }
    }
}
