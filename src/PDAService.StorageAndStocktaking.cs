/*
 * Books stock into locations and records stocktaking counts for a handheld (PDA) client, working
 * through the shared _database helper. The booking methods NcCart_Storage, NcZLCart_Storage and
 * FGrk each get a new order number from sys_create_orderno and queue a g_nc_listMain header plus
 * per-carton statements. They pass these as paired lists of SQL text and parameter tables to one
 * ExecuteSQL call. Lookups they need while building the batch run at once, so they see the data as
 * it was before the batch. The stocktaking methods read and change g_Checking_listMain (order
 * status), g_Checking_listSub (one total per location and part) and g_Checking_listDetail (one
 * count per carton), and UpateMtQty keeps the sub totals rising as cartons are counted.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Text;

using DbCommon;
using Utility;
using DataAccessLayer;

namespace com.garravik
{
    public partial class PDAService
    {
        #region 机动 外购件入库
        /// <summary>
        /// Books purchased parts into stock: one new 'D' header order, then for each carton the
        /// stock procedure plus a detail line, all in one batch. Returns the batch's result.
        /// </summary>
        public bool NcCart_Storage(DataTable dt)
        {
            // sufSql and sufHt are filled in pairs: each SQL entry goes with the parameter table
            // at the same index, so every Add to one list is matched by an Add to the other.
            List<string> sufSql = new List<string>();//记录需要执行的SQL语句
            List<Hashtable> sufHt = new List<Hashtable>();
            DataTable tmpDT = null;
            string orderNo = "";
            StringBuilder strSql = new StringBuilder(1024);
            Hashtable ht = null;
            strSql.Remove(0, strSql.Length);
            // The order number is generated at once, outside the batch. If the procedure returns
            // no row, orderNo stays empty and that value is still used for the header and every
            // detail line.
            strSql.Append("EXEC sys_create_orderno 'sn9','NC','' ");
            tmpDT = _database.GetDataTable(strSql.ToString());
            if (tmpDT.Rows.Count > 0)
            {
                orderNo = tmpDT.Rows[0][0].ToString();
            }
            strSql.Remove(0, strSql.Length);
            strSql.Append("insert into g_nc_listMain(order_no,type_code,guid)");
            strSql.Append(" values(@order_no,'D',newid())");
            ht = new Hashtable(1);
            ht.Add("@order_no", orderNo);
            sufSql.Add(strSql.ToString());
            sufHt.Add(ht);

            // Each carton adds two entries, the stock procedure and a detail insert, so N cartons
            // give a batch of 1 + 2N entries; for example, 3 cartons give 7.
            foreach (DataRow dr in dt.Rows)
            {
                string part_id = dr["part_id"].ToString();
                string part_no = dr["part_no"].ToString();
                string scan_lot_no = dr["lot_no"].ToString();
                string scan_qty = dr["qty"].ToString();
                string locate_no = dr["locate_no"].ToString();
                string cart_no = dr["carton_no"].ToString();
                strSql.Remove(0, strSql.Length);
                strSql.Append("select * from sys_stock where carton_no=@carton_no");
                ht = new Hashtable(1);
                ht.Add("@carton_no", cart_no);
                // This sys_stock read runs now, not in the batch, so it sees the carton before the
                // queued procedure changes anything. A carton with no sys_stock row makes Rows[0]
                // throw before any queued statement has run.
                DataTable dt2 = _database.GetDataTable(strSql.ToString(), ht);
                string lot_no = dt2.Rows[0]["lot_no"].ToString();
                string vendor_id = dt2.Rows[0]["vendor_id"].ToString();
                string qty = dt2.Rows[0]["qty"].ToString();
                string p_Id = dt2.Rows[0]["part_id"].ToString();
                StringBuilder sb = new StringBuilder(1024);
                sb.Remove(0, sb.Length);
                // The procedure gets the values scanned on the PDA row (lot_no, qty, locate_no),
                // while the detail line below takes part_id, lot_no, qty and vendor_id from
                // sys_stock. The two sets can differ when the scan and the stock row disagree.
                sb.Append("Exec NcCart_Storage @orderNo,@carton_no,@part_id,@part_no,@lot_no,@qty,@locate_no,'',''");
                Hashtable dbHt = new Hashtable(7);
                dbHt.Add("@orderNo", orderNo);
                dbHt.Add("@carton_no", cart_no);
                dbHt.Add("@part_id", part_id);
                dbHt.Add("@part_no", part_no);
                dbHt.Add("@lot_no", scan_lot_no);
                dbHt.Add("@qty", scan_qty);
                dbHt.Add("@locate_no", locate_no);
                // The NcCart_Storage procedure is queued with the header and detail inserts, so it
                // commits or fails together with them.
                sufSql.Add(sb.ToString());
                sufHt.Add(dbHt);

                strSql.Remove(0, strSql.Length);
                strSql.Append("insert into g_nc_listDetail(order_no,part_id,carton_no,lot_no,qty,vendor_id,guid) ");
                strSql.Append("values(@order_no,@part_id,@carton_no,@lot_no,@qty,@vendor_id,newid())");
                dbHt = new Hashtable(6);
                dbHt.Add("@order_no", orderNo);
                dbHt.Add("@part_id", p_Id);
                dbHt.Add("@carton_no", cart_no);
                dbHt.Add("@lot_no", lot_no);
                dbHt.Add("@qty", qty);
                dbHt.Add("@vendor_id", vendor_id);
                sufSql.Add(strSql.ToString());
                sufHt.Add(dbHt);
            }

            // 事务执行
            return _database.ExecuteSQL(sufSql, sufHt);

        }
        #endregion


        #region 机动 扫描外购件
        /// <summary>
        /// Returns at most one row; an empty table means no stock row for this carton has the given
        /// status.
        /// </summary>
        public DataTable CheckNC_Cart_no(string carton_no, string status)
        {
            StringBuilder strSql = new StringBuilder(1024);
            strSql.Remove(0, strSql.Length);
            Hashtable ht = new Hashtable(2);
            strSql.Append("SELECT top 1  * FROM [vw_sys_stock] WHERE  carton_no=@carton_no AND status=@status ");
            ht.Add("@carton_no", carton_no);
            ht.Add("@status", status);
            return _database.GetDataTable(strSql.ToString(), ht);

        }
        #endregion

        #region 机动 装配入库
        /// <summary>
        /// Returns "1" or "0" as strings. "0" covers an unknown location, an empty input table and
        /// a failed batch.
        /// </summary>
        public string NcZLCart_Storage(DataTable dt, string locateno)
        {
            bool isFlag = false;
            //查询库位类型
            DataTable tmpDT = null;
            // "NCZL" survives only when sys_create_orderno returns no row.
            string orderNo = "NCZL";
            StringBuilder strSql = new StringBuilder(1024);
            Hashtable hashtable = new Hashtable();
            strSql.Append("SELECT locate_type FROM sys_locate WHERE ");
            strSql.Append(" locate_name=@locateno");
            hashtable.Add("@locateno", locateno);
            tmpDT = _database.GetDataTable(strSql.ToString(), hashtable);
            if (tmpDT.Rows.Count <= 0)
            {
                return "0";
            }
            // The header's type_code is this location's locate_type rather than a fixed code, so
            // the order records the kind of location it was booked into.
            string locateType = tmpDT.Rows[0]["locate_type"].ToString();//库位类型
            strSql.Remove(0, strSql.Length);
            strSql.Append("EXEC sys_create_orderno 'sn11','SX','' ");
            tmpDT = _database.GetDataTable(strSql.ToString());
            if (tmpDT.Rows.Count > 0)
            {
                orderNo = tmpDT.Rows[0][0].ToString();
            }
            List<string> sufSql = new List<string>();//记录需要执行的SQL语句
            List<Hashtable> sufHt = new List<Hashtable>();
            strSql.Remove(0, strSql.Length);
            strSql.Append("INSERT INTO g_nc_listMain(order_no,type_code,guid)");
            strSql.Append(" VALUES(@order_no,@locate_type,newid())");
            hashtable = new Hashtable(1);
            hashtable.Add("@order_no", orderNo);
            hashtable.Add("@locate_type", locateType);
            sufSql.Add(strSql.ToString());
            sufHt.Add(hashtable);
            //遍历装配入库信息
            foreach (DataRow dr in dt.Rows)
            {
                // Unlike NcCart_Storage, there is no sys_stock lookup here: every value, vendor_id
                // included, comes from the input rows, so dt must carry all six columns or the
                // DataRow indexer throws.
                string cart_no = dr["carton_no"].ToString();
                string part_Id = dr["part_id"].ToString();
                string part_no = dr["part_no"].ToString();
                string lot_no = dr["lot_no"].ToString();
                string qty = dr["qty"].ToString();
                string vendorId = dr["vendor_id"].ToString();
                strSql.Remove(0, strSql.Length);
                // As in NcCart_Storage, the procedure is queued here, so it commits or fails
                // together with the header and detail inserts.
                strSql.Append("Exec NcZLCart_Storage @orderNo,@carton_no,@part_id,@part_no,@lot_no,@qty,@locate_no,'',''");
                hashtable = new Hashtable(7);
                hashtable.Add("@orderNo", orderNo);
                hashtable.Add("@carton_no", cart_no);
                hashtable.Add("@part_id", part_Id);
                hashtable.Add("@part_no", part_no);
                hashtable.Add("@lot_no", lot_no);
                hashtable.Add("@qty", qty);
                hashtable.Add("@locate_no", locateno);
                sufSql.Add(strSql.ToString());
                sufHt.Add(hashtable);

                strSql.Remove(0, strSql.Length);
                strSql.Append("insert into g_nc_listDetail(order_no,part_id,carton_no,lot_no,qty,vendor_id,guid) ");
                strSql.Append("values(@order_no,@part_id,@carton_no,@lot_no,@qty,@vendor_id,newid())");
                hashtable = new Hashtable(6);
                hashtable.Add("@order_no", orderNo);
                hashtable.Add("@part_id", part_Id);
                hashtable.Add("@carton_no", cart_no);
                hashtable.Add("@lot_no", lot_no);
                hashtable.Add("@qty", qty);
                hashtable.Add("@vendor_id", vendorId);
                sufSql.Add(strSql.ToString());
                sufHt.Add(hashtable);
            }
            // With no input rows the batch is never executed and isFlag stays false, so the result
            // is "0" even though a header was queued.
            if (dt.Rows.Count > 0)
                isFlag = _database.ExecuteSQL(sufSql, sufHt);
            if (isFlag)
                return "1";
            else
                return "0";
        }
        #endregion

        /// <summary>
        /// Lists every enabled detail line whose order header has type FG, with part data joined
        /// from sys_part.
        /// </summary>
        public DataTable LadWarea(string user_id)
        {
            StringBuilder strSql = new StringBuilder(1024);
            strSql.Append("select  a.carton_no carton_no,c.part_no,c.part_id part_id, part_no,a.qty qty  ");
            strSql.Append("from [g_nc_listDetail] a  ");
            strSql.Append("left join  [g_nc_listMain] b on a.order_no=b.order_no ");
            strSql.Append("left join sys_part c on a.part_id=c.part_id ");
            strSql.Append("where b.type_code='FG' and a.enabled='Y' ");
            return _database.GetDataTable(strSql.ToString());
        }

        /// <summary>
        /// Returns the SH-type locations in the warehouses of the factory that belongs to the
        /// employee whose emp_no equals user_id.
        /// </summary>
        public DataTable CheckWarea(string user_id) 
        {
            StringBuilder strSql = new StringBuilder(1024);
            Hashtable ht = new Hashtable(1);
            strSql.Append("select a.locate_name,a.locate_id locate_id from sys_locate a left join [sys_warehouse] b on a.warehouse_id=b.warehouse_id where b.factory_id=(select factory_id from sys_emp where emp_no=@emp_no)  and locate_type='SH'");
            ht.Add("@emp_no", user_id);
            return _database.GetDataTable(strSql.ToString(),ht);
        }
        //查询箱号信息(成品入库)
        public DataTable GetCaronNoAll(string cartion_no)
        {
            // Same row shape as LadWarea but narrowed to one carton; FGrk later disables the
            // matching detail line.
            Hashtable ht = new Hashtable();
            StringBuilder strSql = new StringBuilder(1024);
            strSql.Append("select  a.carton_no carton_no,c.part_no part_no,a.qty qty,c.part_id part_id ");
            strSql.Append(" from [g_nc_listDetail] a  ");
            strSql.Append("left join  [g_nc_listMain] b on a.order_no=b.order_no ");
            strSql.Append("left join sys_part c on a.part_id=c.part_id  ");
            strSql.Append("where b.type_code='FG' and a.carton_no=@carton_no and a.enabled='Y' ");
            ht.Add("@carton_no", cartion_no);
            return _database.GetDataTable(strSql.ToString(), ht);
        }

        //成品入库
        public bool FGrk(DataTable dt, string locate_id)
        {
            // After the header, each carton adds five entries: a stock backup, the stock move, a
            // new detail line, and the disabling of the old FG detail line and of its header. For
            // example, 2 cartons give 11 entries.
            List<string> sufSql = new List<string>();//记录需要执行的SQL语句
            List<Hashtable> sufHt = new List<Hashtable>();
            StringBuilder strSql = new StringBuilder(1024);
            Hashtable hashtable = null;
            strSql.Remove(0, strSql.Length);
            // The number comes from the 'FG' sequence, but the header is written with type 'SH',
            // the same code set on the stock below. Orders made here therefore do not show up in
            // the FG-only queries of LadWarea and GetCaronNoAll.
            strSql.Append("EXEC sys_create_orderno 'sn12','FG','' ");
            string orderNo = "";//新生成的入库单号
            DataTable tmpDT = null;
            tmpDT = _database.GetDataTable(strSql.ToString());
            if (tmpDT.Rows.Count > 0)
            {
                orderNo = tmpDT.Rows[0][0].ToString();
            }
            strSql.Remove(0, strSql.Length);
            strSql.Append("insert into g_nc_listMain(order_no,type_code,guid)");
            strSql.Append(" values(@order_no,'SH',newid())");
            hashtable = new Hashtable(1);
            hashtable.Add("@order_no", orderNo);
            sufSql.Add(strSql.ToString());
            sufHt.Add(hashtable);
            foreach (DataRow dr in dt.Rows)
            {
                string cart_no = dr["carton_no"].ToString();//箱号

                strSql.Remove(0, strSql.Length);
                strSql.Append("select * from sys_stock where carton_no=@carton_no");
                hashtable = new Hashtable(1);
                hashtable.Add("@carton_no", cart_no);
                // Read at once, before the batch runs; a carton with no sys_stock row makes
                // Rows[0] throw and nothing is executed.
                DataTable dt2 = _database.GetDataTable(strSql.ToString(), hashtable);
                string lot_no = dt2.Rows[0]["lot_no"].ToString();
                string vendor_id = dt2.Rows[0]["vendor_id"].ToString();
                string qty = dt2.Rows[0]["qty"].ToString();
                string p_Id = dt2.Rows[0]["part_id"].ToString();
                //生成备份
                strSql.Remove(0, strSql.Length);
                hashtable = new Hashtable(1);
                // The backup must be queued before the UPDATE below. The batch runs in order, so
                // the copy keeps the old locate_id and status.
                strSql.Append("INSERT INTO [sys_ht_stock] ");
                strSql.Append("(ruid,[order_no],[weekly_order_no],[type_id],[buy_no],[vendor_id],[se_date],[part_id] ");
                strSql.Append(",[carton_no],[lot_no],[qty],[snp_qty],[plan_qty],[status],[iss_seq],[group_no] ");
                strSql.Append(",[locate_id],[date_code] ,[sta_order_no],[enabled],[guid])  ");
                strSql.Append("select ruid, order_no,weekly_order_no,type_id,buy_no,vendor_id,se_date, ");
                strSql.Append("part_id,carton_no,lot_no,qty,snp_qty,plan_qty,status,iss_seq,group_no, ");
                strSql.Append("locate_id,date_code,sta_order_no,enabled,newid()");
                strSql.Append("from sys_stock where carton_no=@carton_no ");
                hashtable.Add("@carton_no", cart_no);
                sufSql.Add(strSql.ToString());
                sufHt.Add(hashtable);
                //更新库存
                strSql.Remove(0, strSql.Length);
                hashtable = new Hashtable(3);
                // locate_id comes from the caller, and the status is always set to SH.
                strSql.Append(" UPDATE sys_stock set locate_id=@locate_id,status=@status  WHERE carton_no=@carton_no ");
                hashtable.Add("@carton_no", cart_no);
                hashtable.Add("@locate_id", locate_id);
                hashtable.Add("@status", "SH");

                sufSql.Add(strSql.ToString());
                sufHt.Add(hashtable);

                strSql.Remove(0, strSql.Length);
                // The detail line uses the sys_stock values read above; the queued update changes
                // only locate_id and status, so lot_no and qty are the same before and after it.
                strSql.Append("insert into g_nc_listDetail(order_no,part_id,carton_no,lot_no,qty,vendor_id,guid) ");
                strSql.Append("values(@order_no,@part_id,@carton_no,@lot_no,@qty,@vendor_id,newid())");
                hashtable = new Hashtable(6);
                hashtable.Add("@order_no", orderNo);
                hashtable.Add("@part_id", p_Id);
                hashtable.Add("@carton_no", cart_no);
                hashtable.Add("@lot_no", lot_no);
                hashtable.Add("@qty", qty);
                hashtable.Add("@vendor_id", vendor_id);
                sufSql.Add(strSql.ToString());
                sufHt.Add(hashtable);
                string order_no2 = "";
                strSql.Remove(0, strSql.Length);
                hashtable = new Hashtable(2);
                strSql.Append("select  b.order_no order_no, a.carton_no carton_no,c.part_no part_no ");
                strSql.Append("from [g_nc_listDetail] a  ");
                strSql.Append("left join  [g_nc_listMain] b on a.order_no=b.order_no  ");
                strSql.Append("left join sys_part c on a.part_id=c.part_id where a.carton_no=@carton_no and  b.type_code=@type_code ");
                hashtable.Add("@carton_no", cart_no);
                hashtable.Add("@type_code", "FG");

                // This lookup also runs at once and finds the FG order that holds the carton. When
                // several rows match, the first one returned is used. When none match, order_no2
                // stays empty and both updates below are still queued with it.
                DataTable dt1 = _database.GetDataTable(strSql.ToString(), hashtable);
                if (dt1.Rows.Count > 0)
                {
                    order_no2 = dt1.Rows[0]["order_no"].ToString();
                }
                //清空原成品配送单
                strSql.Remove(0, strSql.Length);
                hashtable = new Hashtable(2);
                // LadWarea and GetCaronNoAll filter only on the detail line's enabled flag, so
                // this update is what removes the carton from their results.
                strSql.Append(" UPDATE g_nc_listDetail set enabled='N'  WHERE carton_no=@carton_no and order_no=@order_no ");
                hashtable.Add("@carton_no", cart_no);
                hashtable.Add("@order_no", order_no2);
                sufSql.Add(strSql.ToString());
                sufHt.Add(hashtable);

                strSql.Remove(0, strSql.Length);
                hashtable = new Hashtable(1);
                // Marks the whole old FG header disabled, whatever other cartons it still lists.
                strSql.Append(" UPDATE g_nc_listMain set enabled='N'  WHERE order_no=@order_no ");
                hashtable.Add("@order_no", order_no2);
                sufSql.Add(strSql.ToString());
                sufHt.Add(hashtable);
            }
            return _database.ExecuteSQL(sufSql, sufHt);

        }
        /// <summary>
        /// 取指定用户所在工厂下所有的盘点订单
        /// </summary>
        /// <param name="userID">用户ID</param>
        public DataTable GetAllOrder(string userID)
        {
            StringBuilder strSql = new StringBuilder(1024);
            strSql.Remove(0, strSql.Length);
            Hashtable ht = new Hashtable(1);
            ht.Add("@userID", userID);
            // The factory is found here by emp_id, whereas CheckWarea matches emp_no. Only status
            // 2 orders are listed. chk_type codes 0 to 4 map to labels, and any other code gives a
            // NULL checkType. The desc applies only to create_hms; create_ymd sorts ascending.
            strSql.Append("select order_no,isnull((select warehouse_name from sys_warehouse as w where w.warehouse_id = g.warehouse_id),'') as warehouseName,g.chk_date,case chk_type when '0' then '年' when '1' then '季' when '2' then '月' when '3' then '全部' when '4' then '线上盘点' end as checkType from g_Checking_listMain as g where factory_id = (select factory_id from sys_emp where emp_id = @userID) and status = 2 order by create_ymd,create_hms desc");
            return _database.GetDataTable(strSql.ToString(), ht);
        }
        /// <summary>
        /// 盘点结束
        /// </summary>
        public void CheckOver(string orderNo)
        {
            Hashtable ht = new Hashtable(1);
            ht.Add("@orderNo", orderNo);
            StringBuilder strSql = new StringBuilder(1024);
            strSql.Remove(0, strSql.Length);
            // Moving the order from status 2 to 3 drops it from the list GetAllOrder returns.
            strSql.Append("update g_Checking_listMain set status = '3' where order_no = @orderNo");
            _database.ExecuteSQL(strSql.ToString(), ht);
        }
        public DataTable GetFactory(string orderNo)
        {
            Hashtable ht = new Hashtable(1);
            ht.Add("@orderNo", orderNo);
            StringBuilder strSql = new StringBuilder(1024);
            strSql.Remove(0, strSql.Length);
            // Returns the warehouse of the order's first g_Checking_listMain row, or an empty
            // table when no such order exists.
            strSql.Append("select warehouse_id ,warehouse_name from sys_warehouse where warehouse_id = (select top 1 warehouse_id from g_Checking_listMain where order_no = @orderNo)");
            return _database.GetDataTable(strSql.ToString(), ht);
        }
        /// <summary>
        /// 查看货位是否存在
        /// </summary>
        public DataTable CheckLocateType(string warehouseID)
        {
            Hashtable ht = new Hashtable(1);
            ht.Add("@warehouseID", warehouseID);
            // Counts the locations in this warehouse whose type is in the listed set.
            string strSql = " select count(*) from sys_locate where warehouse_id = @warehouseID and locate_type in ('SH','ZT','THE','BF','FG','TH','G')";
            DataTable sufDT = new DataTable();
            object reObj;
            reObj = _database.GetScalar(strSql, ht);
            // Only a count of exactly one passes. A count of 0 or 2 returns an empty DataTable
            // with no columns.
            if (reObj == null || reObj.ToString() != "1")
            {
                return sufDT;
            }
            else
            {
                // Once the check passes, every location of the warehouse is returned, whatever its
                // type.
                strSql = "select locate_id,locate_name from sys_locate where warehouse_id = @warehouseID";
                return _database.GetDataTable(strSql, ht);
            }
        }
        public int CheckLocate(string value,string order)
        {
            Hashtable ht = new Hashtable(2);
            ht.Add("@value", value);
            ht.Add("@orderNo", order);
            StringBuilder strSql = new StringBuilder(1024);
            strSql.Remove(0, strSql.Length);
            // Returns the location's locate_id parsed as an int, not a row count. 0 means the
            // location is not on a count sub-row of this order. int.Parse throws if locate_id is
            // not numeric.
            strSql.Append("select locate_id from g_Checking_listSub where order_no = @orderNo and locate_id = (select top 1 locate_id from sys_locate where locate_name = @value)");
            object locateId = _database.GetScalar(strSql.ToString(),ht);
            // The result is null when the name matches no sub row of the order, including when no
            // location has that name.
            if (locateId == null || int.Parse(locateId.ToString()) == 0)
                return 0;
            return int.Parse(locateId.ToString());
        }
        /// <summary>
        /// 根据货位ID取得盘点明细   线下盘点
        /// </summary>
        /// <param name="locate"></param>
        public DataTable GetCheckDetail(string locate)
        {
            Hashtable ht = new Hashtable(1);
            ht.Add("@locate", locate);
            // Grouping by location and part collapses several cartons of one part into one row.
            // checkQty is a constant 0 for the client to fill in, and only enabled stock is
            // included.
            string sqlStr = @"select l.locate_name,p.part_no,0 as checkQty from sys_stock as s inner join sys_part as p
                                on s.part_id = p.part_id inner join sys_locate as l on s.locate_id = l.locate_id 
                                where s.locate_id = @locate and s.enabled = 'Y' group by l.locate_name,p.part_no";
            return _database.GetDataTable(sqlStr, ht);
        }
        /// <summary>
        /// 根据订单号取得盘点明细   线上盘点
        /// </summary>
        public DataTable GetCheckDetailByLocate(string order)
        {
            Hashtable ht = new Hashtable(1);
            ht.Add("@orderNo", order);
            // chk_qty here is the running total that UpateMtQty adds to. The left joins keep sub
            // rows whose location or part is missing, with NULL names.
            string sql = @" select s.chk_qty as mt_qty,l.locate_name as locate,p.part_no as part from g_Checking_listSub as s 
                                left join sys_locate as l on s.locate_id = l.locate_id 
                                left join sys_part as p on s.part_id = p.part_id where s.order_no = @orderNo order by l.locate_name";
            return _database.GetDataTable(sql, ht);
        }
        public string GetPartNote(string partID)
        {
            Hashtable ht = new Hashtable(1);
            ht.Add("@partID", partID);
            StringBuilder strSql = new StringBuilder(1024);
            strSql.Remove(0, strSql.Length);
            // Returns the part_spec column of the part with this part_id.
            strSql.Append("select part_spec from sys_part where part_id = @partID");
            return _database.GetScalar(strSql.ToString(), ht).ToString();
        }
        /// <summary>
        /// 空箱记录数量
        /// </summary>
        public string UpateMtQty(string order, string conNo, string locate,int count, string userID, string ymd, string hms)
        {
            Hashtable ht = new Hashtable(4);
            ht.Add("@locate", locate);
            ht.Add("@orderNo", order);
            ht.Add("@conNo", conNo);
            StringBuilder strSql = new StringBuilder(1024);
            strSql.Remove(0, strSql.Length);
            // Return codes: "1" means the carton is not on this order at this location, "2" means
            // it is already counted, "3" means the count was recorded, and "-1" means the update
            // batch failed.
            strSql.Append("select count(*) from g_Checking_listDetail where order_no = @orderNo and carton_no = @conNo and locate_id = @locate");
            object tempObj = _database.GetScalar(strSql.ToString(), ht);
            if (tempObj==null || int.Parse(tempObj.ToString()) == 0)
                return "1";//箱号不存在
            strSql.Remove(0, strSql.Length);
            // A carton counts as uncounted only while its chk_qty is 0, so a carton recorded with
            // 0 can be counted again.
            strSql.Append("select count(*) from g_Checking_listDetail where order_no = @orderNo and carton_no = @conNo and chk_qty = 0  and locate_id = @locate");
            tempObj = _database.GetScalar(strSql.ToString(), ht);
            if (tempObj==null || int.Parse(tempObj.ToString()) == 0)
                return "2";//箱号已经盘点
            List<Hashtable> sufHt = new List<Hashtable>();
            Hashtable reHt = new Hashtable(4);
            // A count of -1 asks for the system quantity from sys_stock. Any other value, 0
            // included, is written as the counted quantity.
            if (count == -1)
            {
                //查找SYS_STOCK表的尾数
                strSql.Remove(0, strSql.Length);
                // If the carton is not at that location in sys_stock, tempObj is null and 0 is
                // written, so the part's running total keeps its earlier counts.
                strSql.Append("select qty from sys_stock where carton_no =@conNo and locate_id = @locate");
                tempObj = _database.GetScalar(strSql.ToString(), ht);
                reHt.Add("@tempObj", tempObj ?? 0);
            }
            else
            {
                reHt.Add("@tempObj", count);
            }
            reHt.Add("@locate", locate);
            reHt.Add("@orderNo", order);
            reHt.Add("@conNo", conNo);
            reHt.Add("@userid", userID);
            reHt.Add("@ymd", ymd);
            reHt.Add("@hms", hms);
            sufHt.Add(reHt);
            //记录数量同时累计分支
            strSql.Remove(0, strSql.Length);
            // Both updates share one SQL string and the one parameter table reHt, so they run as a
            // single batch entry. The detail row is overwritten, while the sub row is incremented:
            // with a stock qty of 12 and a sub chk_qty of 30, the detail becomes 12 and the sub
            // becomes 42. The detail update matches on order and carton only, not location.
            strSql.Append(" update g_Checking_listDetail set chk_qty=@tempObj,update_userid = @userid,update_ymd = @ymd,update_hms = @hms where order_no =@orderNo and carton_no = @conNo ");
            strSql.Append(" update g_Checking_listSub set chk_qty = chk_qty  + @tempObj,update_userid = @userid,update_ymd = @ymd,update_hms = @hms where order_no = @orderNo and part_id = (select top 1 part_id from g_Checking_listDetail where order_no = @orderNo and locate_id = @locate and carton_no = @conNo) and locate_id = @locate");
            List<string> sufStr = new List<string>();
            sufStr.Add(strSql.ToString());
            if (_database.ExecuteSQL(sufStr, sufHt))
            {
                return "3";//成功取得记录数量
            }
            return "-1";
        }
        public bool CheckBoxNoIsHas(string boxNo)
        {
            Hashtable ht = new Hashtable(1);
            ht.Add("@boxNo", boxNo);
            string strSql = "select count(*) from sys_stock where carton_no = @boxNo";
            // count(*) comes back as a boxed Int32, so the cast unboxes it directly; one or more
            // stock rows for the box give true.
            int count = (int)_database.GetScalar(strSql, ht);
            if (count == 0)
                return false;
            return true;
        }
        public string GetPartIDByOrder(string order,string locateID)
        {
            Hashtable ht = new Hashtable(2);
            ht.Add("@orderNo", order);
            ht.Add("@locateID", locateID);
            // Returns the part of the first sub row for this order and location; when several
            // parts share the location, only one is returned.
            string strSql = "select top 1 part_id from  g_Checking_listSub where order_no = @orderNo and locate_id = @locateID";
            return _database.GetScalar(strSql, ht).ToString();
        }
        /// <summary>
        /// 盘点过程，更换箱号（先核对下本订单的该箱号是否已经过账，如果已经过账修改过账库存，如果没有过账修改原始库存）
        /// </summary>
        public bool ChangeCheckBoxNo(string strOrder,string locate,string boxNo, string userID, string ymd, string hms)
        {
            Hashtable ht = new Hashtable(6);
            ht.Add("@orderNo", strOrder);
            ht.Add("@locate", locate);
            ht.Add("@boxNo", boxNo);
            ht.Add("@userID", userID);
            ht.Add("@ymd", ymd);
            ht.Add("@hms", hms);
            //查明细表
            string strSql = " select * from g_Checking_listDetail where order_no = @orderNo and carton_no = @boxNo";
            // Both lookups run before any change is made, so the branches below act on the state
            // as it was on entry.
            DataTable mt_dt = _database.GetDataTable(strSql, ht);
            // The sub row is found by order and by the carton's part from sys_stock, not by
            // location.
            strSql = " select * from g_Checking_listSub where  order_no = @orderNo and part_id = (select top 1 part_id from sys_stock where carton_no = @boxNo)";
            DataTable sub_dt = _database.GetDataTable(strSql, ht);
            if (sub_dt.Rows.Count == 0)//如果子数据不存在，创建子数据
            {
                // Creates the sub row with card_no set to the order's highest card_no plus one,
                // cast as a number ('7' becomes '8'), and takes part_id and stock_qty from
                // sys_stock. It runs in its own call, so it stays even if the batch below fails.
                strSql = "declare @carNo varchar(50)  select @carNo = max(card_no) from g_Checking_listSub where order_no = @orderNo set @carNo = convert(varchar(50),(cast(@carNo as int)+1))    declare @partid varchar(50) select top 1 @partid = part_id from sys_stock where carton_no = @boxNo   declare @qty int select @qty = qty from sys_stock where carton_no = @boxNo   insert into g_Checking_listSub (order_no,card_no,locate_id,part_id,stock_qty) values (@orderNo,@carNo,@locate,@partid,@qty) ";
                _database.ExecuteSQL(strSql, ht);
            }
            if (mt_dt.Rows.Count == 0)//如果本箱号从未盘点过，新增一条记录
            {
                // For a carton not yet on the order, one entry copies it from sys_stock into the
                // detail table with stock_qty set to the stock qty, then moves and enables the
                // stock row at the new location.
                strSql = " insert into g_Checking_listDetail (order_no,warehouse_id,locate_id,part_id,carton_no,stock_qty) select @orderNo as orderNo,(select warehouse_id from sys_locate as l where l.locate_id = @locate) as wareID,@locate as locateID,part_id,carton_no,qty  from sys_stock where carton_no = @boxNo   update sys_stock set enabled = 'Y',locate_id = @locate,update_userid = @userID,update_ymd = @ymd,update_hms =@hms where carton_no = @boxNo";
                List<string> reStrSql = new List<string>();
                reStrSql.Add(strSql);
                List<Hashtable> reHt = new List<Hashtable>();
                reHt.Add(ht);
                return _database.ExecuteSQL(reStrSql, reHt);
            }
            else//如果本箱号已盘点过，需要变更货位
            {
                // For a carton already on the order, both the detail row and the stock row are
                // moved to the new location. The counted chk_qty is left as it was.
                strSql = " update g_Checking_listDetail set locate_id = @locate,update_userid = @userID,update_ymd = @ymd,update_hms =@hms where order_no = @orderNo and carton_no = @boxNo  ";
                strSql = strSql + " update sys_stock set enabled = 'Y',locate_id = @locate,update_userid = @userID,update_ymd = @ymd,update_hms =@hms where carton_no = @boxNo";
                List<string> reStrSql = new List<string>();
                reStrSql.Add(strSql);
                List<Hashtable> reHt = new List<Hashtable>();
                reHt.Add(ht);
                return _database.ExecuteSQL(reStrSql, reHt);
            }
        }
        /// <summary>
        /// lotNo is the six characters starting at zero-based index 14 of boxNo, so a 20-character
        /// box number yields its last six characters. A box number shorter than 20 characters makes
        /// Substring throw before anything is inserted.
        /// </summary>
        public bool InsertStockNew(string partNo, string boxNo, string locate, string factory)
        {
            //取得Date_code
            string lotNo = boxNo.Substring(14, 6);
            //插入记录
            Hashtable ht = new Hashtable(5);
            ht.Add("@boxNo", boxNo);
            ht.Add("@lotNo", lotNo);
            ht.Add("@locate", locate);
            ht.Add("@factory", factory);
            ht.Add("@partNo", partNo);
            // Inserts one stock row for each sys_part row with this part_no, so an unknown part
            // inserts nothing. qty, snp_qty and plan_qty all take default_box_qty, and status is
            // set to 'E'.
            string strSql = "insert into sys_stock (part_id,carton_no,lot_no,qty,snp_qty,plan_qty,status,locate_id,factory_id) select part_id, @boxNo as boxNo,@lotNo as lotNo,default_box_qty,default_box_qty,default_box_qty,'E' as Status,@locate as locate,@factory as factory from sys_part where part_no = @partNo ";
            List<string> reStrSql = new List<string>();
            reStrSql.Add(strSql);
            List<Hashtable> reHt = new List<Hashtable>();
            reHt.Add(ht);
            return _database.ExecuteSQL(reStrSql, reHt);
        }
        public DataTable GetStockDateByLocate(string locate)
        {
            Hashtable ht = new Hashtable(1);
            ht.Add("@locate", locate);
            // Lists the enabled cartons at the location. The left join keeps cartons with no
            // matching part, showing a NULL part_no.
            string strSql = "select p.part_no,s.carton_no,s.lot_no,s.qty from sys_stock as s left join sys_part as p on s.part_id = p.part_id where s.locate_id = @locate and s.enabled = 'Y'";
            return _database.GetDataTable(strSql, ht);
        }
        public string GetLocateByBoxNo(string boxNo)
        {
            Hashtable ht = new Hashtable(1);
            ht.Add("@boxNo", boxNo);
            string sqlStr = @"select locate_name from sys_locate as l left join sys_stock as s on l.locate_id = s.locate_id where s.carton_no = @boxNo";
            object re = _database.GetScalar(sqlStr, ht);
            // An empty string is returned both when no carton matched and when the location name
            // itself is empty.
            if (re == null || re.ToString().Equals(""))
                return "";
            return re.ToString();
        }

    }
}
