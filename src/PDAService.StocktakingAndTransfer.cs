/*
 * Serves the handheld terminal's stocktaking (checking list) and factory-to-factory transfer
 * screens through the shared _database object. Reads go through GetDataTable or GetScalar with a
 * Hashtable of named parameters. Writes build one multi-statement T-SQL batch, with values
 * embedded through EscapeLiteral and NumberLiteral, and pass it as the single item of an ArrayList
 * to ExecuteSQL, whose bool becomes the result. The checking flow keeps g_Checking_listDetail (per
 * carton or location) and g_Checking_listSub (per part and location) totals in step. The transfer
 * flow lists open allocation tasks, records allocations that move cartons to a 'G' location, then
 * records the shipment that moves them to a 'ZT' location, archiving each carton into
 * sys_ht_stock.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DataAccessLayer;
using System.Data;
using System.Collections;
using System.Globalization;

namespace com.garravik
{
    public partial class PDAService
    {
        /// <summary>
        /// Returns candidate parts only for a carton number that is not in sys_stock. A carton that
        /// is found yields the stock table with its rows cleared, so the caller sees zero rows in
        /// that case.
        /// </summary>
        public DataTable GetPartForPerson(string boxNo)
        {
            Hashtable htb = new Hashtable(1);
            htb.Add("@carton_no", boxNo);
            string sql = "select * from sys_stock where carton_no = @carton_no";
            DataTable table = _database.GetDataTable(sql, htb);
            if(table.Rows.Count == 0)
            {
                // Substring(0, 14) requires boxNo to have at least 14 characters; only these
                // leading characters are searched for part numbers.
                string boxNoTemp = boxNo.Substring(0, 14);
                string tempPart = string.Empty;
                // The always-false filter returns no rows but gives a part_id/part_no schema for
                // the matches added below.
                sql = "select part_id,part_no from sys_part where 1=2";
                DataTable tempPartTable = _database.GetDataTable(sql);
                // Tries every prefix of lengths 1 to 14 as an exact part_no. For a box starting
                // "AB12..." with parts "A" and "AB12" on file, the table gets two rows, shorter
                // prefix first.
                for (int i = 1; i < 15; i++ )
                {
                    tempPart = boxNoTemp.Substring(0, i);
                    sql = "select part_id,part_no from sys_part where part_no = @part_no";
                    Hashtable partHtb = new Hashtable(1);
                    partHtb.Add("@part_no", tempPart);
                    DataTable tTable = _database.GetDataTable(sql, partHtb);
                    if(tTable.Rows.Count == 0)
                    {
                        continue;
                    }
                    // Copies only the first matching row's values; the column order lines up
                    // because both queries select part_id,part_no.
                    tempPartTable.Rows.Add(tTable.Rows[0].ItemArray);
                }
                return tempPartTable;
            }
            else
            {
                // Clear drops the rows but keeps the columns, so callers can still read the
                // schema.
                table.Clear();
                return table;
            }
            
        }
        
        public bool ChangeCheckBoxCount(string order,string boxNo,int count, string locate, string userID,string ymd,string hms)
        {
            string sql = "declare @qty int "
                         + "declare @part int "
                         + "select @qty = chk_qty,@part = part_id from g_Checking_listDetail where order_no = '"+ EscapeLiteral(order) + "' and carton_no = '"+ EscapeLiteral(boxNo) +"' "
                         + " update g_Checking_listSub set chk_qty = chk_qty - @qty,update_userid = " + NumberLiteral(userID) + ",update_ymd = '" + EscapeLiteral(ymd) + "',update_hms ='" + EscapeLiteral(hms) + "' where order_no = '" + EscapeLiteral(order) + "' and part_id = @part and locate_id = " + NumberLiteral(locate)
                         + " update g_Checking_listDetail set chk_qty = " + count + ",update_userid = " + NumberLiteral(userID) + ",update_ymd = '" + EscapeLiteral(ymd) + "',update_hms ='" + EscapeLiteral(hms) + "' where order_no = '" + EscapeLiteral(order) + "' and carton_no = '" + EscapeLiteral(boxNo) + "'"
                         + " update g_Checking_listSub set chk_qty = chk_qty + " + count + ",update_userid = " + NumberLiteral(userID) + ",update_ymd = '" + EscapeLiteral(ymd) + "',update_hms ='" + EscapeLiteral(hms) + "' where order_no = '" + EscapeLiteral(order) + "' and part_id = @part and locate_id = " + NumberLiteral(locate);
            // The three updates travel as one batch string, so ExecuteSQL receives a single
            // command.
            ArrayList array = new ArrayList();
            array.Add(sql);
            return _database.ExecuteSQL(array);
        }

        /// <summary>
        /// Status codes: "1" means no detail row exists for this order, carton and location. "2"
        /// means rows exist but none still has chk_qty = 0. "0" means a row with zero counted
        /// quantity exists.
        /// </summary>
        public string CheckMtQty(string order, string conNo, string locate, int count)
        {
            Hashtable htb = new Hashtable(4);
            htb.Add("@locate",locate);
            htb.Add("@orderNo",order);
            htb.Add("@conNo",conNo);
            StringBuilder builder = new StringBuilder(1024);
            builder.Remove(0, builder.Length);
            builder.Append("select count(*) from g_Checking_listDetail where order_no = @orderNo and carton_no = @conNo and locate_id = @locate");
            object obj = _database.GetScalar(builder.ToString(), htb);
            // A null scalar is treated like a zero count.
            if (obj == null || int.Parse(obj.ToString()) == 0)
            {
                return "1";
            }

            // The builder and the same parameter table are reused for the second, narrower count.
            builder.Remove(0, builder.Length);
            builder.Append("select count(*) from g_Checking_listDetail where order_no = @orderNo and carton_no = @conNo and chk_qty = 0  and locate_id = @locate");
            obj = _database.GetScalar(builder.ToString(), htb);
            if (obj == null || int.Parse(obj.ToString()) == 0)
            {
                return "2";
            }

            return "0";
        }

        /// <summary>
        /// Subtracts count from the carton's detail row and from the part/location subtotal, which
        /// undoes an earlier increment of the same size. The detail row is matched by order and
        /// carton only, while the subtotal is matched by order, part and location.
        /// </summary>
        public bool UnUpdateMtQty(string orderNo, string conNo,string locateID, string count,string partID)
        {
            string sql = "update g_Checking_listDetail set chk_qty=chk_qty - " + NumberLiteral(count) + " where order_no ='" + EscapeLiteral(orderNo) + "' and carton_no = '" + EscapeLiteral(conNo) + "'"
                         + " update g_Checking_listSub set chk_qty = chk_qty - " + NumberLiteral(count) + " where order_no = '" + EscapeLiteral(orderNo) + "' and part_id = " + NumberLiteral(partID) + " and locate_id = " + NumberLiteral(locateID);
            ArrayList array = new ArrayList();
            array.Add(sql);
            return _database.ExecuteSQL(array);
        }

        /// <summary>
        /// The unboxing cast succeeds only when GetScalar returns a boxed Int32; any other scalar
        /// type or a null makes it throw.
        /// </summary>
        public int GetCount(string conNo)
        {
            Hashtable htb = new Hashtable(1);
            htb.Add("@carton_no",conNo);
            StringBuilder builder = new StringBuilder(1024);
            builder.Remove(0, builder.Length);
            builder.Append("select qty from sys_stock where carton_no = @carton_no");
            return (int)_database.GetScalar(builder.ToString(), htb);
        }

        /// <summary>
        /// Returns the counted quantity of one carton line; the cast has the same boxed-Int32
        /// requirement as GetCount.
        /// </summary>
        public int GetCountCheck(string boxNo,string order,string locate)
        {
            Hashtable htb = new Hashtable(3);
            htb.Add("@carton_no", boxNo);
            htb.Add("@order_no", order);
            htb.Add("@locate_id", locate);
            string sql = " select chk_qty from g_Checking_listDetail where carton_no = @carton_no and order_no = @order_no and locate_id = @locate_id";
            object num = _database.GetScalar(sql, htb);
            return (int)num;
        }
        /// <summary>
        /// Calls ToString on the scalar directly, so the carton must have a stock row.
        /// </summary>
        public string GetPartID(string cartonNo)
        {
            Hashtable htb = new Hashtable(1);
            htb.Add("@carton_no",cartonNo);
            StringBuilder builder = new StringBuilder(1024);
            builder.Remove(0, builder.Length);
            builder.Append("select part_id from sys_stock where carton_no = @carton_no");
            return _database.GetScalar(builder.ToString(), htb).ToString();
        }

        /// <summary>
        /// Calls ToString on the scalar directly, so the part_id must exist in sys_part.
        /// </summary>
        public string GetPartNo(string partID)
        {
            Hashtable htb = new Hashtable(1);
            htb.Add("@part_id",partID);
            StringBuilder builder = new StringBuilder(1024);
            builder.Remove(0, builder.Length);
            builder.Append("select part_no from sys_part where part_id = @part_id");
            return _database.GetScalar(builder.ToString(), htb).ToString();
        }

        /// <summary>
        /// Returns one row per stock row of the carton that has a matching part; the inner join
        /// drops stock rows without a part.
        /// </summary>
        public DataTable GetPartNoInf(string cartonNo)
        {
            Hashtable htb = new Hashtable(1);
            htb.Add("@carton_no", cartonNo);
            StringBuilder builder = new StringBuilder(1024);
            builder.Remove(0, builder.Length);
            builder.Append("select a.part_id,b.part_no from sys_stock as a inner join sys_part as b on a.part_id=b.part_id  where carton_no = @carton_no");
            return _database.GetDataTable(builder.ToString(), htb);

        }

        /// <summary>
        /// Writes rather than reads. It inserts a location-level detail row, copying warehouse_id
        /// from sys_locate, when the order has none for that location; otherwise it refreshes the
        /// audit columns of the existing rows. If locate_id is absent from sys_locate, the
        /// insert-select adds nothing.
        /// </summary>
        public bool GetDetailByLocate(string order,string locate, string userID,string ymd,string hms)
        {
            Hashtable htb = new Hashtable(2);
            htb.Add("@order_no", order);
            htb.Add("@locate_id", locate);
            string sql = "select count(*) from g_Checking_listDetail where order_no = @order_no and locate_id = @locate_id";
            // count(*) always yields an int, so this cast holds even when there are no rows.
            int num = (int)_database.GetScalar(sql, htb);
            if(num == 0)
            {
                sql = "insert into g_Checking_listDetail (order_no,warehouse_id,locate_id,update_userid,update_ymd,update_hms)"
                      + "select '" + EscapeLiteral(order) + "' as orderNo,warehouse_id,locate_id," + NumberLiteral(userID) + " as upUser,'" + EscapeLiteral(ymd) + "' as upDa,'" + EscapeLiteral(hms) + "' as upTime "
                      + "from sys_locate " + " where locate_id = " + NumberLiteral(locate);
            }
            else
            {
                sql = "update g_Checking_listDetail set update_userid = " + NumberLiteral(userID) + " ,update_ymd = '" + EscapeLiteral(ymd) + "' ,update_hms = '" + EscapeLiteral(hms) + "' where order_no = '" + EscapeLiteral(order) + "' and locate_id = " + NumberLiteral(locate);
            }
            ArrayList list = new ArrayList();
            list.Add(sql);
            return _database.ExecuteSQL(list);
        }

        /// <summary>
        /// Lists every factory's id and name with no filter.
        /// </summary>
        public DataTable GetAllFactory()
        {
            StringBuilder builder = new StringBuilder(1024);
            builder.Remove(0, builder.Length);
            builder.Append("select factory_id,factory_name from sys_factory ");
            return _database.GetDataTable(builder.ToString());
        }        

        public DataTable GetOrderByFac(string fatoryID,string facToID)
        {
            StringBuilder builder = new StringBuilder(1024);
            Hashtable htb = new Hashtable(1);
            htb.Add("@factory_name", fatoryID);
            builder.Remove(0,builder.Length);
            builder.Append("select  case td.type when '0' then '正常' when '1' then '加急' end as typeName ,(select part_no from sys_part as p where p.part_id = td.part_id) as partNo,td.part_id,td.totalBox_qty,td.AllocBox_qty,'' as locateName,'' as lot_no,td.Real_qty,td.total_qty,td.Alloc_qty from g_allocate_task_listMain as tm left join g_allocate_task_listDetail as td on tm.order_no = td.order_no where  tm.[status] = 'N' and factory_id_from = (select factory_id from sys_factory as f where f.factory_name = @factory_name) and td.total_qty > td.Alloc_qty order by td.type desc ,tm.need_tm,td.part_id");
            DataTable table = _database.GetDataTable(builder.ToString(), htb);
            if(table == null || table.Rows.Count == 0)
                return table;//如果没有数据则直接返回
            // Builds a comma list of part ids. The early return guarantees at least one row, so
            // removing the last character always strips a trailing comma. For example, ids 5, 7
            // and 5 give "5,7,5".
            string partID = "";
            foreach(DataRow row in table.Rows)
            {
                partID += row["part_id"] + ",";
            }
            partID = partID.Substring(0, partID.Length - 1);
            Hashtable locateHtb = new Hashtable(1);
            locateHtb.Add("@factory_id", facToID);
            // Sums stock per part, location and lot in the target factory for enabled stock in
            // location types A, B, C, P and R. Each part's rows are sorted by ascending lot_no,
            // then by larger quantity, so its first row is the suggestion.
            string sql = @"select  s.part_id,l.locate_name,s.lot_no,sum(qty) from sys_stock as s left join 
                            sys_locate as l on s.locate_id = l.locate_id where s.factory_id = @factory_id and 
                            s.part_id in (" + partID.Replace("'","''") + @") and l.locate_type in ('A','B','C','P','R') and s.enabled = 'Y' group by s.part_id, s.locate_id,s.lot_no,l.locate_name order by s.part_id,s.lot_no,
                            sum(s.qty) desc,s.locate_id,l.locate_name";
            DataTable locateTable = _database.GetDataTable(sql, locateHtb);
            // Each task row takes the first matching stock row, which is the lowest lot with the
            // most stock, and break stops the search. Parts with no stock keep the empty
            // placeholders.
            foreach(DataRow row in table.Rows)
            {
                foreach(DataRow tempRow in locateTable.Rows)
                {
                    if(row["part_id"].ToString() == tempRow["part_id"].ToString())
                    {
                        row["locateName"] = tempRow["locate_name"];
                        row["lot_no"] = tempRow["lot_no"];
                        break;
                    }
                }
            }
            return table;
        }

        /// <summary>
        /// Returns the carton's stock row with part number, location name and the part's default
        /// box quantity. Filtering on l.locate_type discards cartons whose location is missing or
        /// of another type.
        /// </summary>
        public DataTable GetStockByBox(string boxNo)
        {
            StringBuilder builder = new StringBuilder(1024);
            Hashtable htb = new Hashtable(1);
            builder.Remove(0, builder.Length);
            htb.Add("@boxno", boxNo);
            builder.Append("select (select part_no from sys_part as p where p.part_id = s.part_id) as partNo,(select locate_name ");
            builder.Append(" from sys_locate as l where l.locate_id = s.locate_id) as locateName,*,(select default_box_qty from sys_part as p where s.part_id = p.part_id) as defaultBoxQty from sys_stock as s left join sys_locate as l on s.locate_id = l.locate_id where s.carton_no = @boxno   and  l.locate_type in ('A','B','C','P','R')");//查询箱批
            return _database.GetDataTable(builder.ToString(), htb);
        }

        /// <summary>
        /// Returns true when an older lot of the same part is still available. That means another
        /// enabled, status 'E' carton in the factory's A/B/C/P/R locations has a lot_no that sorts
        /// before this carton's. Lots compare as strings, so "L001" is older than "L002".
        /// </summary>
        public bool CheckLotNo(string boxNo, string factoryID, DataTable tempTable)
        {
            Hashtable htb = new Hashtable();
            htb.Add("@carton_no", boxNo);
            htb.Add("@factory_id", factoryID);
            string sql = @" declare @lotno varchar(20) declare @partid int select @lotno = lot_no, @partid = part_id from sys_stock  where carton_no = @carton_no  select count(*) from sys_stock as s left join sys_locate as l on s.locate_id = l.locate_id  where s.part_id = @partid and s.factory_id = @factory_id and l.locate_type in ('A','B','C','P','R') and s.lot_no < @lotno and s.status='E' and s.enabled='Y' ";

            // Cartons already chosen in tempTable, read from its BoxNo column, are excluded so
            // they do not count as older stock.
            if (tempTable.Rows.Count > 0)//如果不是第一组箱批,则排除之前的
            {
                // Adds one parameter per chosen carton. Two rows produce " and s.carton_no not in
                // ( @box0, @box1)" after the trailing comma is cut.
                sql += @"  and s.carton_no not in ( ";
                for (int i = 0; i < tempTable.Rows.Count; i++)
                {
                    sql += @" @box" + i + @",";
                    htb.Add("@box" + i, tempTable.Rows[i]["BoxNo"]);
                }
                sql = sql.Substring(0, sql.Length - 1);
                sql += @")";
            }

            object count = _database.GetScalar(sql, htb);
            // Both a null scalar and a zero count mean no older lot.
            if (count == null || count.ToString().Equals("0"))
                return false;
            else
                return true;
        }

        public bool Submit(DataTable objTable, List<string> list, string factoryID, string factory_from_name,int iuserID)
        {
            string sql = " declare @facFromId  int  select  @facFromId = factory_id from sys_factory where factory_name = '" + EscapeLiteral(list[4])
                  + "' insert into g_allocate_ht_listMain (order_no,type_code,ref_no,car_no,factory_id,update_userid) values ('"
                  + EscapeLiteral(list[0]) + "','" + EscapeLiteral(list[1]) + "',@facFromId,'" + EscapeLiteral(list[3]) + "'," + NumberLiteral(factoryID) + "," + iuserID + ")  ";

            DateTime currentTime = DateTime.Now;
            // Pads each part to two digits by hand, giving "yyyy/MM/dd" and "HH:mm:ss" in the
            // service's local time; a month of 3 becomes "03".
            string ymd = currentTime.Year.ToString() + "/" + (currentTime.Month.ToString().Length == 1 ? "0" + currentTime.Month.ToString() : currentTime.Month.ToString()) + "/" + (currentTime.Day.ToString().Length == 1 ? "0" + currentTime.Day.ToString() : currentTime.Day.ToString());
            string hms = (currentTime.Hour.ToString().Length == 1 ? "0" + currentTime.Hour.ToString() : currentTime.Hour.ToString()) + ":" + (currentTime.Minute.ToString().Length == 1 ? "0" + currentTime.Minute.ToString() : currentTime.Minute.ToString()) + ":" + (currentTime.Second.ToString().Length == 1 ? "0" + currentTime.Second.ToString() : currentTime.Second.ToString());
            // For each picked carton, the batch inserts a line with Box_qty 1 and qty taken from
            // DefaultBoxQty, and sets type to '1' only when typeName equals the literal label. It
            // adds AllocQty and one box to the highest-priority open task line for that part,
            // using the ordering from GetOrderByFac. It then moves the carton to factoryID's first
            // 'G' location, clears group_no, and copies the updated stock row into sys_ht_stock.
            foreach (DataRow row in objTable.Rows)
            {
                sql += " insert into g_allocate_ht_listDetail (order_no,type_code,part_id,carton_no,lot_no,group_no,qty,Box_qty,factory_id,locate_id,default_box_qty,type,create_userid,update_userid) "
                     + " values('" + EscapeLiteral(list[0]) + "','" + EscapeLiteral(list[1]) + "'," + NumberLiteral(row["partID"]) + ",'" + EscapeLiteral(row["BoxNo"]) + "','" + EscapeLiteral(row["LotNo"]) + "','" + EscapeLiteral(row["GroupNo"]) + "'," + NumberLiteral(row["DefaultBoxQty"]) + ",1,@facFromId," + NumberLiteral(row["LocateID"]) + "," + NumberLiteral(row["DefaultBoxQty"]) + ",'" + (row["typeName"].ToString() == "是" ? "1" : "0") + "'," + iuserID + "," + iuserID + ")  "
                     + " update  g_allocate_task_listDetail set Alloc_qty = Alloc_qty+ " + NumberLiteral(row["AllocQty"]) + ",AllocBox_qty = AllocBox_qty + 1 where guid = "
                     + "(select top 1 td.guid from g_allocate_task_listMain as tm left join g_allocate_task_listDetail as td on tm.order_no = td.order_no where tm.factory_id_from = (select f.factory_id from sys_factory as f where f.factory_name = '" + EscapeLiteral(factory_from_name) + "') and tm.status = 'N' and td.total_qty> td.Alloc_qty and td.part_id = " + NumberLiteral(row["partID"]) + " order by td.type desc,tm.need_tm)"
                     + " update sys_stock set update_userid = " + iuserID + ",update_ymd = '" + ymd + "',update_hms = '" + hms + "',group_no='',locate_id = (select top 1 locate_id from sys_factory as f left join sys_warehouse as w on f.factory_id = w.factory_id"
                     + " left join  sys_locate as l on w.warehouse_id = l.warehouse_id where locate_type = 'G'and f.factory_id = " + NumberLiteral(factoryID) + ") where carton_no = '" + EscapeLiteral(row["BoxNo"]) + "'  "
                     + " insert into sys_ht_stock (order_no,weekly_order_no,type_id,buy_no,vendor_id,se_date,part_id,part_no,carton_no,lot_no,qty,snp_qty,plan_qty,status,iss_seq,group_no,locate_id,date_code,type,factory_id,prd_lot_no,ship_no,version_no)"
                     + " select  order_no,weekly_order_no,type_id,buy_no,vendor_id,se_date,part_id,part_no,carton_no,lot_no,qty,snp_qty,plan_qty,status,iss_seq,group_no,locate_id,date_code,type,factory_id,prd_lot_no,ship_no,version_no from sys_stock where carton_no = '"
                     + EscapeLiteral(row["BoxNo"]) + "'";
            }
            // Every statement for every row goes out as one command, so the rows are submitted
            // together.
            ArrayList array = new ArrayList();
            array.Add(sql);
            if (_database.ExecuteSQL(array))
                return true;
            else
                return false;

        }

        /// <summary>
        /// Adds allocation lines to an order without inserting a g_allocate_ht_listMain header.
        /// Each row runs the same per-carton statements as Submit, except that create_userid is not
        /// set and the sys_stock update leaves the audit columns untouched.
        /// </summary>
        public bool SubmitOne(DataTable objTable, List<string> list, string factoryID, string factory_from_name, int iuserID)
        {
            string sql = " declare @facFromId  int  select  @facFromId = factory_id from sys_factory where factory_name = '" + EscapeLiteral(list[4]) + "'   ";

            foreach (DataRow row in objTable.Rows)
            {
                sql += " insert into g_allocate_ht_listDetail (order_no,type_code,part_id,carton_no,lot_no,group_no,qty,Box_qty,factory_id,locate_id,default_box_qty,type,update_userid) "
                     + " values('" + EscapeLiteral(list[0]) + "','" + EscapeLiteral(list[1]) + "'," + NumberLiteral(row["partID"]) + ",'" + EscapeLiteral(row["BoxNo"]) + "','" + EscapeLiteral(row["LotNo"]) + "','" + EscapeLiteral(row["GroupNo"]) + "'," + NumberLiteral(row["DefaultBoxQty"]) + ",1,@facFromId," + NumberLiteral(row["LocateID"]) + "," + NumberLiteral(row["DefaultBoxQty"]) + ",'" + (row["typeName"].ToString() == "是" ? "1" : "0") + "'," + iuserID + ")  "
                     + " update  g_allocate_task_listDetail set Alloc_qty = Alloc_qty+ " + NumberLiteral(row["AllocQty"]) + ",AllocBox_qty = AllocBox_qty + 1 where guid = "
                     + "(select top 1 td.guid from g_allocate_task_listMain as tm left join g_allocate_task_listDetail as td on tm.order_no = td.order_no where tm.factory_id_from = (select f.factory_id from sys_factory as f where f.factory_name = '" + EscapeLiteral(factory_from_name) + "') and tm.status = 'N' and td.total_qty> td.Alloc_qty and td.part_id = " + NumberLiteral(row["partID"]) + " order by td.type desc,tm.need_tm)"
                     + " update sys_stock set group_no='',locate_id = (select top 1 locate_id from sys_factory as f left join sys_warehouse as w on f.factory_id = w.factory_id"
                     + " left join  sys_locate as l on w.warehouse_id = l.warehouse_id where locate_type = 'G'and f.factory_id = " + NumberLiteral(factoryID) + ") where carton_no = '" + EscapeLiteral(row["BoxNo"]) + "'  "
                     + " insert into sys_ht_stock (order_no,weekly_order_no,type_id,buy_no,vendor_id,se_date,part_id,part_no,carton_no,lot_no,qty,snp_qty,plan_qty,status,iss_seq,group_no,locate_id,date_code,type,factory_id,prd_lot_no,ship_no,version_no)"
                     + " select  order_no,weekly_order_no,type_id,buy_no,vendor_id,se_date,part_id,part_no,carton_no,lot_no,qty,snp_qty,plan_qty,status,iss_seq,group_no,locate_id,date_code,type,factory_id,prd_lot_no,ship_no,version_no from sys_stock where carton_no = '"
                     + EscapeLiteral(row["BoxNo"]) + "'";
            }
            ArrayList array = new ArrayList();
            array.Add(sql);
            if (_database.ExecuteSQL(array))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Order numbers are the database server's date in style 112 (yyyyMMdd) followed by a
        /// four-digit sequence. Today's highest number is read and incremented; with no number yet
        /// for today, the sequence starts at 0001.
        /// </summary>
        public string GetNewOrderNo(string tableName, string orderCol)
        {
            string sql = "select max(" + orderCol + ") from " + tableName + " where " + orderCol + " like convert(varchar,getdate(),112)+'%'";
            object newOrder;
            string nowOrder;
            newOrder = _database.GetScalar(sql);
            if (newOrder == null || string.IsNullOrEmpty(newOrder.ToString()))
            {
                sql = "select convert(varchar,getdate(),112)+'0001'";
                nowOrder = _database.GetScalar(sql).ToString();
            }
            else
            {
                // Substring(8) skips the eight date characters, so a maximum of "yyyyMMdd0042"
                // yields 42, then 43, which is padded to "0043".
                nowOrder = newOrder.ToString().Substring(8);
                nowOrder = GetStrNo(int.Parse(nowOrder) + 1);
                // The date prefix is fetched again from the server so the new number matches the
                // like filter used above.
                sql = "select convert(varchar,getdate(),112)+'" + nowOrder + "'";
                nowOrder = _database.GetScalar(sql).ToString();
            }
            return nowOrder;

        }

        public DataTable GetAllScan(string fromFactoryID,string factoryID)
        {
            Hashtable htb = new Hashtable(2);
            htb.Add("@factory_id", factoryID);
            htb.Add("@factory_name", fromFactoryID);
            string sql = "select s.part_id,(select part_no from sys_part as p where p.part_id = s.part_id) as partNo,s.carton_no,s.lot_no,1 as boxQty,s.qty ,'未扫描' as isScan ,s.group_no,s.locate_id,(select p.default_box_qty from sys_part as p where p.part_id = s.part_id) as defaultBoxQty  from sys_stock as s where s.locate_id = (select top 1 locate_id from sys_factory as f left join sys_warehouse as w on f.factory_id = w.factory_id"
                         + " left join  sys_locate as l on w.warehouse_id = l.warehouse_id where locate_type = 'G'and f.factory_id = @factory_id) and s.carton_no in "
                         + "(select hd.carton_no from g_allocate_ht_listDetail as hd where  hd.factory_id = (select sf.factory_id from sys_factory as sf where sf.factory_name = @factory_name) and enabled = 'Y')";
            return _database.GetDataTable(sql, htb);
        }

        /// <summary>
        /// Left-pads to four digits, so 7 becomes "0007". A number with four or more digits makes
        /// temp zero or negative, the loop is skipped, and 12345 stays "12345".
        /// </summary>
        private string GetStrNo(int No)
        {
            int temp = 4 - No.ToString().Length;
            string str = "";
            for (int i = 0; i < temp; i++)
            {
                str += "0";
            }

            str += No.ToString();

            return str;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' T-SQL literal; O'Neil becomes
        /// O''Neil. It formats with the invariant culture.
        /// </summary>
        private static string EscapeLiteral(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''");
        }

        /// <summary>
        /// Parses as a decimal with NumberStyles.Number under the invariant culture, so only sign,
        /// digits, decimal point and group separators pass. For example, "1,234.50" is written as
        /// 1234.50, and any other text throws FormatException before the batch is built.
        /// </summary>
        private static string NumberLiteral(object value)
        {
            return decimal.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Number, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Records a shipment in one batch. The header uses list[0] for order_no, list[1] for
        /// type_code and list[2] for car_no, with ref_no empty and factory_id set to the id
        /// resolved from fromFacname. The input table must supply part_id, carton_no, lot_no,
        /// group_no, default_box_qty, locate_id and qty.
        /// </summary>
        public bool InsertScan(DataTable table, List<string> list, string factoryId, string fromFacname,int userID)
        {
            string sql = "  declare @facFromId  int  select  @facFromId = factory_id from sys_factory where factory_name = '" + EscapeLiteral(fromFacname) + "'  insert into g_allocate_ht_listMain (order_no,type_code,ref_no,car_no,factory_id) values ('" + EscapeLiteral(list[0]) + "','" + EscapeLiteral(list[1]) + "','','" + EscapeLiteral(list[2]) + "', @facFromId )  ";
            DateTime currentTime = DateTime.Now;
            string ymd = currentTime.Year.ToString() + "/" + (currentTime.Month.ToString().Length == 1 ? "0" + currentTime.Month.ToString() : currentTime.Month.ToString()) + "/" + (currentTime.Day.ToString().Length == 1 ? "0" + currentTime.Day.ToString() : currentTime.Day.ToString());
            string hms = (currentTime.Hour.ToString().Length == 1 ? "0" + currentTime.Hour.ToString() : currentTime.Hour.ToString()) + ":" + (currentTime.Minute.ToString().Length == 1 ? "0" + currentTime.Minute.ToString() : currentTime.Minute.ToString()) + ":" + (currentTime.Second.ToString().Length == 1 ? "0" + currentTime.Second.ToString() : currentTime.Second.ToString());
            // For each carton, the batch inserts a line, sets its stock factory to @facFromId and
            // moves it to factoryId's first 'ZT' location, then archives the updated row. It adds
            // qty and one box to Ship_qty/ShipBox_qty on the top-priority task line still short of
            // total. Finally it disables the carton's type_code 'T' lines, which also covers the
            // line just inserted when list[1] is 'T'.
            for (int i = 0; i < table.Rows.Count; i++)
            {
                 sql += " insert into g_allocate_ht_listDetail (order_no,type_code,part_id,carton_no,lot_no,group_no,qty,Box_qty,factory_id,locate_id,default_box_qty,create_userid)"
                         + " values ('" + EscapeLiteral(list[0]) + "','" + EscapeLiteral(list[1]) + "'," + NumberLiteral(table.Rows[i]["part_id"]) + ",'" + EscapeLiteral(table.Rows[i]["carton_no"]) + "','" + EscapeLiteral(table.Rows[i]["lot_no"]) + "','" + EscapeLiteral(table.Rows[i]["group_no"]) + "'," + NumberLiteral(table.Rows[i]["default_box_qty"]) + ",1,@facFromId," + NumberLiteral(table.Rows[i]["locate_id"]) + "," + NumberLiteral(table.Rows[i]["default_box_qty"]) + "," + userID + ")  "
                         + " update sys_stock set update_userid = " + userID + ",update_ymd = '" + ymd + "',update_hms = '" + hms + "',factory_id=@facFromId,locate_id = (select top 1 locate_id from sys_factory as f left join sys_warehouse as w on f.factory_id = w.factory_id"
                         + " left join  sys_locate as l on w.warehouse_id = l.warehouse_id where locate_type = 'ZT'and f.factory_id = " + NumberLiteral(factoryId) + ") where carton_no = '" + EscapeLiteral(table.Rows[i]["carton_no"]) + "'  "
                         + " insert into sys_ht_stock (order_no,weekly_order_no,type_id,buy_no,vendor_id,se_date,part_id,part_no,carton_no,lot_no,qty,snp_qty,plan_qty,status,iss_seq,group_no,locate_id,date_code,type,factory_id,prd_lot_no,ship_no,version_no)"
                         + " select  order_no,weekly_order_no,type_id,buy_no,vendor_id,se_date,part_id,part_no,carton_no,lot_no,qty,snp_qty,plan_qty,status,iss_seq,group_no,locate_id,date_code,type,factory_id,prd_lot_no,ship_no,version_no from sys_stock where carton_no = '"
                         + EscapeLiteral(table.Rows[i]["carton_no"]) + "'  "
                         + " update  g_allocate_task_listDetail set Ship_qty = Ship_qty+ " + NumberLiteral(table.Rows[i]["qty"]) + ",ShipBox_qty = ShipBox_qty + 1 where guid = "
                         + "(select top 1 td.guid from g_allocate_task_listMain as tm left join g_allocate_task_listDetail as td on tm.order_no = td.order_no where tm.factory_id_from = (select f.factory_id from sys_factory as f where f.factory_name = '" + EscapeLiteral(fromFacname) + "') and tm.status = 'N' and td.total_qty> td.Ship_qty and td.part_id = " + NumberLiteral(table.Rows[i]["part_id"]) + " order by td.type desc,tm.need_tm) "
                         + " update g_allocate_ht_listDetail set enabled = 'N' where type_code = 'T' and carton_no = '" + EscapeLiteral(table.Rows[i]["carton_no"]) + "'";
                 
            }
            ArrayList array = new ArrayList();
            array.Add(sql);
            return _database.ExecuteSQL(array);
        }
    }
}
