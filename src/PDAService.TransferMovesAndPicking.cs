/*
 * Provides PDA-facing database operations for warehouse transfers, putaway, location checks, stock
 * counts and picking against outsourcing orders, all through the shared _database helper. Read
 * methods bind values through Hashtable parameters, while the submit methods (InsertInPur,
 * InsertMove, PickSubmit, InsertLocateToFreeze) concatenate a single T-SQL batch escaped by
 * QuoteSqlText and FormatSqlNumber and run it as one statement. InsertInPur disables the type 'S'
 * detail rows that GetZTOrder lists and moves cartons into the factory's 'SH' location, which is
 * where GetInPur looks; InsertMove then sets each carton's location from its row. For picking,
 * GetPickData and ChangeStatus compute the same need-versus-picked totals, and the detail status
 * '1' that ChangeStatus sets is what CheckOutOrder reads.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Text;
using System.Collections.Generic;
using DataAccessLayer;

namespace com.garravik
{
    public partial class PDAService
    {

        /// <summary>
        /// 获取orderNo获取总调令单数据
        /// </summary>
        /// <param name="orderNo"></param>
        /// <returns></returns>
        public DataTable GetZTOrder(string orderNo)
        {

            // Only enabled type 'S' rows are returned, so cartons that InsertInPur has already set
            // to enabled 'N' drop out; rows come sorted by part and then carton, each with its
            // part number and a constant not-scanned marker column for the client to update.
            string sql = "select h.*,(select p.part_no from sys_part as p where p.part_id = h.part_id) as partNo,'未扫描' as isScan from g_allocate_ht_listDetail as h  where h.order_no = @order_no and enabled = 'Y' and type_code = 'S' order by h.part_id,h.carton_no";

            Hashtable hash = new Hashtable(1);
            hash.Add("@order_no", orderNo ?? string.Empty);
            return this._database.GetDataTable(sql, hash);

        }

        /// <summary>
        /// 供应商调令单更新入库
        /// </summary>
        /// <param name="table"></param>
        /// <param name="orderNo"></param>
        /// <param name="iuserID"></param>
        /// <returns></returns>
        public bool InsertInPur(DataTable table, List<string> list, string factoryID, string orderNo, int iuserID)
        {
            // The list is positional: [0] new order number, [1] type code, [2] reference number,
            // [3] factory id (must parse as a number). An empty table still inserts this header
            // row.
            string sql = "insert into g_allocate_ht_listMain (order_no,type_code,ref_no,factory_id,update_userid) values ('"
                         + QuoteSqlText(list[0]) + "','" + QuoteSqlText(list[1]) + "','" + QuoteSqlText(list[2]) + "'," + FormatSqlNumber(list[3]) + "," + iuserID + ")   ";
            // Suffix that keeps the T-SQL variable names unique per row, because every row's
            // statements share one batch and declaring the same variable twice in a batch is an
            // error.
            int i = 0;
            foreach (DataRow item in table.Rows)
            {
                // Per carton, in order: disable the old 'S' detail row of orderNo, add a detail
                // row under the new order (qty taken from default_box_qty, one box), move the
                // stock to the factory's first 'SH' location, and copy the moved stock row into
                // sys_ht_stock.
                sql = sql
                    + " update g_allocate_ht_listDetail set g_allocate_ht_listDetail.enabled = 'N'  where g_allocate_ht_listDetail.order_no = '" + QuoteSqlText(orderNo) + "' and g_allocate_ht_listDetail.type_code = 'S' and g_allocate_ht_listDetail.carton_no = '" + QuoteSqlText(item["carton_no"]) + "' " +
                    " insert into g_allocate_ht_listDetail (order_no,type_code,part_id,carton_no,lot_no,group_no,qty,Box_qty,factory_id,locate_id,default_box_qty,type,update_userid) values ('"
                    + QuoteSqlText(list[0]) + "','" + QuoteSqlText(list[1]) + "'," + FormatSqlNumber(item["part_id"]) + ",'" + QuoteSqlText(item["carton_no"]) + "','" + QuoteSqlText(item["lot_no"]) + "','" + QuoteSqlText(item["group_no"]) + "'," + FormatSqlNumber(item["default_box_qty"]) + ",1," + FormatSqlNumber(factoryID) + "," + FormatSqlNumber(item["locate_id"]) + "," + FormatSqlNumber(item["default_box_qty"]) + ",'0'," + iuserID + ")   " +
                    " update sys_stock set locate_id = (select top 1 locate_id from sys_factory as f left join sys_warehouse as w on f.factory_id = w.factory_id left join  sys_locate as l on w.warehouse_id = l.warehouse_id where locate_type = 'SH'and f.factory_id = "+FormatSqlNumber(factoryID)+"),factory_id = " + FormatSqlNumber(factoryID) + ",group_no = '" + QuoteSqlText(item["group_no"]) + "'  where carton_no = '" + QuoteSqlText(item["carton_no"]) + "' " +
                    " insert into sys_ht_stock (order_no,weekly_order_no,type_id,buy_no,vendor_id,se_date,part_id,part_no,carton_no,lot_no,qty,snp_qty,plan_qty,status,iss_seq,group_no,locate_id,date_code,type,factory_id,prd_lot_no,ship_no,version_no) select  order_no,weekly_order_no,type_id,buy_no,vendor_id,se_date,part_id,part_no,carton_no,lot_no,qty,snp_qty,plan_qty,status,iss_seq,group_no,locate_id,date_code,type,factory_id,prd_lot_no,ship_no,version_no from sys_stock where carton_no = '" + QuoteSqlText(item["carton_no"]) + "'" +
                   "  declare @guid"+i+" varchar(100) " +
                   " select top 1 @guid"+i+" = td.guid from g_allocate_task_listMain as tm left join g_allocate_task_listDetail as td on tm.order_no = td.order_no where tm.factory_id_from = " + FormatSqlNumber(factoryID) + " and tm.status = 'N' and td.total_qty> td.Receive_qty and td.part_id = " + FormatSqlNumber(item["part_id"]) + " order by td.type desc,tm.need_tm " +
                   " update  g_allocate_task_listDetail set Receive_qty = Receive_qty+ " + FormatSqlNumber(item["qty"]) + ",ReceiveBox_qty = ReceiveBox_qty + 1 where guid = @guid"+i+
                   "  declare @total_qty"+i+"  int declare @Alloc_qty"+i+" int declare @Ship_qty"+i+" int declare @Receive_qty"+i+" int select @total_qty"+i+" = total_qty,@Alloc_qty"+i+" = Alloc_qty,@Ship_qty"+i+"=Ship_qty,@Receive_qty"+i+" = Receive_qty from g_allocate_task_listDetail where guid = @guid"+i+
                   " if @total_qty"+i+" = @Alloc_qty"+i+" and @total_qty"+i+" = @Ship_qty"+i+" and @total_qty"+i+" = @Receive_qty"+i+" begin   " +
                   " update  gm set gm.status = 'Y' from g_allocate_task_listMain as gm where gm.order_no = (select gd.order_no from g_allocate_task_listDetail as gd where gd.guid = @guid"+i+")  end" ;
                i++;
            }
            // The whole batch goes in as a single list entry, so ExecuteSQL receives one statement
            // string for every row.
            ArrayList stmList = new ArrayList();
            stmList.Add(sql);
            return this._database.ExecuteSQL(stmList);
        }

        /// <summary>
        /// 判断本厂区下是否包含库位
        /// </summary>
        /// <returns></returns>
        public string CheckLocatTy(string factoryID,string locateID)
        {
            // The builder is reused for both queries; both read the same Hashtable, so the second
            // query binds @locate_id again.
            StringBuilder sb = new StringBuilder(1024);
            sb.Remove(0, sb.Length);
            sb.Append("select count(*) from sys_locate where locate_id = @locate_id and warehouse_id in (select warehouse_id from sys_warehouse where factory_id = @factory_id)");
            Hashtable hash = new Hashtable(2);
            hash.Add("@locate_id", locateID);
            hash.Add("@factory_id", factoryID);
            object obj = this._database.GetScalar(sb.ToString(), hash);
            
            // First check: the location must be in a warehouse of this factory. A null or zero
            // count returns the not-in-this-factory message.
            if (obj == null || Convert.ToInt32(obj.ToString()) == 0)
                return "该库位不属于本厂区！";
            else
            {
                sb.Remove(0, sb.Length);
                // Second check: the location type must be one of the normal storage types listed
                // here. An empty return string means both checks passed.
                sb.Append(" select count(*) from sys_locate where locate_id = @locate_id and locate_type in ('A','B','C','R','PR','L')");
                obj = this._database.GetScalar(sb.ToString(), hash);
                
                if (obj == null || Convert.ToInt32(obj.ToString()) == 0)
                    return "该库位不是正常库位！";
                else
                    return "";
            }
        }

        /// <summary>
        /// Returns the id for a location name, or an empty string when no row matches. A null name
        /// is searched as an empty string.
        /// </summary>
        public string GetLocateID(string locateName)
        {
            string sql = " select locate_id from sys_locate where locate_name = @locate_name";
            Hashtable hash = new Hashtable(1);
            hash.Add("@locate_name", locateName ?? string.Empty);
            object obj = this._database.GetScalar(sql, hash);
            if (obj == null)
                return "";
            else
                return obj.ToString();
        }

        /// <summary>
        /// Same lookup as GetLocateID but returns locate_type, or an empty string when the name is
        /// not found.
        /// </summary>
        public string GetLocateType(string locateName)
        {
            string sql = " select locate_type from sys_locate where locate_name = @locate_name";
            Hashtable hash = new Hashtable(1);
            hash.Add("@locate_name", locateName ?? string.Empty);
            object obj = this._database.GetScalar(sql, hash);
            if (obj == null)
                return "";
            else
                return obj.ToString();
        }

        /// <summary>
        /// 获取厂区待入库的物资
        /// </summary>
        /// <param name="factoryId"></param>
        /// <returns></returns>
        public DataTable GetInPur(string factoryId)
        {
            // Lists every stock row in any 'SH' location of the factory, the same location type
            // InsertInPur moves cartons into. Each row is counted as one box and starts with the
            // not-scanned marker.
            string sql = " select  *,1 as totalBox_qty,'未扫描' as isScan,(select p.part_no from sys_part as p where p.part_id = s.part_id) as partNo from sys_stock as s where locate_id in (select  l.locate_id from sys_factory as f left join sys_warehouse as w on f.factory_id = w.factory_id left join  sys_locate as l on w.warehouse_id = l.warehouse_id where locate_type = 'SH'and f.factory_id = @factory_id)";
            Hashtable hash = new Hashtable(1);
            hash.Add("@factory_id", factoryId);
            return this._database.GetDataTable(sql, hash);
        }

         /// <summary>
        /// 供应商调令单更新
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public bool InsertMove(DataTable table,List<string> list,string factoryId)
        {
            // The list uses the same positional layout as InsertInPur. Unlike InsertInPur, it
            // records no user, disables no earlier rows and touches no task.
            string sql = "insert into g_allocate_ht_listMain (order_no,type_code,ref_no,factory_id) values ('"
                         + QuoteSqlText(list[0]) + "','" + QuoteSqlText(list[1]) + "','" + QuoteSqlText(list[2]) + "',"+ FormatSqlNumber(list[3]) + ")   ";
            

            foreach (DataRow item in table.Rows)
            {
                // Per carton: add a detail row, move the stock to the location given in the row
                // (not a looked-up 'SH' one), then copy the updated stock row into sys_ht_stock.
                sql = sql
                + " insert into g_allocate_ht_listDetail (order_no,type_code,part_id,carton_no,lot_no,group_no,qty,Box_qty,factory_id,locate_id,default_box_qty,type) values ('"
                + QuoteSqlText(list[0]) + "','" + QuoteSqlText(list[1]) + "'," + FormatSqlNumber(item["part_id"]) + ",'" + QuoteSqlText(item["carton_no"]) + "','" + QuoteSqlText(item["lot_no"]) + "','" + QuoteSqlText(item["group_no"]) + "'," + FormatSqlNumber(item["default_box_qty"]) + ",1," + FormatSqlNumber(factoryId) + "," + FormatSqlNumber(item["locate_id"]) + "," + FormatSqlNumber(item["default_box_qty"]) + ",'0')   " 
                + " update sys_stock set locate_id = "+FormatSqlNumber(item["locate_id"])+",factory_id = "+FormatSqlNumber(factoryId)+",group_no = '" + QuoteSqlText(item["group_no"]) + "'  where carton_no = '" + QuoteSqlText(item["carton_no"]) + "' " 
                + " insert into sys_ht_stock (order_no,weekly_order_no,type_id,buy_no,vendor_id,se_date,part_id,part_no,carton_no,lot_no,qty,snp_qty,plan_qty,status,iss_seq,group_no,locate_id,date_code,type,factory_id,prd_lot_no,ship_no,version_no) select  order_no,weekly_order_no,type_id,buy_no,vendor_id,se_date,part_id,part_no,carton_no,lot_no,qty,snp_qty,plan_qty,status,iss_seq,group_no,locate_id,date_code,type,factory_id,prd_lot_no,ship_no,version_no from sys_stock where carton_no = '" + QuoteSqlText(item["carton_no"]) + "'"
                + "   ";
            }

            ArrayList stmList = new ArrayList();
            stmList.Add(sql);

            return this._database.ExecuteSQL(stmList);
        }

        /// <summary>
        /// 按库位盘点
        /// </summary>
        /// <returns></returns>
        public bool InsertLocateToFreeze(string order, string locate)
        {
            // Adds one count-detail row per stock row in the location, with the current qty as
            // stock quantity and zero counted and zero difference.
            string sql = " insert into g_Checking_listDetail (order_no,warehouse_id,locate_id,part_id,carton_no,stock_qty,chk_qty,diff_qty)  ";
            
                sql = sql + " select '" + QuoteSqlText(order) + "' as orderNO,(select warehouse_id from sys_locate as l where l.locate_id = "+FormatSqlNumber(locate)+") as warehouseID,";
                
                sql = sql + " s.locate_id,s.part_id,s.carton_no,qty,0 as Chk,0 as diff from  sys_stock as s where locate_id = " + FormatSqlNumber(locate);
                // A SELECT that assigns variables over several grouped rows leaves them holding
                // one group's values, so the single sub row below carries one part and that part's
                // summed quantity.
                sql = sql +" declare @part int declare @count int select @part = part_id,@count = sum(qty) from sys_stock where locate_id = "+FormatSqlNumber(locate)+" group by part_id";
                // The next card number is one past the order's highest, e.g. existing cards 1 to 3
                // give 4. With no cards yet, isnull turns the null max into 0, giving 1.
                sql = sql +" declare @maxCard int select @maxCard = isnull(max(card_no),0)+1 from g_Checking_listSub where order_no = '"+QuoteSqlText(order)+"' ";
                sql = sql + " insert into g_Checking_listSub (order_no,card_no,locate_id,part_id,stock_qty,chk_qty,diff_qty) values ( ";
                sql = sql + " '" + QuoteSqlText(order) + "',@maxCard,"+FormatSqlNumber(locate)+",@part,@count,0,0 ) ";
            
            ArrayList stmList = new ArrayList();
            stmList.Add(sql);

            return this._database.ExecuteSQL(stmList);
        }

 
        /// <summary>
        /// 验证工单库位
        /// </summary>
        /// <param name="mtArea"></param>
        /// <returns></returns>
        public bool ValidateMtArea(string mtArea)
        {
            // The location is valid when an enabled row with this name has type A, B, C or P.
            // Finding no row returns false.
            string sql = @"SELECT TOP 1 locate_id FROM sys_locate WHERE locate_name=@locate_name AND locate_type IN('A','B','C','P') AND enabled='Y'";
            
            
            Hashtable hash = new Hashtable(1);
            hash.Add("@locate_name", mtArea);
            object obj = this._database.GetScalar(sql, hash);
            if (obj == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 验证工单库位
        /// </summary>
        /// <param name="mtArea"></param>
        /// <returns></returns>
        public bool ValidateMtArea1(string mtArea)
         {
             // Stricter than ValidateMtArea: type P is not accepted here.
             string sql = @"SELECT TOP 1 locate_id FROM sys_locate WHERE locate_name=@locate_name AND locate_type IN('A','B','C') AND enabled='Y'";
             Hashtable hash = new Hashtable(1);
             hash.Add("@locate_name", mtArea);
             object obj = this._database.GetScalar(sql, hash);
             if (obj == null)
             {
                 return false;
             }
             return true;
         }
        /// <summary>
        /// 判断库位是否正确
        /// </summary>
        /// <param name="mtArea"></param>
        /// <returns></returns>
        public bool CheckMtArea(string mtArea,string type)
        {
            // Returns the type of the enabled A/B/C location with this name. The method succeeds
            // only when that type matches the expected one.
            string sql = @"SELECT TOP 1 locate_type FROM sys_locate WHERE locate_name=@locate_name AND locate_type in('A','B','C') AND enabled='Y'";
            Hashtable hash = new Hashtable(1);
            hash.Add("@locate_name", mtArea);
            object obj = this._database.GetScalar(sql, hash);
            
            if (obj == null)
            {
                return false;
            }

            
            // The comparison ignores case, e.g. type "a" matches stored "A". type must not be
            // null, or ToUpper throws.
            if (obj.ToString().ToUpper() != type.ToUpper())
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// 移动

        /// </summary>
        /// <param name="mtArea"></param>
        /// <param name="cartonNo"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public DataTable MtPutaway(string mtArea,string cartonNo, int userId)
        {
            
            // Delegates the move to the mt_putaway procedure and returns its result set unchanged.
            // The last two arguments are always passed as empty strings.
            string sql = @"EXEC mt_putaway @mt_area,@carton_no,@user_id,'',''";
            Hashtable hash = new Hashtable(3);
            hash.Add("@mt_area", mtArea);
            hash.Add("@carton_no", cartonNo);
            hash.Add("@user_id", userId);
            return this._database.GetDataTable(sql, hash);
        }


        public DataTable MtPutaway1(string mtArea, string cartonNo, int userId)
        {
            // Same call shape as MtPutaway but runs mt_putaway1.
            string sql = @"EXEC mt_putaway1 @mt_area,@carton_no,@user_id,'',''";
            Hashtable hash = new Hashtable(3);
            hash.Add("@mt_area", mtArea);
            hash.Add("@carton_no", cartonNo);
            hash.Add("@user_id", userId);
            return this._database.GetDataTable(sql, hash);
        }
        /// <summary>
        /// 搜索外箱
        /// </summary>
        /// <param name="group_no"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public DataTable Mtput(string group_no, string userId)
        {
   

            // An empty table with no columns is what a blank group number returns.
            DataTable dt = new DataTable();
            Hashtable cmdParms = new Hashtable(1);

            // Both comparisons test the same thing: a whitespace-only group number skips the
            // query. A null group_no throws on Trim.
            if (!(group_no.Trim() == "" || group_no.Trim() == string.Empty))
            {
                string sql = @"select carton_no from sys_stock where group_no=@group_no and enabled='Y' ";
    
                cmdParms.Add("@group_no", group_no );
                return this._database.GetDataTable(sql, cmdParms);
            }
            else
                return dt;

        }


        /// <summary>
        /// 验证拉料点库位

        /// </summary>
        /// <param name="mtArea"></param>
        /// <returns></returns>
        public DataTable ValidateLineLocate(string mtArea)
        {
            // Returns the validate_line_locate result set as-is. The trailing two arguments are
            // fixed empty strings.
            string sql = @"EXEC validate_line_locate @mt_area,'',''";
            Hashtable hash = new Hashtable(1);
            hash.Add("@mt_area", mtArea);
            return this._database.GetDataTable(sql, hash);
        }

        
        /// <summary>
        /// 线边仓投料/撤回

        /// </summary>
        /// <param name="mtArea"></param>
        /// <param name="cartonNo"></param>
        /// <param name="qty"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public DataTable MtPrd(string mtArea,string cartonNo, string qty,int userId,int factoryId)
        {
            // The quantity goes to mt_prd1 as the raw string from the caller; any parsing happens
            // inside the procedure.
            string sql = @"EXEC mt_prd1 @mt_area,@carton_no,@qty,@user_id,@factoryId,'',''";
            Hashtable hash = new Hashtable(4);
            hash.Add("@mt_area", mtArea);
            hash.Add("@carton_no", cartonNo);
            hash.Add("@qty", qty);
            hash.Add("@user_id", userId);
            hash.Add("@factoryId", factoryId);
            return this._database.GetDataTable(sql, hash);
        }

        /// <summary>
        /// 获取待入库箱号列表
        /// </summary>
        /// <param name="mtArea"></param>
        /// <returns></returns>
        public DataTable GetCartonList(string mtArea)
        {
            // The location text is passed straight to the GetCartonList procedure.
            string sql = @"EXEC GetCartonList @mt_area";
            Hashtable hash = new Hashtable(1);
            hash.Add("@mt_area", mtArea);
            return this._database.GetDataTable(sql, hash);
        }

        public DataTable GetPartList(string input)
        {
            // The input is bound under the name @mt_area, the same parameter name GetCartonList
            // uses.
            string sql = @"EXEC GetPartList @mt_area";
            Hashtable hash = new Hashtable(1);
            hash.Add("@mt_area", input);
            return this._database.GetDataTable(sql, hash);
        }

        /// <summary>
        /// 验证SERIAL NO.
        /// </summary>
        /// <param name="serialNo"></param>
        /// <param name="userId"></param>

        /// <returns></returns>
        public DataTable ValidateSerialNo(string serialNo, int userId)
        {
            // Result set of validate_serial returned directly; two empty strings fill the trailing
            // procedure arguments.
            string sql = @"EXEC validate_serial @serial_no,@user_id,'',''";
            Hashtable hash = new Hashtable(2);
            hash.Add("@serial_no", serialNo);
            hash.Add("@user_id", userId);
            return this._database.GetDataTable(sql, hash);
        }

        /// <summary>
        /// 验证TRAY
        /// </summary>
        /// <param name="serialNo"></param>
        /// <param name="trayNo"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public DataTable ValidateTray(string serialNo, string trayNo, int userId)
        {
            // Passes serial, tray and user to validate_tray and returns its rows.
            string sql = @"EXEC validate_tray @serial_no,@tray_no,@user_id,'',''";
            Hashtable hash = new Hashtable(3);
            hash.Add("@serial_no", serialNo);
            hash.Add("@tray_no", trayNo);
            hash.Add("@user_id", userId);
            return this._database.GetDataTable(sql, hash);
        }


        /// <summary>
        /// 批量移位
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public DataTable MtMoveBatch(string mtAreaSrc, string mtAreaDesc, int flag, int userId)
        {
            // flag is passed through to mt_move_batch without interpretation here.
            string sql = @"EXEC mt_move_batch @mt_area_src,@mt_area_desc,@flag,@user_id,'',''";
            Hashtable hash = new Hashtable(4);
            hash.Add("@mt_area_src", mtAreaSrc);
            hash.Add("@mt_area_desc", mtAreaDesc);
            hash.Add("@flag", flag);
            hash.Add("@user_id", userId);
            return this._database.GetDataTable(sql, hash);
        }

        /// <summary>
        /// Moves one carton between locations through mt_move_single.
        /// </summary>
        public DataTable MtMoveSingle(string mtAreaSrc, string mtAreaDesc, string cartonNo, int userId)
        {
            string sql = @"EXEC mt_move_single @mt_area_src,@mt_area_desc,@carton_no,@user_id,'',''";
            Hashtable hash = new Hashtable(4);
            hash.Add("@mt_area_src", mtAreaSrc);
            hash.Add("@mt_area_desc", mtAreaDesc);
            hash.Add("@carton_no", cartonNo);
            hash.Add("@user_id", userId);
            return this._database.GetDataTable(sql, hash);
        }

        /// <summary>
        /// IsGroup defaults to "N" and is bound after the two fixed empty strings, matching its
        /// position in the call text.
        /// </summary>
        public DataTable MtMoveSingleJLC(string mtAreaSrc, string mtAreaDesc, string cartonNo, int userId, int factoryId, string IsGroup ="N")
        {
            string sql = @"EXEC mt_move_single_jlc @mt_area_src,@mt_area_desc,@carton_no,@user_id,@factoryId,'','',@IsGroup";
            Hashtable hash = new Hashtable(5);
            hash.Add("@mt_area_src", mtAreaSrc);
            hash.Add("@mt_area_desc", mtAreaDesc);
            hash.Add("@carton_no", cartonNo);
            hash.Add("@user_id", userId);
            hash.Add("@factoryId", factoryId);
            hash.Add("@IsGroup", IsGroup);

            return this._database.GetDataTable(sql, hash);
        }

        /// <summary>
        /// Each component of the order's outsourcing ('外发') BOMs gets a need, a picked total and
        /// their difference. Example: order part X qty 10 whose BOM lists component Y with count 2
        /// gives needCount 20; if type 'O' allocations referencing the order hold 15, pickCount is
        /// 15 and diffCount 5.
        /// </summary>
        public DataTable GetPickData(string OutOrder, string factoryID)
        {
            //首先获得需求数量
            string sql = "  select '' as locateName,'' as lotNo,leftTable.item_part_id ,(select p.part_no from sys_part as p where p.part_id = leftTable.item_part_id) as partNo,leftTable.needCount,isnull(rightTable.allSum,0) as pickCount, (leftTable.needCount - isnull(rightTable.allSum,0)) as diffCount from (select temp.item_part_id,sum(od.qty*temp.item_count) as needCount from  (select  b.part_id,d.item_part_id,d.item_count from sys_bom as b left join sys_bom_detail as d on b.bom_id = d.bom_id where b.bom_type = '外发' and b.part_id in (select o.part_id from g_out_detail as o where order_no = @order_no)) as temp left join g_out_detail as od on od.part_id = temp.part_id where od.order_no = @order_no group by temp.item_part_id) as leftTable left join (select ld.part_id,sum(qty) as allSum from g_allocate_ht_listMain as lm left join g_allocate_ht_listDetail as ld on lm.order_no = ld.order_no where lm.ref_no = @order_no and lm.type_code = 'O' group by ld.part_id) as rightTable on leftTable.item_part_id = rightTable.part_id";

            // One builder and query text reused for every component, cleared at the top of each
            // pass.
            StringBuilder builderSearch = new StringBuilder(1024);
            Hashtable hash = new Hashtable(1);
            hash.Add("@order_no", OutOrder ?? string.Empty);
            DataTable dt = this._database.GetDataTable(sql, hash);
            // Row index kept alongside the foreach, so dt.Rows[i] is the same row as item.
            int i = 0;
            // For each component, this suggests the location holding its lowest lot number. It
            // looks among A, B, C, P and R locations of the factory that hold that part. When
            // nothing is found, the row keeps empty strings.
            foreach (DataRow item in dt.Rows)
            {
                builderSearch.Remove(0, builderSearch.Length);
                builderSearch.Append("select top 1 (select locate_name from sys_locate as sl where sl.locate_id  = ss.locate_id) as locateName ,ss.lot_no from sys_stock as ss where ss.locate_id in  ( select temp.locate_id from (select  sum(qty) as number ,l.locate_id from sys_stock as s,sys_locate as l where s.locate_id = l.locate_id and s.factory_id = @factory_id and l.locate_type in ('A','B','C','P','R') and s.part_id = @part_id group by l.locate_id) as temp  ) and ss.part_id = @part_id order by ss.lot_no ");
                Hashtable partHash = new Hashtable(2);
                partHash.Add("@factory_id", factoryID);
                partHash.Add("@part_id", item["item_part_id"]);
                DataTable tempdt = this._database.GetDataTable(builderSearch.ToString(), partHash);
                if (tempdt.Rows.Count != 0)
                {
                    // Fills the placeholder columns with the first row found, which is ordered by
                    // lot number.
                    dt.Rows[i]["locateName"] = tempdt.Rows[0][0];
                    dt.Rows[i]["lotno"] = tempdt.Rows[0][1];
                }
               
                i++;
            }
            return dt;
        }

        /// <summary>
        /// 检查配料单号是否可用
        /// </summary>
        /// <param name="OutOrder"></param>
        /// <returns></returns>
        public string CheckOutOrder(string OutOrder, string factoryID)
        {
            // enabled decides the answer: a missing or empty value means the order is not in this
            // factory, 'N' means closed.
            string sql = " select enabled from g_out_main where order_no = @order_no and factory_id = @factory_id";
            Hashtable hash = new Hashtable(2);
            hash.Add("@order_no", OutOrder ?? string.Empty);
            hash.Add("@factory_id", factoryID);
            object obj = this._database.GetScalar(sql, hash);
            if (obj == null || obj.ToString() == "")
                return "该单据不存在，请重新输入！";
            else
            {
                if (obj.ToString() == "N")
                {
                    return "该单据已关闭，请重新输入！";
                }
                else
                {
                    // An order is still pickable while at least one detail line has status '0'.
                    // Once ChangeStatus has set every line to '1', the completed message is
                    // returned.
                    if (obj.ToString() == "Y")
                    {
                        sql = " select status from  g_out_detail where order_no = @order_no";
                        DataTable dt = this._database.GetDataTable(sql, hash);
                        bool isRight = false;
                        foreach (DataRow item in dt.Rows)
                        {
                            if (item[0].ToString().Equals("0"))
                            {
                                isRight = true;
                                break;
                            }
                        }
                        if (!isRight)
                            return "该单据已配料完成，请重新输入！";
                     
                    }
                    // Values other than 'Y' or 'N' also fall through to an empty string, which
                    // signals that the order is usable.
                    return "";
                }
            }
        }

     

        /// <summary>
        /// 检查箱号是否重复配料
        /// </summary>
        /// <param name="cartonNo"></param>
        /// <returns></returns>
        public string CheckCartonNo(string cartonNo)
        {
            // Any type 'O' detail row with this carton counts as already picked, whatever the
            // order. An empty return means the carton is free.
            string sql = " select count(*) from g_allocate_ht_listDetail where type_code = 'O' and carton_no = @carton_no";
            Hashtable hash = new Hashtable(1);
            hash.Add("@carton_no", cartonNo ?? string.Empty);
            object obj = this._database.GetScalar(sql, hash);
            if (obj == null || obj.ToString().Equals("0"))
                return "";
            else return "该箱号已经配料，不能重复扫描！";
        }

        /// <summary>
        /// 更新配料
        /// </summary>
        /// <param name="table"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public bool PickSubmit(DataTable table, List<string> list)
        {
            // The list uses the same positional layout as InsertInPur. list[3] is the factory id,
            // used for the detail rows, the 'GYS' location lookup and the history copy.
            string sql = " insert into g_allocate_ht_listMain (order_no,type_code,ref_no,factory_id) values ('"
                        + QuoteSqlText(list[0]) + "','" + QuoteSqlText(list[1]) + "','" + QuoteSqlText(list[2]) + "'," + FormatSqlNumber(list[3]) + ")  ";
            foreach (DataRow item in table.Rows)
            {
                // Reads the client table's columns partID, BoxNo, LotNo, GroupNo, Qty, LocateId
                // and DefaultBoxQty. Each row is one box.
                sql = sql
                + " insert into g_allocate_ht_listDetail (order_no,type_code,part_id,carton_no,lot_no,group_no,qty,Box_qty,factory_id,locate_id,default_box_qty)  values ('"
                + QuoteSqlText(list[0]) + "','" + QuoteSqlText(list[1]) + "'," + FormatSqlNumber(item["partID"]) + ",'" + QuoteSqlText(item["BoxNo"]) + "','" + QuoteSqlText(item["LotNo"]) + "','" + QuoteSqlText(item["GroupNo"]) + "'," + FormatSqlNumber(item["Qty"]) + ",1," + FormatSqlNumber(list[3]) + "," + FormatSqlNumber(item["LocateId"]) + "," + FormatSqlNumber(item["DefaultBoxQty"]) + ")  ";

                // Moves the carton to the factory's first 'GYS' location. The history copy takes
                // its factory id from list[3], not from the stock row.
                sql = sql
                + " update sys_stock set locate_id = (select top 1 locate_id from sys_factory as f left join sys_warehouse as w on f.factory_id = w.factory_id left join  sys_locate as l on w.warehouse_id = l.warehouse_id where locate_type = 'GYS'and f.factory_id = "+FormatSqlNumber(list[3])+") where carton_no = '"+QuoteSqlText(item["BoxNo"])+"'"
                + "   insert into sys_ht_stock (order_no,weekly_order_no,type_id,buy_no,vendor_id,se_date,part_id,part_no,carton_no,lot_no,qty,snp_qty,plan_qty,status,iss_seq,group_no,locate_id,date_code,type,factory_id,prd_lot_no,ship_no,version_no) select  order_no,weekly_order_no,type_id,buy_no,vendor_id,se_date,part_id,part_no,carton_no,lot_no,qty,snp_qty,plan_qty,status,iss_seq,group_no,locate_id,date_code,type,"+FormatSqlNumber(list[3])+" as  factoryID,prd_lot_no,ship_no,version_no from sys_stock where carton_no = '"+QuoteSqlText(item["BoxNo"])+"'";
            }
            ArrayList stmList = new ArrayList();
            stmList.Add(sql);
            return this._database.ExecuteSQL(stmList);
        }

        /// <summary>
        /// 单据改变状态
        /// </summary>
        /// <returns></returns>
        public void ChangeStatus(string orderNo)
        {
            // Same need-versus-picked totals as GetPickData, without the location columns.
            string sql = "select leftTable.item_part_id ,leftTable.needCount,isnull(rightTable.allSum,0) as pickCount from (select temp.item_part_id,sum(od.qty*temp.item_count) as needCount from  (select  b.part_id,d.item_part_id,d.item_count from sys_bom as b left join sys_bom_detail as d on b.bom_id = d.bom_id where b.bom_type = '外发' and b.part_id in (select o.part_id from g_out_detail as o where order_no = @order_no)) as temp left join g_out_detail as od on od.part_id = temp.part_id where od.order_no = @order_no group by temp.item_part_id) as leftTable left join  (select ld.part_id,sum(qty) as allSum from g_allocate_ht_listMain as lm left join g_allocate_ht_listDetail as ld on lm.order_no = ld.order_no where  lm.ref_no = @order_no and lm.type_code = 'O' group by ld.part_id) as rightTable on leftTable.item_part_id = rightTable.part_id ";
            Hashtable hash = new Hashtable(1);
            hash.Add("@order_no", orderNo ?? string.Empty);
            DataTable dt = this._database.GetDataTable(sql, hash);
            bool isShort = false;
            foreach (DataRow item in dt.Rows)
            {
                // One short component is enough to leave the order's lines unchanged.
                if (int.Parse(item["pickCount"].ToString()) < int.Parse(item["needCount"].ToString()))
                {
                    isShort = true;
                    break;
                }
            }
            // When nothing is short, including when the order yields no component rows, all detail
            // lines are marked '1'. CheckOutOrder treats that as fully picked.
            if (!isShort)
            {
                // Built by concatenation with quotes doubled, the same escaping QuoteSqlText does,
                // and run through the single-string ExecuteSQL overload.
                sql = "update g_out_detail set  status = '1' where order_no = '" + (orderNo ?? string.Empty).Replace("'", "''") + "' ";
                this._database.ExecuteSQL(sql);
            }
        }

        /// <summary>
        /// 检查配料单号是否可用
        /// </summary>
        /// <param name="OutOrder"></param>
        /// <returns></returns>
        public string CheckOutOrderByIn(string OutOrder, string factoryID)
        {
            // Same existence and closed checks as CheckOutOrder, but it does not look at the
            // detail statuses.
            string sql = " select enabled from g_out_main where order_no = @order_no and factory_id = @factory_id";
            Hashtable hash = new Hashtable(2);
            hash.Add("@order_no", OutOrder ?? string.Empty);
            hash.Add("@factory_id", factoryID);
            object obj = this._database.GetScalar(sql, hash);
            if (obj == null || obj.ToString() == "")
                return "该单据不存在，请重新输入！";
            else
            {
                if (obj.ToString() == "N")
                {
                    return "该单据已关闭，请重新输入！";
                }
                else
                    return "";
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil. null becomes an empty string.
        /// </summary>
        private static string QuoteSqlText(object value)
        {
            return (Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty).Replace("'", "''");
        }

        private static string FormatSqlNumber(object value)
        {
            // Null and DBNull convert to an empty string, and decimal.Parse then throws
            // FormatException, as it does for any non-numeric text.
            string text = (Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty).Trim();
            // Re-emits the parsed value in invariant form, e.g. " 1,234.50 " becomes "1234.50".
            // Only a plain number can therefore reach the SQL text.
            return decimal.Parse(text, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }
    }
}
