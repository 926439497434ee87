/*
 * Builds T-SQL text for warehouse PDA operations and runs it through the shared _database object:
 * listing an order's unlocated stock, recording a pick submission, adding picked totals to
 * outbound order lines and closing finished orders, adding finished cartons to stock, and looking
 * up stock by location, part, carton or group. Most methods put values straight into the SQL text
 * through SqlText and SqlNumber, while ProductFinish passes named parameters instead. UpdateCount
 * sums allocation detail rows of the kind PutInSubmit writes, so it only counts a submission after
 * PutInSubmit has stored it. BarTenderPrint starts a BarTender executable on a label file, waits a
 * bounded time for it and ends it if it is still running, and also offers small text file helpers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Collections;
using System.IO;
using System.Globalization;
using DataAccessLayer;

namespace com.garravik
{
    public partial class PDAService
    {
        //PDA 拣货入库确认
        public static readonly string INI_FILE_NAME = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObjectSetting.ini");
        /// <summary>
        /// Resolved once per AppDomain from the application base directory, giving the
        /// App_Data\Bartend\bartend.exe path.
        /// </summary>
        private static string BarTenderPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "Bartend", "bartend.exe");
        /// <summary>
        /// Folder under App_Data that holds label files; being static, it is shared by every
        /// PDAService instance in the process.
        /// </summary>
        private static string LabelPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "LabelFile");
        /// <summary>
        /// Static, so a single lock object is shared by all PDAService instances in the process.
        /// </summary>
        private static object _lock_print_object = new object();

        //转义SQL字符串中的单引号
        private static string SqlText(object value)
        {
            // Convert.ToString turns a null object into an empty string, so null becomes an empty
            // literal. Doubling each quote keeps the value inside a quoted SQL literal, so O'Neil
            // becomes O''Neil.
            return Convert.ToString(value).Replace("'", "''");
        }

        //将数值转换为SQL数值文本
        private static string SqlNumber(object value)
        {
            // Round-trips the value through decimal with the invariant culture, so only numeric
            // text reaches the SQL: "12" stays "12" and "3e2" becomes "300". Text that is not a
            // number, including the empty string a null becomes, throws FormatException before any
            // SQL runs.
            return decimal.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        //根据订单号获取要出库的数据列表
        public DataTable GetAllOut(string orderNo)
        {
            // Returns only cartons with status 'A' that have no location yet (locate_id 0). partNo
            // is null when no sys_part row matches.
            string sql = " select part_id,(select part_no from sys_part as p where p.part_id = s.part_id) as partNo,carton_no,lot_no,qty from sys_stock as s where order_no = '" + SqlText(orderNo) + "' and status = 'A' and locate_id = 0";
            return _database.GetDataTable(sql);
        }

        //提交之后保存数据
        public bool PutInSubmit(DataTable table,List<string>list)
        {
            // The list must hold, in this order, the order number, type code, reference number and
            // a numeric factory id; with fewer than four entries, indexing throws before any SQL
            // is built.
            string sql =" insert into g_allocate_ht_listMain (order_no,type_code,ref_no,factory_id) values ('"
                +SqlText(list[0])+"','"+SqlText(list[1])+"','"+SqlText(list[2])+"',"+SqlNumber(list[3])+")  ";
             // Each carton adds three statements: a detail row, an update that moves the stock row
             // to the first 'SH' location of the factory and sets status 'B', and a copy into
             // sys_ht_stock. The copy comes after the update, so history records the new location
             // and status 'B', and it takes factory_id from list[3], not from the stock row.
             foreach (DataRow row in table.Rows)
             {
                 // Box_qty is fixed at 1 for each carton, and default_box_qty is set to that
                 // carton's own qty.
                 sql += " insert into g_allocate_ht_listDetail (order_no,type_code,part_id,carton_no,lot_no,qty,Box_qty,factory_id,default_box_qty)  values ('"
                     + SqlText(list[0]) + "','" + SqlText(list[1]) + "'," + SqlNumber(row["part_id"]) + ",'" + SqlText(row["carton_no"]) + "','" + SqlText(row["lot_no"]) + "'," + SqlNumber(row["qty"]) + ",1," + SqlNumber(list[3]) + "," + SqlNumber(row["qty"]) + ")   ";
                 //update库存位置->送货区
                 sql += " update sys_stock set locate_id = (select top 1 locate_id from sys_factory as f left join sys_warehouse as w on f.factory_id = w.factory_id left join "
                     + " sys_locate as l on w.warehouse_id = l.warehouse_id where locate_type = 'SH'and f.factory_id = " + SqlNumber(list[3]) + "),status = 'B' where carton_no = '" + SqlText(row["carton_no"]) + "' "
                     + "  insert into sys_ht_stock (order_no,weekly_order_no,type_id,buy_no,vendor_id,se_date,part_id,part_no,carton_no,lot_no,qty,snp_qty,plan_qty,status,iss_seq,group_no,locate_id,date_code,type,factory_id,prd_lot_no,ship_no,version_no) "
                     + "select  order_no,weekly_order_no,type_id,buy_no,vendor_id,se_date,part_id,part_no,carton_no,lot_no,qty,snp_qty,plan_qty,status,iss_seq,group_no,locate_id,date_code,type,"+SqlNumber(list[3])+" as  factoryID,prd_lot_no,ship_no,version_no from sys_stock where carton_no = '"+SqlText(row["carton_no"])+"'";
             }

             // The header and all per-carton statements are passed as one string in a single list
             // element, and the method returns whatever ExecuteSQL reports for that batch.
             ArrayList arry = new ArrayList();
             arry.Add(sql);
             return _database.ExecuteSQL(arry);
        }

        //提交之后 累加拣货数量
        public void UpdateCount(string orderNo, string outOrderNo)
        {
            // Totals qty and Box_qty per part over the order's type 'A' detail rows. For rows
            // written by PutInSubmit, Box_qty is 1, so allBox equals the number of cartons.
            string sql = "select part_id,sum(qty) as allSum,sum(Box_qty) as allBox from g_allocate_ht_listDetail " +
                " where  order_no = '"+SqlText(orderNo)+"' and type_code = 'A' group by part_id";
            DataTable outTable = _database.GetDataTable(sql);
            sql = "";
            // The counter gives each row its own T-SQL variable names (@qty0, @rec0, @qty1 and so
            // on), because the statements run as one batch and a batch cannot declare the same
            // variable twice.
            int i = 0;
            // In a T-SQL UPDATE, rec_qty on the right side of SET still holds its old value, so
            // diff_Qty is qty minus the new received total. Example: qty 100, rec_qty 30 and
            // allSum 50 give rec_qty 80 and diff_Qty 20.
            foreach (DataRow row in outTable.Rows)
            {
                //更新出库单中拣货数量
                sql += " update g_out_detail set rec_qty = rec_qty + "+row["allSum"]+",rec_carton_qty = rec_carton_qty + "+row["allBox"]+""+
                    ",diff_Qty = qty - rec_qty - "+row["allSum"]+" where order_no = '"+SqlText(outOrderNo)+"' and part_id = "+row["part_id"]+" ";
                // Re-reads the line after the update and sets status '2' once the received
                // quantity reaches the ordered quantity. Example: qty 100 with rec_qty 100 is
                // marked '2', while rec_qty 80 stays open.
                sql += "  declare @qty" + i + " int declare @rec" + i + " int select @qty" + i + " = qty,@rec" + i + " = rec_qty from g_out_detail "+
                    " where order_no = '" + SqlText(outOrderNo) + "' and part_id = "+row["part_id"]+"  if @qty"+i+" <= @rec"+i+" begin "+
                    "   update g_out_detail set status = '2' where order_no = '" + SqlText(outOrderNo) + "' and part_id = " + row["part_id"] + "  end ";
                i++;
            }

            // Runs all the per-part updates together before the statuses are read back below, so
            // the completion check sees the new values.
            _database.ExecuteSQL(sql);
            // Reads the status of every line of the outbound order, not only the parts just
            // updated.
            sql = " select status from g_out_detail where order_no = '" + SqlText(outOrderNo) + "'";
            outTable.Clear();
            outTable = _database.GetDataTable(sql);
            // unfinished is true when any line is still open; while it stays false, every detail
            // line has status '2'. If the query returns no rows, the order is also treated as finished.
            bool unfinished = false;
            foreach (DataRow row in outTable.Rows)
            {
                if (!row[0].ToString().Equals("2"))
                {
                    unfinished = true;
                    break;
                }
            }
            //完成
            if (!unfinished)
            {
                // Disables the outbound header, copies into sys_ht_stock the stock rows of every
                // carton listed under allocation headers with ref_no equal to this order and
                // type_code 'O', and then deletes those stock rows. The insert must come before
                // the delete, or there would be nothing left to copy.
                sql = " update g_out_main set enabled = 'N' where order_no = '" + SqlText(outOrderNo) + "' "+ //完成拣货更新主表enabled = 'N'
                    "   insert into sys_ht_stock (order_no,weekly_order_no,type_id,buy_no,vendor_id,se_date,part_id,part_no,carton_no,lot_no,qty,snp_qty,plan_qty,status,iss_seq,group_no,locate_id,date_code,type,factory_id,prd_lot_no,ship_no,version_no) "+//插历史记录表sys_ht_stock
                    " select   s.order_no,s.weekly_order_no,s.type_id,s.buy_no,s.vendor_id,s.se_date,s.part_id,s.part_no,s.carton_no,s.lot_no,s.qty,s.snp_qty,s.plan_qty,s.status,s.iss_seq,"+
                    " s.group_no,s.locate_id,s.date_code,s.type,s.factory_id,s.prd_lot_no,s.ship_no,s.version_no from sys_stock as s where s.carton_no in ( select d.carton_no from g_allocate_ht_listDetail as d "+
                    " left join g_allocate_ht_listMain as m on m.order_no = d.order_no where m.ref_no = '"+SqlText(outOrderNo)+"' and m.type_code = 'O') "+
                    " delete ss from sys_stock as ss where ss.carton_no in (select dd.carton_no from g_allocate_ht_listDetail as dd left join "+
                    " g_allocate_ht_listMain as mm on mm.order_no = dd.order_no where mm.ref_no = '"+SqlText(outOrderNo)+"' and mm.type_code = 'O')"; 

                _database.ExecuteSQL(sql);
            }
        }

        /// <summary>
        /// PDA生产完成入库确认
        /// </summary>
        public bool ProductFinish(string userId, string locateId, string factoryId, string cartonNo)
        {
            // Style 120 gives yyyy-mm-dd text; the first ten characters, with dashes replaced by
            // slashes, become both se_date and lot_no. Top 1 inserts at most one row per serial
            // number, and qty comes from the part's default box quantity.
            string sqlCmd = @"INSERT INTO sys_stock (se_date,part_id,lot_no,carton_no,qty,locate_id,factory_id,create_userid,update_userid,enabled)
                                select Top 1 replace(convert(varchar(10),getdate(),120),'-','/'),a.part_id,replace(convert(varchar(10),getdate(),120),'-','/'),
                                serial_number,default_box_qty,@locateId,@factoryId,@userId,@userId,'Y'
                                from g_sn_status as A inner join sys_part as B on a.part_id=b.part_id
                                where serial_number=@cartonNo";

            Hashtable hashTable = new Hashtable(3);
            // Each key must match an @ placeholder in the SQL text exactly, because the database
            // layer binds the parameters by name.
            hashTable.Add("@userId", userId);
            hashTable.Add("@locateId", locateId);
            hashTable.Add("@factoryId", factoryId);
            hashTable.Add("@cartonNo", cartonNo);

            int result = _database.ExecuteSQL(sqlCmd, hashTable);

            // A serial number missing from g_sn_status, or one whose part has no sys_part row,
            // inserts nothing, so the method returns false.
            if (result > 0)
                return true;
            else
                return false;
        }

        //检查冷冻零件
        public bool CheckFreezePart(string factoryID, string boxNo)
        {
            //检查该条码是否正在盘点中
            string sql = " select count(*) from g_Checking_listDetail as d left join g_Checking_listMain as m on d.order_no = m.order_no where " +
                "d.carton_no = '"+SqlText(boxNo)+"' and m.factory_id = "+SqlNumber(factoryID)+" and status in ('1','2','3')";
            // count(*) comes back as a boxed int, which the cast unboxes. Because m.factory_id is
            // tested in WHERE, detail rows with no matching header are not counted. A result of
            // true means the carton is not on any check list with status 1, 2 or 3 for this
            // factory.
            int count = (int)_database.GetScalar(sql);
            if (count == 0)
                return true;
            else
                return false;
        }

        //获取没有完成的销售出库单
        public DataTable GetSaleOrder(string factoryID)
        {
            // Lists headers with status 0 for the factory. Any out_type other than '0' or '1'
            // yields a null outType, and customerName is null when no customer matches.
            string sql = " select order_no,(select customer_name from sys_customer as sc where sc.customer_id = m.customer_id) as customerName," +
                            "case out_type when '0' then '国内出库单' when '1' then '国外出库单' end as outType from g_sale_main as m where factory_id = " +
                            ""+SqlNumber(factoryID)+" and status = 0";

            return _database.GetDataTable(sql);
        }

        //根据订单号查询出订单信息
        public DataTable GetSaleOrderByOrderNo(string orderNo)
        {
            // Lines come back in iss_seq order, with partNo null for an unknown part.
            string sql = "select (select part_no from sys_part as p where p.part_id = s.part_id) as partNo,qty,box_qty,"+
                            "out_qty,out_carton_qty from g_sale_sub  as s where order_no = '"+SqlText(orderNo)+"' order by iss_seq";
            return _database.GetDataTable(sql);
        }

        //扫描检查
        public string CheckBoxNo(string boxNo, string orderNo)
        {
            // An empty return means the carton may be scanned; a non-empty message means it is
            // already recorded in g_sale_detail for this order.
            string msg = "";
            string sql = " select count(*) from g_sale_detail where carton_no = '"+SqlText(boxNo)+"' and order_no = '"+SqlText(orderNo)+"'";
            int count = (int)_database.GetScalar(sql);
            //已经扫描
            if (count > 0)
            {
                msg = "该条码已经扫描，不能重复扫描！";
            }
            return msg;
        }

        /// <summary>
        /// Despite the parameter name, the filter is on the location name. The inner joins drop
        /// stock rows that lack a part, factory, location or warehouse, and the left join keeps
        /// rows with no vendor, leaving the vendor columns null. Callers see the Chinese aliases as
        /// column names.
        /// </summary>
        public DataTable GetWarehouseById(string warID)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("select distinct s.carton_no as 库位条码,p.part_no as 零件号,p.part_spec as 零件名称,s.lot_no as 批次,p.default_box_qty as 规格,f.factory_name as 厂区,w.warehouse_desc as 库区,s.qty as 箱数量,v.vendor_code as 供应商代号,v.vendor_name as 供应商名称 from sys_stock s  ");
            sb.Append(" inner join sys_part p on s.part_id=p.part_id");
            sb.Append(" inner join sys_factory f on s.factory_id =f.factory_id");
            sb.Append(" inner join sys_locate l on l.locate_id = s.locate_id");
            sb.Append(" inner join sys_warehouse w on w.warehouse_id = l.warehouse_id");
            sb.Append(" left join sys_vendor v on v.vendor_id = s.vendor_id where l.locate_name = '" + SqlText(warID) + "' and s.enabled = 'Y'");
            return _database.GetDataTable(sb.ToString());
        }

        /// <summary>
        /// Groups enabled stock of one part by location, lot, spec, factory, warehouse area and
        /// vendor; 数量 sums qty and 箱数 counts cartons in each group.
        /// </summary>
        public DataTable GetPartById(string part_no)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("select distinct p.part_spec as 零件名称,l.locate_name as 库位名称,s.lot_no as 批次,p.default_box_qty as 规格,sum(qty)as 数量,count(carton_no)as 箱数,f.factory_name as 厂区,w.warehouse_desc 库区,v.vendor_name as 供应商 from sys_stock s  ");
            sb.Append(" inner join sys_part p on s.part_id=p.part_id");
            sb.Append(" inner join sys_factory f on s.factory_id =f.factory_id");
            sb.Append(" inner join sys_locate l on l.locate_id = s.locate_id");
            sb.Append(" inner join sys_warehouse w on w.warehouse_id = l.warehouse_id");
            sb.Append(" left join sys_vendor v on v.vendor_id = s.vendor_id where p.part_no ='" + SqlText(part_no) + "' and s.enabled='Y'");
            sb.Append(" group by p.part_spec,l.locate_name,s.lot_no,p.default_box_qty,f.factory_name,w.warehouse_desc,v.vendor_name ");
            return _database.GetDataTable(sb.ToString());
        }

        /// <summary>
        /// Sums qty for one enabled carton. A carton appears once per distinct location, lot or
        /// vendor combination it matches.
        /// </summary>
        public DataTable GetCartonById(string carton)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("select distinct p.part_no as 零件号,p.part_spec as 零件名,s.lot_no as 批次,p.default_box_qty as 规格,f.factory_name as 厂区,w.warehouse_desc as 库区,sum(s.qty)as 数量,v.vendor_code as 供应商编码,v.vendor_name as 供应商名称,l.locate_name as 库位 from sys_stock s ");
            sb.Append(" inner join sys_part p on s.part_id=p.part_id");
            sb.Append(" inner join sys_factory f on s.factory_id =f.factory_id");
            sb.Append(" inner join sys_locate l on l.locate_id = s.locate_id");
            sb.Append(" inner join sys_warehouse w on w.warehouse_id = l.warehouse_id");
            sb.Append(" left join sys_vendor v on v.vendor_id = s.vendor_id where s.carton_no ='" + SqlText(carton) + "' and s.enabled = 'Y'");
            sb.Append(" group by p.part_no,p.part_spec,s.lot_no,p.default_box_qty,f.factory_name,w.warehouse_desc,v.vendor_code,v.vendor_name,l.locate_name ");
            return _database.GetDataTable(sb.ToString());
        }

        /// <summary>
        /// Finds every stock row that shares the scanned carton's group_no and counts them per
        /// location name, returned under the alias locate_id. An empty or missing group_no gives no
        /// rows.
        /// </summary>
        public DataTable QueryMoveCount(string cart_no)
        {
            string sql = @" select locate_name as locate_id,count(*)as qty from sys_stock as A inner join sys_locate as B on a.locate_id=b.locate_id
                            where group_no=(select top 1 group_no FROM sys_stock WHERE carton_no='" + SqlText(cart_no) + "') and group_no<>''"+
                             " group by locate_name ";
            return _database.GetDataTable(sql);
        }

    }

    /// <summary>
    /// Static helpers only; each call is independent and nothing is shared between calls.
    /// </summary>
    public class BarTenderPrint
    {
        /// <summary>
        /// Win32 call that writes the short 8.3 form of an existing path into the buffer;
        /// ToShortPathName wraps it.
        /// </summary>
        [DllImport("kernel32.dll ", CharSet = CharSet.Auto)]

        public static extern int GetShortPathName(
        [MarshalAs(UnmanagedType.LPTStr)]
         string path,
        [MarshalAs(UnmanagedType.LPTStr)]
        StringBuilder shortPath,
         int shortPathLength
          
        );

        /// <summary>
        /// The label path follows /F= without quotes, so both paths are turned into short form
        /// first, which keeps spaces out of the command line.
        /// </summary>
        public static void Print(string bartendPath, string labelPath)
        {
            Process process = new Process();
            bool started = false;
            process.StartInfo = new ProcessStartInfo(ToShortPathName(bartendPath), " /F=" + ToShortPathName(labelPath) + " /p /x");
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.RedirectStandardOutput = true;
            try
            {
                started = process.Start();
                // Waits at most 10,000 ms; a BarTender still running after that is killed so the
                // caller is not held up indefinitely.
                process.WaitForExit(10000);
                if (!process.HasExited)
                {
                    process.Kill();
                }
                process.Dispose();
            }
            catch
            {
                // A BarTender that did not start has nothing to kill: its failure goes on to the
                // caller, which then leaves the labels unmarked.
                if (!started)
                    throw;
                // Reached only when the process did start, so there is a process to kill and
                // dispose.
                process.Kill();
                process.Dispose();
            }
        }


        /// <summary>
        /// 写文件
        /// </summary>
        /// <param name="filePath">文件路径名称</param>
        /// <param name="strText">字符串</param>
        /// <param name="encoding">文本编码</param>
        /// <param name="append">追加模式或覆盖模式</param>
        public static void WriteFile(string filePath, string strText, Encoding encoding, bool append)
        {
            // append chooses between adding to the file and overwriting it; WriteLine also writes
            // a line terminator after the text.
            StreamWriter sw = new StreamWriter(filePath, append, encoding);
            sw.WriteLine(strText);
            sw.Flush();
            sw.Close();
        }

        /// <summary>
        /// 读取文件
        /// </summary>
        /// <param name="filePath">文件路径名称</param>
        /// <param name="encoding">文本编码</param>
        /// <returns>返回所读取的字符串</returns>
        public static string ReadFile(string filePath, Encoding encoding)
        {
            string s = "";
            // A missing file yields an empty string rather than an exception.
            if (File.Exists(filePath))
            {
                StreamReader sr = new StreamReader(filePath, encoding);
                s = sr.ReadToEnd();
                sr.Close();
            }
            return s;
        }

        /// <summary>  
        /// 获取指定目录的短文件名  
        /// </summary>  
        /// <param name="longName">长文件名（目录路径）</param>  
        /// <returns>短文件名（目录）</returns>  
        public static string ToShortPathName(string longName)
        {
            // Holds up to 256 characters; the buffer's capacity is passed as its length so the
            // call writes no more than fits.
            StringBuilder s = new StringBuilder(256);
            GetShortPathName(longName, s, s.Capacity);
            return s.ToString();
        }
    }
}
