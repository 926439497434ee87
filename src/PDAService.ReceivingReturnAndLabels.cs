/*
 * Serves a handheld warehouse terminal with parameterized SQL. It reads inbound delivery lines,
 * goods receipts, material data, vendors, open purchase orders, cartons and locations. It also
 * removes stock from locations and prints receipt labels. Every method fills a Hashtable keyed by
 * parameter name and passes it with the SQL to _database. ChargeMaterial reads stock levels, sends
 * one batch of archive, stamp and delete statements, then bumps a location counter and refreshes
 * the empty flag. Label printing loads receipt rows, picks a builder by type, writes a
 * tab-separated command file, runs BarTender under _lock_print_object, clears the file, and then
 * flags the rows as printed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using System.Text;
using System.IO;
using DataAccessLayer;

 
namespace com.garravik {
    public partial class PDAService{
 
        #region 收货逻辑
        /// <summary>
        /// 根据采购单号获取收货信息
        /// </summary>
        /// <param name="poNo"></param>
        /// <returns></returns>
        public DataTable GetIBByPO(string poNo) {
            // Left-joins receipts so an inbound line with no receipt still appears, with its
            // summed HRQty at 0 through isnull. Lines with status 900 or 999 are dropped. So are
            // lines whose stored WmsIB.HRQty already equals DeliveryQuantity, even though the
            // HRQty returned is the recomputed receipt sum rather than that stored column.
            // Converting POItem to int sorts item "10" after "9", and it requires every POItem to
            // hold numeric text.
            string sql = "select a.PurchDoc, a.POItem, a.Material, a.DeliveryQuantity, SUM(CONVERT(float, isnull(b.GRQty, 0))) as HRQty, a.RUID,a.GUID "
                            + "from wmsib a left join WmsGoodsReceive b on a.GUID=b.IBGUID "
                            + "where a.PurchDoc=@PurchDoc and a.Status<>'900' and a.Status<>'999' and a.DeliveryQuantity<>a.HRQty "
                            + "group by a.PurchDoc, a.POItem, a.Material, a.DeliveryQuantity, a.HRQty, a.RUID, a.GUID order by a.PurchDoc, convert(int,a.POItem)";
            // Keys include the leading @ because _database binds each entry by that name.
            Hashtable table = new Hashtable(1);
            table.Add("@PurchDoc",poNo);
            return _database.GetDataTable(sql,table);
        }
        /// <summary>
        /// 根据采购单号 采购项次号获取收货信息
        /// </summary>
        /// <param name="poNo"></param>
        /// <returns></returns>
        public DataTable GetIBByPOAndItem(string poNo, string item) {
            // Sums only unconfirmed receipts, where IsSure is null or '否'. Because the filter is
            // on the joined table, a line with no receipts passes through the null test. A line
            // whose receipts are all confirmed disappears from the result. Unlike GetIBByPO, lines
            // are kept even when fully delivered.
            string sql = "select a.PurchDoc, a.POItem, a.Material, a.DeliveryQuantity, SUM(CONVERT(float, isnull(b.GRQty, 0))) as HRQty, a.RUID,a.GUID "
                            + "from wmsib a left join WmsGoodsReceive b on a.GUID=b.IBGUID "
                            + "where a.PurchDoc=@PurchDoc and a.POItem=@POItem and a.Status<>'900' and a.Status<>'999' and (b.IsSure is null or b.IsSure='否') "
                            + "group by a.PurchDoc, a.POItem, a.Material, a.DeliveryQuantity, a.HRQty, a.RUID, a.GUID order by a.PurchDoc, convert(int,a.POItem)";
            Hashtable table = new Hashtable(2);
            table.Add("@PurchDoc", poNo);
            table.Add("@POItem", item);
            return _database.GetDataTable(sql,table);
        }
        /// <summary>
        /// 根据交货单ID获取收货信息
        /// </summary>
        /// <param name="ruid"></param>
        /// <returns></returns>
        public DataTable GetIBDataByID(string ruid) {
            // Returns every WmsIB column for the delivery line with the given RUID.
            string sql = "select * from WmsIB where RUID=@RUID";
            Hashtable table = new Hashtable(1);
            table.Add("@RUID",ruid);
            return _database.GetDataTable(sql,table);
        }
        /// <summary>
        /// 根据交货单GUID获取收货信息 
        /// </summary>
        /// <returns></returns>
        public DataTable GetIBDataByGUID(string guid) {
            // Same full-row read as GetIBDataByID, keyed by GUID instead.
            string sql = "select * from WmsIB where GUID=@GUID";
            Hashtable table = new Hashtable(1);
            table.Add("@GUID", guid);
            return _database.GetDataTable(sql, table);
        }
      
        /// <summary>
        /// 根据采购单号和采购项次号获取满足的收货信息
        /// </summary>
        /// <param name="poNO"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public DataTable GetIBDataByPoAndItem(string poNO, string item) {
            // Unlike GetIBByPOAndItem, this applies no status or receipt filter and returns every
            // matching line.
            string sql = "select * from WmsIB where PurchDoc=@PurchDoc and POItem=@POItem";
            Hashtable table = new Hashtable(2);
            table.Add("@PurchDoc", poNO);
            table.Add("@POItem", item);
            return _database.GetDataTable(sql,table);

        }
        /// <summary>
        /// 查询物料基础数据
        /// </summary>
        /// <param name="material"></param>
        /// <returns></returns>
        public DataTable GetMaterialData(string material) {
            // Reads the material master row. GetPLocateNameByMaterial and GetMaterialByPLocateName
            // read its Bin column separately.
            string sql = "select * from WmsMaterial where Material=@Material";
            Hashtable table = new Hashtable(1);
            table.Add("@Material", material);
            return _database.GetDataTable(sql, table);
        }
        /// <summary>
        /// 查询物料辅助数据
        /// </summary>
        /// <param name="material"></param>
        /// <returns></returns>
        public DataTable GetMaterialOtherData(string material) {
            // Reads the auxiliary material row. This is the table MaterialNeedPrintSmallLabel
            // checks for its small-label flag.
            string sql = "select * from WmsMaterialOther where Material=@Material";
            Hashtable table = new Hashtable(1);
            table.Add("@Material", material);
            return _database.GetDataTable(sql, table);
        }
        /// <summary>
        /// 检查RUID在视图ViewWmsMappingSOIB是否存在
        /// </summary>
        /// <param name="ruid"></param>
        /// <returns></returns>
        public bool IsExistsViewWmsMappingSOIBInfo(string ruid) {
            // "top 1 1" yields a single constant when any row matches. A non-null scalar is
            // therefore treated as existence, and a null one as absence.
            string sql = "select top 1 1 from ViewWmsMappingSOIB where RUID=@RUID";
            Hashtable table = new Hashtable(1);
            table.Add("@RUID", ruid);
            return _database.GetScalar(sql, table) != null;
        }
        #endregion

        #region 档次逻辑
        public DataTable CivilGetVendor(string vendorName) {
            // The name is wrapped in % on both sides, so "abc" becomes "%abc%" and matches
            // anywhere in VendorName. Any % or _ inside the input still acts as a LIKE wildcard.
            string sql = "select VendorNo,VendorName from WmsVendorInfo where VendorName like @VendorName";
            Hashtable table = new Hashtable(1);
            table.Add("@VendorName", string.Format("%{0}%", vendorName));
            return _database.GetDataTable(sql, table);
        }

        public DataTable CivilGetPOByVendor(string vendor) {
            // Keeps only PO items whose ordered Quantity differs from the received GRQty. There is
            // no DISTINCT, so a PO with several open items returns its PurchDoc once per item.
            string sql = "select Vendor,VendorName,PurchDoc from WmsPOItem where  Vendor=@Vendor and Quantity<>GRQty ";
            Hashtable table = new Hashtable(1);
            table.Add("@Vendor", vendor);
            return _database.GetDataTable(sql, table);
        }
        #endregion

        #region 库存单据条码查询附加方法
        /// <summary>
        /// 因为老逻辑没有RUID，所以生成一条
        /// </summary>
        /// <param name="guid"></param>
        public void UpdateSureNoByGUID(string guid) {
            // Copies the row's own RUID into SureNo for the receipt with this GUID. Receipt rows
            // then have a SureNo to be looked up by.
            string sql = "update WmsGoodsReceive set SureNo=RUID where GUID=@GUID";
            Hashtable table = new Hashtable(1);
            table.Add("@GUID", guid);
            _database.ExecuteSQL(sql, table);
        }
        #endregion

        #region 仓储移库
        /// <summary>
        /// 根据箱号获取零件信息,零件默认箱数
        /// </summary>
        /// <param name="CartonNo">箱号</param>
        /// <returns></returns>
        public DataTable GetPartInfByCartonNo(string CartonNo)
        {
            // Inner joins run stock to location to part to warehouse to factory. A stock row
            // missing any link in that chain is left out. Only enabled stock rows are read. Stock
            // qty comes back as boxqty and the part's default_box_qty as snpQty.
            StringBuilder sql = new StringBuilder(1024);
            sql.Append("select a.order_no,a.qty boxqty,a.status,a.lot_no,a.group_no,b.locate_id,b.locate_name,b.locate_desc, ");
            sql.Append("a.part_id,c.part_no,d.warehouse_id,d.warehouse_name,d.warehouse_desc,e.factory_id,e.factory_name,e.factory_code,c.default_box_qty snpQty ");
            sql.Append("from sys_stock as a inner join sys_locate as b on a.locate_id=b.locate_id ");
            sql.Append("inner join sys_part as c on a.part_id=c.part_id ");
            sql.Append("inner join sys_warehouse as d on d.warehouse_id=b.warehouse_id ");
            sql.Append("inner join sys_factory as e on e.factory_id=d.factory_id ");
            sql.Append("where a.enabled='Y' and a.carton_no=@CartonNo ");

            Hashtable table = new Hashtable(1);
            table.Add("@CartonNo",CartonNo);

            return _database.GetDataTable(sql.ToString(),table);

        }
        public DataTable GetLocateInfByLocateName(string locatename)
        {
            StringBuilder sql=new StringBuilder(1024);
            // The builder is freshly created, so this removal leaves it empty as it already was.
            sql.Remove(0, sql.Length);
            sql.Append(" select a.locate_id,a.locate_name,a.locate_type,b.warehouse_id,b.warehouse_name,b.warehouse_desc,");
            sql.Append(" c.factory_id,c.factory_name,c.factory_code ");
            sql.Append(" from sys_locate as a ");
            sql.Append(" inner join sys_warehouse as b on a.warehouse_id=b.warehouse_id");
            sql.Append(" inner join sys_factory as c on b.factory_id=c.factory_id");
            // Resolves a location name to its warehouse and factory. Disabled locations are not
            // returned.
            sql.Append(" where a.enabled='Y' and a.locate_name=@locatename");
            Hashtable table = new Hashtable(1);
            table.Add( "@locatename",locatename);
            return _database.GetDataTable(sql.ToString(),table);
        }
        #endregion

        #region 退仓

        /// <summary>
        /// 根据SureNo查找物料
        /// </summary>
        /// <param name="sureNo"></param>
        /// <returns></returns>
        public string GetMaterialBySureNo(string sureNo) {
            // Reads the SysStock table, not the sys_stock table used by GetPartInfByCartonNo. The
            // SureNo is matched against carton_no. With no matching carton, an empty string is
            // returned.
            string sql = "select top 1 material from SysStock where carton_no=@SureNo";
            Hashtable table = new Hashtable(1);
            table.Add("@SureNo",sureNo);
            object result = _database.GetScalar(sql,table);
            return result == null ? string.Empty : result.ToString();
        }
        /// <summary>
        /// 根据货位和唯一标识获取库存数量
        /// </summary>
        /// <param name="locateName">货位号</param>
        /// <param name="sureNo">唯一标识</param>
        /// <returns></returns>
        public int GetStockQtyByLocateNameAndSureNo(string locateName, string sureNo) {
            // The filter fixes one location name, so grouping by it yields at most one summed row.
            // No row means a null scalar and a returned 0. The Hashtable capacity of 1 is only a
            // starting size and grows to hold both parameters.
            string sql = "SELECT sum(a.qty) FROM SysStock a, SysLocate b where a.locate_id=b.locate_id and b.locate_name=@locate_name and a.carton_no=@carton_no group by b.locate_name";
            Hashtable table = new Hashtable(1);
            table.Add("@locate_name",locateName);
            table.Add("@carton_no",sureNo);
            object result = _database.GetScalar(sql,table);
            return result == null ? 0 : Convert.ToInt32(result.ToString());
        }
        /// <summary>
        /// 根据货位和物料获取库存数量
        /// </summary>
        /// <param name="locateName">货位号</param>
        /// <param name="material">物料号</param>
        /// <returns></returns>
        public int GetStockQtyByLocateNameAndMaterial(string locateName, string material) {
            // Total quantity of one material at one location. ChargeMaterial uses this to decide
            // between full and partial removal.
            string sql = "SELECT sum(a.qty) FROM SysStock a, SysLocate b where a.locate_id=b.locate_id and b.locate_name=@locate_name and a.material=@material group by b.locate_name";
            Hashtable table = new Hashtable(1);
            table.Add("@locate_name", locateName);
            table.Add("@material", material);
            object result = _database.GetScalar(sql, table);
            return result == null ? 0 : Convert.ToInt32(result.ToString());
        }
        /// <summary>
        /// 根据货位号获取库存数量
        /// </summary>
        /// <param name="locateName"></param>
        /// <returns></returns>
        public int GetStockQtyByLocateName(string locateName) {
            // Total quantity of every material at the location, or 0 when it holds no stock.
            string sql = "SELECT sum(a.qty) FROM SysStock a, SysLocate b where a.locate_id=b.locate_id and b.locate_name=@locate_name group by b.locate_name";
            Hashtable table = new Hashtable(1);
            table.Add("@locate_name", locateName);
            object result = _database.GetScalar(sql, table);
            return result == null ? 0 : Convert.ToInt32(result.ToString());
        }
        /// <summary>
        /// 获取SureNo量（仓储退库：按库存，物料）
        /// </summary>
        /// <param name="locateName"></param>
        /// <param name="material"></param>
        /// <returns></returns>
        public int GetSureNoCount(string locateName, string material) {
            // Grouping by carton_no yields one row per distinct carton of the material at that
            // location, so the row count is the carton count. For example, rows for cartons A, A
            // and B give 2. CheckDataValid guards the count, and 0 is returned otherwise.
            string sql = "select 1 FROM SysStock a, SysLocate b where a.locate_id=b.locate_id and b.locate_name=@locate_name and a.material=@material group by a.carton_no";
            Hashtable table = new Hashtable(2);
            table.Add("@locate_name", locateName);
            table.Add("@material", material);
            DataTable dt = _database.GetDataTable(sql,table);
            return CheckDataValid(dt) ? dt.Rows.Count : 0;
        }
        /// <summary>
        /// 根据仓位获取物料的种类数
        /// </summary>
        /// <param name="locateName"></param>
        /// <returns></returns>
        public int GetMaterialCountByLocateName(string locateName) {
            // COUNT(1) counts SysStock rows at the location, so two rows of the same material
            // count twice. With no stock there is no row, and Convert.ToInt32 of a null scalar
            // gives 0.
            string sql = "select COUNT(1) FROM SysStock a, SysLocate b where a.locate_id=b.locate_id and b.locate_name=@locate_name group by b.locate_name";
            Hashtable table = new Hashtable(1);
            table.Add("@locate_name", locateName);
            return Convert.ToInt32(_database.GetScalar(sql,table));
        }
        /// <summary>
        /// 根据SureNo获取原库存仓位（仓储退库）
        /// </summary>
        /// <param name="sureNo"></param>
        /// <returns></returns>
        public string GetRLocateNameBySureNo(string sureNo) {
            // Has neither TOP nor ORDER BY. If the carton has rows at several locations, which
            // location name comes back first is not fixed.
            StringBuilder sql = new StringBuilder(200);
            sql.Append("select b.locate_name ");
            sql.Append("from SysStock a, SysLocate b ");
            sql.Append("where a.locate_id=b.locate_id ");
            sql.Append("	and a.carton_no=@carton_no ");
            Hashtable table = new Hashtable();
            table.Add("@carton_no",sureNo);
            object result = _database.GetScalar(sql.ToString(),table);
            return result == null ? string.Empty : result.ToString();

        }
        /// <summary>
        /// 根据物料和需要跳过的仓位号获取先进先出的原库存货位
        /// </summary>
        /// <param name="material">物料号</param>
        /// <param name="skipLocate">需要跳过的货位号，使用‘,’分割</param>
        /// <returns></returns>
        public string GetFifoRLocateNameByMaterial(string material, string skipLocate) {
            // An empty list becomes a lone quoted empty name, which the trimming below turns into
            // "". Only an empty location name is then excluded.
            if (string.IsNullOrEmpty(skipLocate)) skipLocate = "''";
            Hashtable table = new Hashtable(1);
            table.Add("@material", material);
            List<string> skipNames = new List<string>();
            // Each comma-separated name becomes its own bound parameter. For example, "A01, 'B02'"
            // gives @skip0 = A01 and @skip1 = B02, and the filter reads not in(@skip0,@skip1).
            string[] skipParts = skipLocate.Split(',');
            for (int i = 0; i < skipParts.Length; i++) {
                string name = "@skip" + i;
                skipNames.Add(name);
                // Spaces are trimmed first, then single quotes, so names may arrive quoted or
                // bare.
                table.Add(name, skipParts[i].Trim().Trim('\''));
            }
            // Ordering by date_code ascending returns the enabled location holding the oldest
            // stock of the material. ChargeMaterial's partial path restamps date_code with the
            // current date, which moves that stock later in this order.
            string sql = "select top 1 b.locate_name from SysStock a, SysLocate b where a.locate_id=b.locate_id and b.enabled='Y' and a.material=@material and b.locate_name not in(" + string.Join(",", skipNames) + ") order by a.date_code";
            object result = _database.GetScalar(sql, table);
            return result == null ? string.Empty : result.ToString();


        }
        /// <summary>
        /// 根据物料获得"指定仓位"
        /// </summary>
        /// <param name="material"></param>
        /// <returns></returns>
        public string GetPLocateNameByMaterial(string material) {
            // Returns the material's assigned bin, or an empty string when the material has no
            // WmsMaterial row.
            string sql = "select bin from WmsMaterial where material=@material";
            Hashtable table = new Hashtable(1);
            table.Add("@material", material);
            object result = _database.GetScalar(sql, table);
            return result == null ? string.Empty : result.ToString();
        }
        /// <summary>
        /// 根据指定仓位号获取物料
        /// </summary>
        /// <param name="pLocateName"></param>
        /// <returns></returns>
        public string GetMaterialByPLocateName(string pLocateName) {
            // Reverse of GetPLocateNameByMaterial. If several materials share the bin, only one of
            // them is returned.
            string sql = "select Material from WmsMaterial where Bin=@Bin";
            Hashtable table = new Hashtable(1);
            table.Add("@Bin",pLocateName);
            object result = _database.GetScalar(sql,table);
            return result == null ? string.Empty : result.ToString();
        }

        /// <summary>
        /// 根据货位号获取物料数量
        /// </summary>
        /// <param name="locateID"></param>
        /// <returns></returns>
        public int GetMaterialCount(int locateID) {
            // Counts stock rows at the location ID. Convert.ToInt16 narrows the count, so it must
            // stay within Int16 range. A null scalar converts to 0.
            string strsql = "select count(1) from SysStock where locate_id=@locate_id";
            Hashtable table = new Hashtable(1);
            table.Add("@locate_id", locateID);
            object result = _database.GetScalar(strsql, table);
            return Convert.ToInt16(result);

        }
        /// <summary>
        /// 刷新货位状态
        /// </summary>
        /// <param name="locate_id">货位ID</param>
        /// <returns></returns>
        public bool RefrenshLocateStatus(int locate_id) {
            // The location is flagged empty only when no stock rows remain. The method returns
            // true only if exactly one SysLocate row was updated. When stock remains, nothing is
            // written and false is returned.
            bool temResult = false;
            if (GetMaterialCount(locate_id) == 0) {
                string strsql = "update SysLocate set locate_empty='Y' where locate_id=@locate_id";
                Hashtable table = new Hashtable(1);
                table.Add("@locate_id", locate_id);
                temResult = _database.ExecuteSQL(strsql, table) == 1;
            }
            return temResult;

        }
        /// <summary>
        /// 增加0仓位的出库次数
        /// </summary>
        /// <param name="pLocateName"></param>
        public void IncStockPCounter(string pLocateName) {
            // Bumps update_counter on every SysLocate row with this name. ChargeMaterial calls it
            // for the 0 location after removing stock.
            string sql = "update SysLocate set update_counter=update_counter+1 where locate_name=@locate_name";
            Hashtable table = new Hashtable(1);
            table.Add("@locate_name", pLocateName);
            _database.ExecuteSQL(sql, table);
        }
        /// <summary>
        /// 仓储退仓（仓储退库：退库，按库存，物料）
        /// </summary>
        /// <param name="pLocateName">退库=>0仓位，按库存=>null，按物料=>null</param>
        /// <param name="rLocateName">退库=>单箱原库存货位，按库存=>同库存下货位，按物料=>同库存下货位</param>
        /// <param name="material">退库=>物料，按库存=>物料，按物料=>物料</param>
        /// <param name="qty">退库=>退库数量，按库存=>库内库存数量，按物料=>库内库存数量</param>
        /// <param name="sureNo">退库=>"", 按库存=>"", 按物料="-e"后带SureNo</param>
        /// <param name="userNo">当前扫码人</param>
        public bool ChargeMaterial(string pLocateName, string rLocateName, string material, int qty, string sureNo, string userNo) {
            // Parallel lists: the statement at each index runs with the Hashtable at the same
            // index. Both lists go to one ExecuteSQL call.
            List<string> listSql = new List<string>();
            List<Hashtable> listTable = new List<Hashtable>();
            Hashtable table = new Hashtable();
            
            // Both the location ID and the stock quantity come from rLocateName. pLocateName is
            // only used afterwards for the counter.
            int locateID = GetLocateIDByName(rLocateName);
            int invQty = GetStockQtyByLocateNameAndMaterial(rLocateName, material);
            // With no stock of the material there, nothing is written and false is returned. A
            // request above the stock is clamped. For example, invQty 10 and qty 15 gives qty 10,
            // which then takes the full-removal path.
            if (invQty == 0) return false;
            if (qty > invQty) qty = invQty;

            // Full removal: archive the rows to SysHtStock, stamp user, time and type ChargeAll,
            // archive again, then delete. History therefore holds copies from both before and
            // after the stamp.
            if (invQty == qty) { //按数量整理
                listSql.Add("insert into SysHtStock select * from SysStock where locate_id=@locate_id and material=@material");
                table = new Hashtable(1);
                table.Add("@locate_id", locateID);
                table.Add("@material", material);
                listTable.Add(table);
                
                // This statement reuses the Hashtable already queued for the first insert. That
                // shared instance also carries the update parameters by the time the batch runs.
                listSql.Add("update SysStock set update_userid=@update_userid, update_ymd=@update_ymd, update_hms=@update_hms, type=@type where locate_id=@locate_id and material=@material");
                table.Add("@update_userid", userNo);
                table.Add("@update_ymd", DateTime.Now.ToString("yyyy-MM-dd"));
                table.Add("@update_hms", DateTime.Now.ToString("HH:mm:ss"));
                table.Add("@type", "ChargeAll");
                listTable.Add(table);
               
                listSql.Add("insert into SysHtStock select * from SysStock where locate_id=@locate_id and material=@material");
                // A fresh Hashtable is queued for the second insert, and the delete reuses that
                // same instance.
                table = new Hashtable(2);
                table.Add("@locate_id", locateID);
                table.Add("@material", material);
                listTable.Add(table);

                listSql.Add("delete from SysStock where locate_id=@locate_id and material=@material");
                listTable.Add(table);
            }
            else {
                // Partial removal without a carton number: archive and delete every row of the
                // material at the location, then insert one consolidated row holding the rest. For
                // example, invQty 10 and qty 4 leaves a single row of 6. That row has status C,
                // type ChargeSubs, today's date_code, and carton_no set to the material number.
                if (string.IsNullOrEmpty(sureNo)) {
                    listSql.Add("insert into SysHtStock select * from SysStock where locate_id=@locate_id and material=@material");
                    table = new Hashtable(1);
                    table.Add("@locate_id", locateID);
                    table.Add("@material", material);
                    listTable.Add(table);

                    listSql.Add("delete from SysStock where locate_id=@locate_id and material=@material");
                    listTable.Add(table);

                    listSql.Add("insert into SysStock (material, date_code, qty, status, locate_id, update_userid, update_ymd, update_hms, type, carton_no) values(@material, @date_code, @qty, @status, @locate_id, @update_userid, @update_ymd, @update_hms, @type, @carton_no); ");
                    table = new Hashtable();
                    table.Add("@material", material);
                    table.Add("@date_code", DateTime.Now.ToString("yyyy-MM-dd"));
                    table.Add("@qty", invQty - qty);
                    table.Add("@status", "C");
                    table.Add("@locate_id", locateID);
                    table.Add("@update_userid", userNo);
                    table.Add("@update_ymd", DateTime.Now.ToString("yyyy-MM-dd"));
                    table.Add("@update_hms", DateTime.Now.ToString("HH:mm:ss"));
                    table.Add("@type", "ChargeSubs");
                    table.Add("@carton_no", material);
                    listTable.Add(table);

                }
                else {
                    // Carton path: archive that carton's rows at the location, stamp ChargeByNo,
                    // archive again, then delete them. qty is not used here, so the whole carton
                    // is removed.
                    listSql.Add("insert into SysHtStock select * from SysStock where locate_id=@locate_id and carton_no=@carton_no");
                    table = new Hashtable(1);
                    table.Add("@locate_id", locateID);
                    table.Add("@carton_no", sureNo);
                    listTable.Add(table);

                    listSql.Add("update SysStock set update_userid=@update_userid, update_ymd=@update_ymd, update_hms=@update_hms, type=@type where locate_id=@locate_id and carton_no=@carton_no");
                    table.Add("@update_userid", userNo);
                    table.Add("@update_ymd", DateTime.Now.ToString("yyyy-MM-dd"));
                    table.Add("@update_hms", DateTime.Now.ToString("HH:mm:ss"));
                    table.Add("@type", "ChargeByNo");
                    listTable.Add(table);

                    listSql.Add("insert into SysHtStock select * from SysStock where locate_id=@locate_id and carton_no=@carton_no");
                    table = new Hashtable(1);
                    table.Add("@locate_id", locateID);
                    table.Add("@carton_no", sureNo);
                    listTable.Add(table);

                    listSql.Add("delete from SysStock where locate_id=@locate_id and carton_no=@carton_no");
                    listTable.Add(table);
                }
            }

            // Only this batch result is returned. The counter bump and the empty-flag refresh run
            // afterwards as separate calls, whether or not the batch succeeded.
            bool result = _database.ExecuteSQL(listSql, listTable);
            if (!string.IsNullOrEmpty(pLocateName)) {
                IncStockPCounter(pLocateName);
            }
            RefrenshLocateStatus(locateID);

            return result;
        }
        #endregion

        #region 打印模块

        /// <summary>
        /// Maps a label type to its printed-flag column and appends a literal '是' or '否'. For
        /// example, type 2 with isYes true gives " and IsPrintBig='是'". Only constant text is
        /// concatenated here.
        /// </summary>
        private string GetWhereStringByType(int type, bool isYes) {
            string sql = string.Empty;
            string tem = isYes ? "'是'" : "'否'";
            switch (type) {
                case 0:
                    sql = " and IsPrintSmall=";
                    break;
                case 1:
                    sql = " and IsPrintSimple=";
                    break;
                case 2:
                    sql = " and IsPrintBig=";
                    break;
            }
            return sql + tem;
        }
        /// <summary>
        /// 箱号是否已经打印
        /// </summary>
        /// <param name="caseNo"></param>
        /// <param name="type">0=》小标签，1=》简单标签，2=》大标签</param>
        /// <returns></returns>
        public bool IsPrintedByCase(string caseNo, int type) {
            // True when any receipt row for this case number (MeansOfTransID) already has the
            // given label type flagged as printed.
            string sql = "select top 1 1 from WmsGoodsReceive Where MeansOfTransID=@CaseNo " + GetWhereStringByType(type, true);
            Hashtable table = new Hashtable(1);
            table.Add("@CaseNo", caseNo);
            return _database.GetScalar(sql, table) != null;
        }
        /// <summary>
        /// 查询SureNo是否已经打印
        /// </summary>
        /// <param name="sureNo">RUID</param>
        /// <param name="type">0=》小标签，1=》简单标签，2=》大标签</param>
        /// <returns></returns>
        public bool IsPrintedBySureNo(string sureNo, int type) {
            // Same check as IsPrintedByCase, but matched on the receipt's RUID.
            string sql = "select top 1 1 from WmsGoodsReceive Where RUID=@SureNo " + GetWhereStringByType(type, true);
            Hashtable table = new Hashtable(1);
            table.Add("@SureNo", sureNo);
            return _database.GetScalar(sql, table) != null;
        }
        /// <summary>
        /// 根据物料是否需要打印小标签
        /// </summary>
        /// <param name="materialNo"></param>
        /// <returns></returns>
        public bool MaterialNeedPrintSmallLabel(string materialNo) {
            // A material needs small labels only when its WmsMaterialOther row is flagged '是'. No
            // row counts as not needed.
            string sql = "select top 1 1 from WmsMaterialOther Where Material=@MaterialNo and IsNeedPrintSmall='是'";
            Hashtable table = new Hashtable(1);
            table.Add("@MaterialNo", materialNo);
            return _database.GetScalar(sql, table) != null;
        }

        /// <summary>
        /// 更改标签为已经打印
        /// </summary>
        /// <param name="GoodsReceive">收货Table，至少需要1条</param>
        /// <param name="userNo">赋予更改人的工号</param>
        /// <param name="type">0=》小标签，1=》简单标签，2=》大标签</param>
        /// <returns></returns>
        private bool UpdatePrintLabelStatus(DataTable GoodsReceive, string userNo, int type) {
            // Maps column name to new value for _database.Update. One Hashtable is cleared and
            // refilled for each row. Each type fills exactly five columns, so the Count check
            // skips every row for any other type and the method returns false.
            bool result = false;
            Hashtable table = new Hashtable(5);
            foreach (DataRow dr in GoodsReceive.Rows) {
                table.Clear();
                switch (type) {
                    case 0:
                        table.Add("IsPrintSmall", "是");
                        table.Add("PrintSmallBy", userNo);
                        table.Add("PrintSmallByName", GetUserName(userNo));
                        table.Add("PrintSmallYmd", DateTime.Now.ToString("yyyy-MM-dd"));
                        table.Add("PrintSmallHms", DateTime.Now.ToString("HH:mm:ss"));
                        break;
                    case 1:
                        table.Add("IsPrintSimple", "是");
                        table.Add("PrintSimpleBy", userNo);
                        table.Add("PrintSimpleByName", GetUserName(userNo));
                        table.Add("PrintSimpleYmd", DateTime.Now.ToString("yyyy-MM-dd"));
                        table.Add("PrintSimpleHms", DateTime.Now.ToString("HH:mm:ss"));
                        break;
                    case 2:
                        table.Add("IsPrintBig", "是");
                        table.Add("PrintBigBy", userNo);
                        table.Add("PrintBigByName", GetUserName(userNo));
                        table.Add("PrintBigYmd", DateTime.Now.ToString("yyyy-MM-dd"));
                        table.Add("PrintBigHms", DateTime.Now.ToString("HH:mm:ss"));
                        break;
                }
                if (table.Count == 5) {
                    // The WHERE clause is built as text, so single quotes in the RUID are doubled
                    // first. The loop stops at the first failed update and returns false. Rows
                    // updated before that stay flagged, and an empty table also returns false.
                    result = _database.Update("WmsGoodsReceive", table, "Where RUID='" + dr["RUID"].ToString().Replace("'", "''") + "'");
                    if (!result) break;
                }
            }
            return result;
        }

        private bool PrintBigLabelByData(DataTable GoodsReceive, string userNo) {
            string tempFileName = Path.Combine(LabelPath, "BigLabel.btw");
            string tempCommandFileName = Path.Combine(LabelPath, "BigLabel.txt");
            if (!CheckDataValid(GoodsReceive)) return false;
            StringBuilder stringBuilder = new StringBuilder();
            // Month letter plus two-digit year. The month number plus 64 gives a capital letter,
            // so January is 'A' and month 3 is 'C', followed by the year's last two digits.
            String YearAndMonth = ((char)(DateTime.Now.Month + 64)).ToString() + DateTime.Now.Year.ToString().Substring(2, 2);
            // Only the first row decides this branch: its DTCMode is SDTC, or IsNSBySureNo holds
            // for its SureNo. The branch then emits a single line from that first row, yet every
            // row is still flagged printed afterwards.
            if (GoodsReceive.Rows[0]["DTCMode"].ToString()=="SDTC"|| IsNSBySureNo(GoodsReceive.Rows[0]["SureNo"].ToString()))
            {
                // For SDTC, four tabs leave the material, number and quantity fields blank. The NS
                // marker fills those fields from the first row instead. Both then share the
                // trailing fields.
                if (GoodsReceive.Rows[0]["DTCMode"].ToString() == "SDTC")
                {
                    stringBuilder.Append("SDTC");
                    stringBuilder.Append('\t');
                    stringBuilder.Append('\t');
                    stringBuilder.Append('\t');
                    stringBuilder.Append('\t');
                    
                }
                else
                {
                    stringBuilder.Append("NS");
                    stringBuilder.Append('\t');
                    stringBuilder.Append(GoodsReceive.Rows[0]["Material"]);
                    stringBuilder.Append('\t');
                    stringBuilder.Append(GoodsReceive.Rows[0]["MaterialNumber"]);
                    stringBuilder.Append('\t');
                    stringBuilder.Append(GoodsReceive.Rows[0]["GRQty"]);
                    stringBuilder.Append('\t');
                }
               
                stringBuilder.Append(YearAndMonth);
                stringBuilder.Append('\t');
                stringBuilder.Append('\t');
                stringBuilder.Append('\t');
                stringBuilder.Append(GoodsReceive.Rows[0]["MeansOfTransID"].ToString());
                stringBuilder.Append('\t');
                stringBuilder.Append(GoodsReceive.Rows[0]["SureNo"].ToString());
                stringBuilder.Append('\t');
                // Cutting "yyyyMMddHH" from index 2 for 8 characters gives a yyMMddHH stamp:
                // two-digit year through the hour.
                stringBuilder.Append(DateTime.Now.ToString("yyyyMMddHH").Substring(2, 8));
                stringBuilder.Append('\t');
                stringBuilder.Append(GoodsReceive.Rows[0]["Remark"].ToString());
                stringBuilder.Append('\t');
                stringBuilder.Append(GoodsReceive.Rows[0]["DTCMode"].ToString());
                stringBuilder.Append('\t');
                stringBuilder.Append("CSC"+userNo);
            }
            else
            {
                // One tab-separated line per receipt row, ending in CR LF. Fields are bin,
                // material, number, quantity, month code, urgent marker, MG5 note, case, SureNo,
                // stamp, remark, an empty field, and the operator prefixed with CSC.
                foreach (DataRow dr in GoodsReceive.Rows)
                {
                    stringBuilder.Append(dr["Bin"]);
                    stringBuilder.Append('\t');
                    stringBuilder.Append(dr["Material"]);
                    stringBuilder.Append('\t');
                    stringBuilder.Append(dr["MaterialNumber"]);
                    stringBuilder.Append('\t');
                    stringBuilder.Append(dr["GRQty"]);
                    stringBuilder.Append('\t');
                    stringBuilder.Append(YearAndMonth);
                    stringBuilder.Append('\t');
                    if (dr["IsUrgent"].ToString() == "是") stringBuilder.Append("紧急");
                    stringBuilder.Append('\t');
                    // MG5 "DC" prints a fixed instruction text. Any other non-blank MG5 prints "贴"
                    // followed by the value. A blank MG5 leaves the field empty.
                    if (dr["MG5"].ToString() == "DC")
                    {
                        stringBuilder.Append("贴遵从声明");
                    }
                    else
                    {
                        if (dr["MG5"].ToString().Trim() != string.Empty)
                        {
                            stringBuilder.Append("贴");
                            stringBuilder.Append(dr["MG5"]);
                        }
                    }
                    
                    stringBuilder.Append('\t');
                    stringBuilder.Append(dr["MeansOfTransID"]);
                    stringBuilder.Append('\t');
                    stringBuilder.Append(dr["SureNo"]);
                    stringBuilder.Append('\t');
                    stringBuilder.Append(DateTime.Now.ToString("yyyyMMddHH").Substring(2, 8));
                    stringBuilder.Append('\t');
                    stringBuilder.Append(dr["Remark"]);
                    stringBuilder.Append('\t');
                    stringBuilder.Append('\t');
                    stringBuilder.Append("CSC"+userNo);
                    stringBuilder.Append("\r\n");
                }
            }
           

            // The lock serializes use of the shared command file and BarTender across requests.
            // The data is written, the .btw template is printed, then the file is emptied so stale
            // data is not reused.
            lock (_lock_print_object) {
                BarTenderPrint.WriteFile(tempCommandFileName, stringBuilder.ToString(), Encoding.UTF8, false);
                BarTenderPrint.Print(BarTenderPath, tempFileName);
                BarTenderPrint.WriteFile(tempCommandFileName, null, Encoding.UTF8, false);
            }

            // The BarTender call gives no result that is checked, so success here reflects only
            // the flag update, as type 2.
            return UpdatePrintLabelStatus(GoodsReceive, userNo, 2);
        }

        /// <summary>
        /// Same flow as the big label, built from SimpleLabel files and flagged as type 1.
        /// </summary>
        private bool PrintSimpleLabelByData(DataTable GoodsReceive, string userNo) {
            string tempFileName = Path.Combine(LabelPath, "SimpleLabel.btw");
            string tempCommandFileName = Path.Combine(LabelPath, "SimpleLabel.txt");
            if (!CheckDataValid(GoodsReceive)) return false;
            StringBuilder stringBuilder = new StringBuilder();
           
            // In SDTC mode a single line from the first row carries only SureNo and the urgent
            // marker. It has no trailing CR LF.
            if (GoodsReceive.Rows[0]["DTCMode"].ToString() == "SDTC")
            {
                stringBuilder.Append('\t');
                stringBuilder.Append('\t');
                stringBuilder.Append('\t');
                stringBuilder.Append(GoodsReceive.Rows[0]["SureNo"].ToString());
                stringBuilder.Append('\t');
                if (GoodsReceive.Rows[0]["IsUrgent"].ToString() == "是") stringBuilder.Append("紧急");
                stringBuilder.Append('\t');
                stringBuilder.Append('\t');
            }
            else
            {
                // Per row: material, bin, quantity, SureNo, urgent marker, MG5 note, case,
                // confirmer name, and confirmation date and time joined by a space.
                foreach (DataRow dr in GoodsReceive.Rows)
                {
                    stringBuilder.Append(dr["Material"]);
                    stringBuilder.Append('\t');
                    stringBuilder.Append(dr["Bin"]);
                    stringBuilder.Append('\t');
                    stringBuilder.Append(dr["GRQty"]);
                    stringBuilder.Append('\t');
                    stringBuilder.Append(dr["SureNo"]);
                    stringBuilder.Append('\t');
                    if (dr["IsUrgent"].ToString() == "是") stringBuilder.Append("急");
                    stringBuilder.Append('\t');
                    if (dr["MG5"].ToString() == "DC")
                    {
                        stringBuilder.Append("贴遵说");
                    }
                    else
                    {
                        if (dr["MG5"].ToString().Trim() != string.Empty)
                        {
                            stringBuilder.Append("贴");
                            stringBuilder.Append(dr["MG5"]);
                        }
                    }
                    
                    stringBuilder.Append('\t');
                    stringBuilder.Append(dr["MeansOfTransID"]);
                    stringBuilder.Append('\t');
                    stringBuilder.Append(dr["SureByName"]);
                    stringBuilder.Append('\t');
                    stringBuilder.Append(dr["SureYmd"].ToString() + " " + dr["SureHms"].ToString());
                    stringBuilder.Append("\r\n");
                }
            }

            lock (_lock_print_object) {
                BarTenderPrint.WriteFile(tempCommandFileName, stringBuilder.ToString(), Encoding.UTF8, false);
                BarTenderPrint.Print(BarTenderPath, tempFileName);
                BarTenderPrint.WriteFile(tempCommandFileName, null, Encoding.UTF8, false);
            }
            return UpdatePrintLabelStatus(GoodsReceive, userNo, 1);
        }

        private bool PrintSmallLabelByData(DataTable GoodsReceive, string userNo) {
            string tempFileName = Path.Combine(LabelPath, "SmallLabel.btw");
            string tempCommandFileName = Path.Combine(LabelPath, "SmallLabel.txt");
            if (!CheckDataValid(GoodsReceive)) return false;
            StringBuilder stringBuilder = new StringBuilder();

            foreach (DataRow dr in GoodsReceive.Rows) {
                // Writes one line with the material per unit of GRQty. For example, GRQty 3 gives
                // 3 lines, and 2.5 gives 3 lines because 2 < 2.5 still runs. A zero quantity
                // writes an empty file, which is still printed and flagged.
                for (int i = 0; i < Convert.ToDouble(dr["GRQty"].ToString()); i++) {
                    stringBuilder.Append(dr["Material"]);
                    stringBuilder.Append("\r\n");
                }
            }
            lock (_lock_print_object) {
                BarTenderPrint.WriteFile(tempCommandFileName, stringBuilder.ToString(), Encoding.UTF8, false);
                BarTenderPrint.Print(BarTenderPath, tempFileName);
                BarTenderPrint.WriteFile(tempCommandFileName, null, Encoding.UTF8, false);
            }
            return UpdatePrintLabelStatus(GoodsReceive, userNo, 0);
        }

        /// <summary>
        /// Any type other than 0, 1 or 2 returns false without printing.
        /// </summary>
        private bool PrintLabelByData(DataTable GoodsReceive, string userNo, int type) {
            bool result = false;
            switch (type) {
                case 0:
                    result = PrintSmallLabelByData(GoodsReceive, userNo);
                    break;
                case 1:
                    result = PrintSimpleLabelByData(GoodsReceive, userNo);
                    break;
                case 2:
                    result = PrintBigLabelByData(GoodsReceive, userNo);
                    break;
                default:
                    break;
            }
            return result;
        }
        
        /// <summary>
        /// 打印某条收货信息标签
        /// </summary>
        /// <param name="caseNo">箱号</param>
        /// <param name="userNo">打印操作员工号</param>
        /// <param name="type">0=》小标签，1=》简单标签，2=》大标签</param>
        /// <returns>是否打印成功</returns>
        public bool PrintLabelByCase(string caseNo, string userNo, int type) {
            // Loads the receipt rows for the case. When CheckDataValid rejects them, false is
            // returned before any file is written.
            DataTable goodsReceive = GetGoodsReceiveDataByCase(caseNo);
            if (!CheckDataValid(goodsReceive)) return false;
            return PrintLabelByData(goodsReceive, userNo, type);
        }
        
        /// <summary>
        /// 打印PO号下的所有收货信息标签
        /// </summary>
        /// <param name="poNo"></param>
        /// <param name="userNo">打印操作员工号</param>
        /// <param name="type"></param>
        /// <returns>是否打印成功</returns>
        public bool PrintLabelByPO(string poNo, string userNo, int type) {
            // Same flow as PrintLabelByCase for every receipt row under the purchase order. All
            // rows go into one command file.
            DataTable goodsReceive = GetGoodsReceiveDataByPO(poNo);
            if (!CheckDataValid(goodsReceive)) return false;
            return PrintLabelByData(goodsReceive, userNo, type);
        }

        /// <summary>
        /// 打印按uid条标签
        /// </summary>
        /// <param name="sureNo"></param>
        /// <param name="userNo">打印操作员工号</param>
        /// <param name="type">0=》小标签，1=》简单标签，2=》大标签</param>
        /// <returns></returns>
        public bool PrintLabelBySureNo(string sureNo, string userNo, int type) {
            // Same flow again for the rows loaded by SureNo.
            DataTable goodsReceive = GetGoodsReceiveDataBySureNo(sureNo);
            if (!CheckDataValid(goodsReceive)) return false;
            return PrintLabelByData(goodsReceive, userNo, type);
        }
        
        #endregion
    }


}
