/*
 * Data access for handheld (PDA) warehouse clients: employee login and roles, chunked download of
 * files from an Update folder, and inbound receiving and put-away checks against tables such as
 * WmsIB, WmsGoodsReceive, SysLocate and SysStock. The constructor opens one IDatabase from an
 * encrypted INI connection string, and the query methods run through that shared handle, mostly
 * passing values as named parameters in a Hashtable. Put-away is a two-step pair:
 * CheckMaterialInStock returns an empty string when a receipt batch may go to a location, and
 * PutMaterialInStock then archives any existing stock of that material there and writes one merged
 * SysStock row. Private helpers split comma lists, test tables for rows, and hash passwords for
 * Login.
 */
using System;
using System.Data;
using DataAccessLayer;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using DbCommon;


namespace com.garravik
{
    /// <summary>
    /// Summary description for PDAService.
    /// </summary>
    public partial class PDAService
    {
        private const char TAB = '\t';
        /// <summary>
        /// Single database handle used by all the query methods; it is created in the constructor
        /// and released only in the finalizer, so one instance keeps one connection object for its
        /// whole life.
        /// </summary>
        private IDatabase _database;
        /// <summary>
        /// Plain connection string after decryption, used to create _database.
        /// </summary>
        string _connString = string.Empty;

        public PDAService()
        {
            // The INI value under section DBConnStrings, key MSSql, is stored encrypted and is
            // decrypted before CreateDataBase receives it; if reading or decrypting throws, the
            // exception leaves the constructor and no database is created.
            _connString = Utility.DESEncrypt.DesDecrypt(Utility.IniFileReader.ReadKey(INI_FILE_NAME, "DBConnStrings", "MSSql"));
            _database = DatabaseFactory.CreateDataBase(DatabaseFactory.DatabaseType.SQLServer, _connString);
        }

        ~PDAService()
        {
            // A finalizer also runs for an object whose constructor threw before _database was
            // assigned, which is why the null check is needed; Close comes before Dispose, and
            // clearing the field stops any later use of the released handle.
            if (_database != null)
            {
                _database.Close();
                _database.Dispose();
                _database = null;
            }
        }

        /// <summary>
        /// 获取员工角色
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public DataTable GetRole(string userID)
        {
            // Walks employee to role, role to privilege, privilege to program function, keeping
            // only functions of type 'PDA' for the given emp_id (not emp_no, which Login and
            // GetUserName use). SQL SUBSTRING is 1-based, so each name loses its first four
            // characters and at most 20 remain: a fun_name of "ABCDReceive" comes back as
            // "Receive". There is no DISTINCT, so a function granted through two roles appears
            // twice.
            string sql = @"select substring(a.fun_name,5,20) from dbo.sys_program_fun as A
                            inner join dbo.sys_role_privliege as B on a.fun_name=b.fun_name
                            inner join sys_role_emp as D on d.role_id=b.role_id
                            inner join sys_emp as E on e.emp_id=d.emp_id
                             where fun_type='PDA' and e.emp_id=@empId";
            Hashtable hash = new Hashtable(1);
            // Each Hashtable key must match an @ placeholder in the SQL text exactly; the capacity
            // passed to the constructor is only an initial size.
            hash.Add("@empId", userID);
            return _database.GetDataTable(sql, hash);

        }

        /// <summary>
        /// 判断用户名、密码
        /// </summary>
        /// <returns></returns>
        public bool Login(string userID, string pwd,string factoryId)
        {
            // A row exists only when employee number, hashed password and factory all match and
            // the account is enabled with 'Y'; the selected constant 1 is just a marker.
            string sql = @"SELECT 1 FROM sys_emp WHERE emp_no=@UserNo AND passwd=@Password AND factory_id=@factoryId AND enabled='Y'";
            Hashtable hash = new Hashtable(3);
            hash.Add("@UserNo", userID);
            // The password column holds a lowercase hex MD5 digest, so the plain text is hashed
            // with the same MD5 helper before comparison.
            hash.Add("@Password", MD5(pwd));
            hash.Add("@factoryId", factoryId);
            // Any non-null scalar means a matching row was found; a wrong password, wrong factory
            // or disabled account all give false in the same way.
            if (_database.GetScalar(sql, hash) != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 获取员工姓名
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public string GetUserName(string userID)
        {
            // Looks up by emp_no and returns an empty string when no employee matches, so callers
            // cannot tell a missing employee from one with an empty name.
            string sql = @"SELECT emp_name FROM sys_emp WHERE emp_no=@empNo";
            Hashtable hash = new Hashtable(1);
            hash.Add("@empNo", userID);
            object obj = _database.GetScalar(sql, hash);
            if (obj == null)
                return string.Empty;
            return obj.ToString();
        }

        /// <summary>
        /// 获取员工姓名及ID，存储过程更新供应商关键件签收专用
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public DataTable GetUserInfo(string userNo)
        {
            // TOP 1 keeps a single row even if the employee number repeats; the table has zero
            // rows when the number is unknown.
            string sql = @"SELECT TOP 1 emp_id,emp_name FROM sys_emp WHERE emp_no=@empNo";
            Hashtable hash = new Hashtable(1);
            hash.Add("@empNo", userNo);
            return _database.GetDataTable(sql, hash);
        }

        /// <summary>
        /// 获取服务器时间
        /// </summary>
        /// <returns></returns>
        public DateTime GetServerTime()
        {
            // Reads the database server's clock so the handhelds share one time source instead of
            // their own clocks.
            string sql = "select getdate()";
            object obj = _database.GetScalar(sql);
            // With no scalar the local machine time is returned instead; a value is converted
            // through its string form.
            if (obj == null)
                return DateTime.Now;
            else
                return Convert.ToDateTime(obj.ToString());
        }

        /// <summary>
        /// 设置指定位数据.
        /// </summary>
        /// <param name="Target">需要作用的数据.</param>
        /// <param name="Position">需要设置的位.</param>
        /// <param name="Value">设置值.</param>
        /// <returns>被设置后的数据.</returns>
        public ushort SetBit(ushort Target, ushort Position, bool Value)
        {
            //是否在有效范围内.
            if (Position < 0 || Position > 15) return Target;

            // Position is unsigned, so only values above 15 trigger the early return, which hands
            // Target back unchanged.
            ushort X = Target;

            // Example: Target 5 (binary 101), Position 1, Value true gives 5 | 2 = 7; Position 0,
            // Value false gives 5 & ~1 = 4. The complement is computed as an int and cast back to
            // ushort, keeping only the low 16 bits.
            if (Value)
            {
                //设置指定位为1.
                X |= (ushort)(1 << Position);
            }
            else
            {
                //设置指定位为0.
                X &= (ushort)~(1 << Position);
            }
            return X;
        }

        /// <summary>
        /// 获取指定位的数据.
        /// </summary>
        /// <param name="Target">需要取值的数据.</param>
        /// <param name="Position">需要取的那一位.</param>
        /// <returns>返回该数据的布尔值.</returns>
        public bool GetBit(ushort Target, ushort Position)
        {
            //把需要获取的那一位置为1.
            byte X = (byte)(Target >> Position & 1);
            // Target is promoted to int before the shift, so positions 16 to 31 read zero bits and
            // return false. Example: Target 6 (binary 110), Position 1 gives 3 & 1 = 1, so true;
            // Position 0 gives 0, so false.
            if (X == 1)
            {
                return true;
            }

            return false;
        }

        #region PrivateMethods

        private List<string> StringValuesToList(string values)
        {
            // Null and empty input both throw ArgumentNullException, so callers that treat empty
            // as "nothing to do" must check before calling, as the BL number methods below do.
            if (string.IsNullOrEmpty(values))
                throw new ArgumentNullException("values");

            // Values are neither trimmed nor de-duplicated: "A, B,,A" yields "A", " B", "" and
            // "A", and each entry is queried as it stands.
            string[] splitValues = values.Split(',');
            if (splitValues.Length < 1)
                throw new ArgumentException("values format error");

            List<string> list = new List<string>();
            foreach (string value in splitValues)
            {
                list.Add(value);
            }
            return list;
        }

        private string ListToStringValues(List<string> valueList)
        {
            if (valueList == null)
                throw new ArgumentNullException("valueList");

            if (valueList.Count < 1)
                return string.Empty;

            // Builds the text by appending each value plus a comma, then cuts the final comma:
            // ["A","B"] becomes "A,B," and then "A,B". An empty list returns an empty string
            // before the cut, which would otherwise fail on length zero.
            string values = string.Empty;
            foreach (string value in valueList)
            {
                values += value + ',';
            }
            return values.Substring(0, values.Length - 1);
        }

        private bool CheckDataValid(DataTable dt)
        {
            // True only for a non-null table with at least one row; callers use it before reading
            // Rows[0].
            if (dt == null)
                return false;
            if (dt.Rows.Count < 1)
                return false;

            return true;
        }

        private string GetUpdateFilePath(string fileName)
        {
            try
            {
                // The base path is normalized and given a trailing separator so the prefix test
                // below cannot be satisfied by a sibling folder such as "UpdateOld".
                string baseDir = System.IO.Path.GetFullPath(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update") + System.IO.Path.DirectorySeparatorChar);
                // GetFullPath resolves ".." segments, so "..\x" ends up outside Update; a rooted
                // fileName replaces the base entirely in Path.Combine and also ends up outside it.
                string file = System.IO.Path.GetFullPath(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update", fileName));
                // Only paths inside the Update folder are returned, compared without regard to
                // case; anything else yields null.
                if (!file.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                    return null;
                return file;
            }
            catch (Exception)
            {
                // Invalid characters, a null name or any other path error turns into null, the
                // same result as a rejected path.
                return null;
            }
        }

        public long GetFileLength(string fileName)
        {
            string file = GetUpdateFilePath(fileName);
            // Returns 0 for a rejected name, a missing file and an empty file alike, so 0 by
            // itself does not tell these apart.
            if (file == null || !System.IO.File.Exists(file))
                return 0;
            System.IO.FileInfo fi = new System.IO.FileInfo(file);
            return fi.Length;
        }

        public byte[] GetFile(string fileName,int pos,int length)
        {
            string file = GetUpdateFilePath(fileName);
            if (file == null || !System.IO.File.Exists(file))
                return null;
            // The result always has exactly length bytes; if fewer remain after pos, the bytes
            // Read does not fill stay zero, so the caller must use GetFileLength to know where
            // real data ends.
            byte[] results = new byte[length];
            // StreamReader is used only for its BaseStream: bytes are read raw from the seek
            // position and no text decoding happens.
            using (System.IO.StreamReader sr = new System.IO.StreamReader(file))
            {
                sr.BaseStream.Seek(pos, System.IO.SeekOrigin.Begin);
                sr.BaseStream.Read(results, 0, length);
                sr.Close();
            }
            return results;
        }
        #endregion

        #region Md5Method

        string MD5(string number)
        {
            // Each character is encoded as ASCII, so characters outside ASCII become '?' before
            // hashing and different non-ASCII passwords can hash the same.
            ASCIIEncoding ascii = new ASCIIEncoding();
            string strMd5Str = "";

            byte[] byteNew = ascii.GetBytes(number);
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

            byte[] byteMd5 = md5.ComputeHash(byteNew);
            foreach (byte bMd5 in byteMd5)
            {
                // Every digest byte becomes two lowercase hex digits (a byte of 10 gives "0a"), so
                // the 16-byte digest always yields a 32-character string.
                strMd5Str += bMd5.ToString("x2");

            }
            return strMd5Str;
        }
        #endregion

        #region  Business Mothod
        /// <summary>
        /// 判断是否存在该箱码
        /// </summary>
        /// <param name="caseNo"></param>
        /// <returns></returns>
        public bool IsExistCaseNo(string caseNo)
        {
            // Only rows whose Plnt is not 'CN90' count; the BL and PO existence checks below have
            // no such filter.
            string sql = "select top 1 1 from WmsIB where MeansOfTransID=@CaseNo and Plnt<>'CN90'";
            Hashtable hash = new Hashtable(1);
            hash.Add("@CaseNo", caseNo);
            if (_database.GetScalar(sql, hash) != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 判断是否存在该提单箱码
        /// </summary>
        /// <param name="blNumber"></param>
        /// <returns></returns>
        public bool IsExistBLNumber(string blNumber)
        {
            // Any WmsIB row with this BLNumber makes the result true.
            string sql = "select top 1 1 from WmsIB where BLNumber=@BLNumber";
            Hashtable hash = new Hashtable(1);
            hash.Add("@BLNumber", blNumber);
            if (_database.GetScalar(sql, hash) != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 是否存在该PO箱码
        /// </summary>
        /// <param name="caseNo"></param>
        /// <returns></returns>
        public bool IsExistPONumber(string poNo)
        {
            // Any WmsIB row with this PurchDoc makes the result true.
            string sql = "select top 1 1 from WmsIB where PurchDoc=@PurchDoc";
            Hashtable hash = new Hashtable(1);
            hash.Add("@PurchDoc", poNo);
            if (_database.GetScalar(sql, hash) != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 查询箱码对应的提单号
        /// </summary>
        /// <param name="caseNo"></param>
        /// <returns></returns>
        public string GetBLNumberByCaseNo(string caseNo)
        {
            // TOP 1 without ORDER BY means that, if a case appears under several BL numbers, which
            // one is returned is not defined; no match gives an empty string.
            string sql = "select top 1 BLNumber from WmsIB where MeansOfTransID=@CaseNo";
            Hashtable hash = new Hashtable(1);
            hash.Add("@CaseNo", caseNo);
            object obj = _database.GetScalar(sql, hash);
            if (obj != null)
                return obj.ToString();
            else
                return string.Empty;
        }

        /// <summary>
        /// 根据箱号判断是否已经在收货表中生成收货记录，即此箱是否已经一收过。
        /// </summary>
        /// <param name="caseNo"></param>
        /// <returns></returns>
        public bool IsReceiveByCaseNo(string caseNo)
        {
            // A single WmsGoodsReceive row for the case is enough to treat the whole case as
            // already received.
            string sql = "select top 1 1 from WmsGoodsReceive where MeansOfTransID=@CaseNo";
            Hashtable hash = new Hashtable(1);
            hash.Add("@CaseNo", caseNo);
            if (_database.GetScalar(sql, hash) != null)
                return true;
            else
                return false;
        }
        /// <summary>
        /// 进口收货，通过箱号收货
        /// </summary>
        /// <param name="caseNo"></param>
        /// <param name="userNo"></param>
        public void ReceiveByCaseNo(string caseNo, string userNo)
        {
            // The stored procedure receives the case number and the user number as string inputs;
            // nothing is returned, so a caller has to query afterwards (for example
            // IsReceiveByCaseNo) to see the outcome.
            List<StoreProcedureParameter> parameters = new List<StoreProcedureParameter>(2);
            parameters.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@MeansOfTransID", caseNo));
            parameters.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@UserNo", userNo));
            _database.ExecuteSotreProcedure("SP_ReceiveByCaseNo", parameters);
        }

        /// <summary>
        /// 通过是否是零箱来判定箱，否则为整箱
        /// </summary>
        /// <param name="caseNo"></param>
        /// <param name="partsLimit"></param>
        /// <returns></returns>
        public bool IsPartsCase(string caseNo, int partsLimit)
        {
            // COUNT returns 0 rather than no row for an unknown case, so the result is false
            // there.
            string sql = "select count(1) from WmsIB where MeansOfTransID=@CaseNo";
            Hashtable hash = new Hashtable(1);
            hash.Add("@CaseNo", caseNo);
            int c = Convert.ToInt32(_database.GetScalar(sql, hash).ToString());
            // The case counts as a parts case when it has more planned rows than partsLimit: with
            // partsLimit 1, two WmsIB rows give true and one row gives false.
            if (c > partsLimit)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 通过箱号判断是否是SDTC模式
        /// </summary>
        /// <param name="caseNo"></param>
        /// <param name="partsLimit"></param>
        /// <returns></returns>
        public bool IsSDTCCase(string caseNo)
        {
            // No ORDER BY, so when a case has several receipt rows the test uses whichever DTCMode
            // value comes back.
            string sql = "select DTCMode from WmsGoodsReceive where MeansOfTransID=@CaseNo";
            Hashtable hash = new Hashtable(1);
            hash.Add("@CaseNo", caseNo);
            object m = _database.GetScalar(sql, hash);
            if (m == null)
                return false;
            // The comparison with "SDTC" is exact and case-sensitive in C#, so a padded or
            // lower-case value counts as not SDTC.
            if (m.ToString() != "SDTC")
                return false;
            return true;
        }

        /// <summary>
        /// 是否是SDTC到达验收区关键件（通过确认号）
        /// 1、一箱中如果有SDTC到达验收区的关键件，则实际中一定是一箱只有一种关键件，
        ///    因为属于重叠件不可能有重叠的料出来关键件。
        /// 2、一箱中如果有普通关键件，必须要求只有一种料。
        /// 3、暂存区的配送可以部分扫描收货，如果扫描到最后一个料，则自动上架，有可能出现一箱存放多种料。
        ///    因为是批次收货，如果出现部分未收货,而整体箱已经存货的情况则无法处理，所以目前要求不能发生部分
        ///    收货情况
        /// </summary>
        /// <param name="caseNo"></param>
        /// <returns></returns>
        public bool IsNSBySureNo(string sureNo)
        {
            // Joins receipt, material master and SO item on Material and keeps rows whose material
            // has an empty Bin, an MRPType of 'Z6' or 'Z7', and an SO item ItCa of 'ZTAN'. LEN
            // ignores trailing spaces, so an all-space Bin counts as empty, while a NULL Bin gives
            // a NULL length and the row is excluded.
            StringBuilder strbulider = new StringBuilder(1024);
            strbulider.Append("select * from WmsGoodsReceive a, WmsMaterial b, WmsSOItem c ");
            strbulider.Append("where a.Material=b.Material and a.Material=c.Material ");
            strbulider.Append("	and Len(b.Bin)<1 ");
            strbulider.Append("	and (b.MRPType='Z6' or b.MRPType='Z7') and c.ItCa='ZTAN' ");
            strbulider.Append("	and a.SureNo=@SureNo  ");

            Hashtable hash = new Hashtable(1);
            hash.Add("@SureNo", sureNo);

            // Only the presence of a first value matters, so any matching row for the SureNo gives
            // true.
            object m = _database.GetScalar(strbulider.ToString(), hash);
            if (m == null)
                return false;
            return true;
        }

        /// <summary>
        /// 判断是否是SDTC的到达验收区关键件（通过确认号）
        /// 只有SDTC模式才需要
        /// </summary>
        /// <param name="sureNo"></param>
        /// <returns></returns>
        public bool IsSDTCBySureNo(string sureNo)
        {
            // Same rule as IsSDTCCase but keyed by SureNo; PutMaterialInStock uses it to decide
            // whether to book the whole batch under the SureNo.
            string sql = "select DTCMode from WmsGoodsReceive where SureNo=@SureNo";
            Hashtable hash = new Hashtable(1);
            hash.Add("@SureNo", sureNo);
            object m = _database.GetScalar(sql, hash);
            if (m == null)
                return false;
            if (m.ToString() != "SDTC")
                return false;
            return true;
        }

        /// <summary>
        /// 通过箱号判断是否包含急料，需要标签打印
        /// </summary>
        /// <param name="caseNo"></param>
        /// <returns></returns>
        public bool IsExistUrgentPartByCaseNo(string caseNo)
        {
            // Presence of the case in the view ViewWmsMappingSOIB is what marks it as containing
            // urgent parts.
            string sql = "select top 1 1 from ViewWmsMappingSOIB where MeansOfTransID=@CaseNo";
            Hashtable hash = new Hashtable(1);
            hash.Add("@CaseNo", caseNo);
            if (_database.GetScalar(sql, hash) != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 通过PO号判断是否包含急料，需要标签打印
        /// </summary>
        /// <param name="poNo"></param>
        /// <returns></returns>
        public bool IsExistUrgentPartByPO(string poNo)
        {
            // Same view as the case-number check, matched on PurchDoc instead.
            string sql = "select top 1 1 from ViewWmsMappingSOIB where PurchDoc=@PurchDoc";
            Hashtable hash = new Hashtable(1);
            hash.Add("@PurchDoc", poNo);
            if (_database.GetScalar(sql, hash) != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 获取箱中所有零件具有安全标签得属性
        /// </summary>
        /// <param name="caseNo"></param>
        /// <returns>零件，安全属性</returns>
        public DataTable GetPartInfoOfSecurityLabel(string caseNo)
        {
            // Returns one row per Material in the case with its MG5 value from the view; an
            // unknown case gives an empty table.
            string sql = "select Material,MG5 from ViewWmsIBMart where MeansOfTransID=@CaseNo";
            Hashtable hash = new Hashtable(1);
            hash.Add("@CaseNo", caseNo);
            return _database.GetDataTable(sql, hash);
        }

        /// <summary>
        /// 通过箱码获取一箱收货信息
        /// </summary>
        /// <param name="caseNo"></param>
        /// <returns></returns>
        public DataTable GetGoodsReceiveByCase(string caseNo)
        {
            // A fixed column set ordered by Material only, unlike GetGoodsReceiveDataByCase, which
            // returns all columns ordered by Bin then Material.
            string sql = "select MeansOfTransID, Material, GRQty, SureNo, Bin, AcGIDate, RUID from WmsGoodsReceive Where MeansOfTransID=@CaseNo order by Material";
            Hashtable hash = new Hashtable(1);
            hash.Add("@CaseNo", caseNo);
            return _database.GetDataTable(sql, hash);
        }

        /// <summary>
        /// 通过箱码获取一箱收货信息
        /// </summary>
        /// <param name="caseNo"></param>
        /// <returns></returns>
        public DataTable GetGoodsReceiveDataByCase(string caseNo)
        {
            // Ordered by Bin, then Material, so rows of one bin come together.
            string sql = "select * from WmsGoodsReceive Where MeansOfTransID=@CaseNo order by Bin, Material";
            Hashtable hash = new Hashtable(1);
            hash.Add("@CaseNo", caseNo);
            return _database.GetDataTable(sql, hash);
        }

        /// <summary>
        /// 通过PO号查询收货箱号
        /// </summary>
        /// <param name="poNo"></param>
        /// <returns></returns>
        public DataTable GetGoodsReceiveCaseByPO(string poNo)
        {
            // DISTINCT leaves one row per case even when the PO has several receipt lines in the
            // same case.
            string sql = "select distinct MeansOfTransID from WmsGoodsReceive Where PurchDoc=@PurchDoc";
            Hashtable hash = new Hashtable(1);
            hash.Add("@PurchDoc", poNo);
            return _database.GetDataTable(sql, hash);
        }

        /// <summary>
        /// 通过PO号获取对应的收货数据
        /// </summary>
        /// <param name="poNo"></param>
        /// <returns></returns>
        public DataTable GetGoodsReceiveDataByPO(string poNo)
        {
            // All receipt columns for the PO, ordered by bin and then material.
            string sql = "select * from WmsGoodsReceive where PurchDoc=@PurchDoc order by bin, material";
            Hashtable hash = new Hashtable(1);
            hash.Add("@PurchDoc", poNo);
            return _database.GetDataTable(sql, hash);
        }

        /// <summary>
        /// 通过确认号查询收货箱号
        /// </summary>
        /// <param name="caseNo"></param>
        /// <returns></returns>
        public DataTable GetGoodsReceiveCaseBySureNo(string sureNo)
        {
            // The value passed in is matched against the RUID column, not against SureNo.
            string sql = "select distinct MeansOfTransID from WmsGoodsReceive Where RUID=@SureNo";
            Hashtable hash = new Hashtable(1);
            hash.Add("@SureNo", sureNo);
            return _database.GetDataTable(sql, hash);
        }


        /// <summary>
        /// 根据SureNo得到零件号和Bin
        /// </summary>
        /// <param name="sureNo"></param>
        /// <returns></returns>
        public string[] GetMaterialNoAndBinBySureNo(string sureNo)
        {
            // No ORDER BY, so with several rows for one SureNo the pair comes from whichever row
            // is returned first.
            string sql = "select Material,Bin from WmsGoodsReceive where SureNo=@SureNo";
            Hashtable hash = new Hashtable(1);
            hash.Add("@SureNo", sureNo);
            DataTable dt = _database.GetDataTable(sql, hash);
            // Index 0 holds the material and index 1 the bin; both stay empty strings when no row
            // is found, so the array is never null.
            string[] material = new string[] { string.Empty, string.Empty };
            if (CheckDataValid(dt))
            {
                material[0] = dt.Rows[0]["Material"].ToString();
                material[1] = dt.Rows[0]["Bin"].ToString();
            }

            return material;
        }

        #endregion



        #region PDAInStock

        /// <summary>
        /// 获取货位距离
        /// </summary>
        /// <param name="locateName"></param>
        /// <returns></returns>
        public double GetLocateDistance(string locateName)
        {
            // Distance is the value that GetSysRecommandLocate uses to rank nearby free locations.
            string sql = "select locate_distance from SysLocate where locate_name=@locate_name";
            Hashtable hash = new Hashtable(1);
            hash.Add("@locate_name", locateName);
            object obj = _database.GetScalar(sql, hash);
            // An unknown location gives 0.0, so ranking then runs against distance zero rather
            // than failing.
            if (obj == null)
                return 0.0;
            return Convert.ToDouble(obj.ToString());
        }

        /// <summary>
        /// 获取推荐小空货位
        /// </summary>
        /// <param name="pLocateName"></param>
        /// <param name="skipLocates">要跳过的货位列表，可为空</param>
        /// <returns>系统推荐货位</returns>
        public string GetSysRecommandLocate(string pLocateName, string skipLocates)
        {
            // Without a reference location there is nothing to rank against, so an empty string is
            // returned.
            if (string.IsNullOrEmpty(pLocateName))
                return string.Empty;

            // An empty skip list becomes "''", which after trimming yields one parameter holding
            // an empty string, so NOT IN always has at least one entry.
            if (string.IsNullOrEmpty(skipLocates))
                skipLocates = "''";

            Hashtable hash = new Hashtable(2);
            // Each skip entry has spaces and then surrounding single quotes trimmed, so "'A01',
            // 'A02'" becomes parameters @skip0 = A01 and @skip1 = A02.
            string[] skipValues = skipLocates.Split(',');
            List<string> skipParams = new List<string>(skipValues.Length);
            for (int i = 0; i < skipValues.Length; i++)
            {
                string paramName = "@skip" + i;
                skipParams.Add(paramName);
                hash.Add(paramName, skipValues[i].Trim().Trim('\''));
            }
            // Only the generated parameter names, such as "@skip0,@skip1", are placed into the SQL
            // text; the location names themselves travel as parameter values.
            string skipList = string.Join(",", skipParams.ToArray());

            // Candidates are empty, enabled locations of type 'R' with capacity 1000 that are not
            // skipped, ranked by how close their distance is to the reference location's. Example:
            // reference distance 30, candidates at 25 and 33 give differences 5 and 3, so the one
            // at 33 wins.
            string sql = "SELECT top 1 locate_name from SysLocate where locate_type='R' and locate_empty='Y' and enabled='Y' and locate_capacity=1000 and locate_name not in(" + skipList + ") and locate_name like @pLocate order by abs(locate_distance-@distance)";
            hash.Add("@distance", GetLocateDistance(pLocateName));
            // The first pass keeps only names starting with the same first character as the
            // reference location: "B12" gives the pattern "B%".
            hash.Add("@pLocate", string.Format("{0}%", pLocateName.Substring(0, 1)));
            object obj = _database.GetScalar(sql, hash);
            if (obj == null)
            {
                // The second pass reuses the same Hashtable; the unused @pLocate entry stays in it
                // while the name-prefix restriction is dropped, so any area may be proposed.
                sql = "SELECT top 1 locate_name from SysLocate where locate_type='R' and locate_empty='Y' and enabled='Y' and locate_capacity=1000 and locate_name not in(" + skipList + ") order by abs(locate_distance-@distance)";
                obj = _database.GetScalar(sql, hash);
                // The literal "Error" is returned when neither pass finds a location, which
                // differs from the empty string returned for a missing reference.
                if (obj == null)
                    return "Error";
            }


            return obj.ToString();
        }

        /// <summary>
        /// 查询指定货位中物料的数量
        /// </summary>
        /// <param name="material">物料号</param>
        /// <param name="locateName">货位名称</param>
        /// <returns></returns>
        private int GetMaterialQtyInStock(string material, string locateName)
        {
            // Sums all SysStock rows of the material at the location; several rows for the same
            // pair are added together.
            string sql = "select sum(qty) from SysStock where material=@material and locate_id=@locate_id";
            Hashtable hash = new Hashtable(2);
            hash.Add("@material", material);
            // The location id is resolved here, outside the try below, so a location name with no
            // SysLocate row fails in that lookup and is not turned into 0.
            hash.Add("@locate_id", GetLocateIDByName(locateName));
            int ret = 0;
            try
            {
                // With no stock rows SUM gives no usable number: a null scalar converts to 0, and
                // a conversion exception is caught below, so both give 0.
                ret = Convert.ToInt32(_database.GetScalar(sql, hash));
            }
            catch
            {
                ret = 0;
            }
            return ret;
        }

        /// <summary>
        /// 检查是否是小货位
        /// </summary>
        /// <param name="locateName"></param>
        /// <returns></returns>
        public bool IsSmallLocate(string locateName)
        {
            // Only a locate_size of "S", after trimming, counts as small; an unknown location
            // gives false.
            string sql = "select locate_size from SysLocate where locate_name=@locate_name";
            Hashtable hash = new Hashtable(1);
            hash.Add("@locate_name", locateName);
            object obj = _database.GetScalar(sql, hash);
            if (obj == null)
                return false;
            return obj.ToString().Trim() == "S";
        }

        /// <summary>
        /// 获取指定货位中的物料列表
        /// </summary>
        /// <param name="locateName"></param>
        /// <returns></returns>
        private string[] GetMaterialsInLocate(string locateName)
        {
            // DISTINCT gives one entry per material regardless of how many stock rows it has at
            // the location.
            string sql = "select distinct material from SysStock where locate_id=@locate_id";
            Hashtable hash = new Hashtable(1);
            hash.Add("@locate_id", GetLocateIDByName(locateName));
            DataTable dt = _database.GetDataTable(sql, hash);
            // An empty location returns null rather than an empty array; CheckMaterialInStock
            // reads null as "free to use".
            if (!CheckDataValid(dt))
                return null;

            string[] ret = new string[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ret[i] = dt.Rows[i][0].ToString();
            }

            return ret;
        }

        /// <summary>
        /// 获取货位的ID
        /// </summary>
        /// <param name="locateName"></param>
        /// <returns></returns>
        private int GetLocateIDByName(string locateName)
        {
            // No null check here: an unknown location name fails on ToString, so callers must make
            // sure the location exists first, as CheckMaterialInStock does with IsExistsLocate.
            string sql = "select locate_id from SysLocate where locate_name=@locate_name";
            Hashtable hash = new Hashtable(1);
            hash.Add("@locate_name", locateName);
            return Convert.ToInt32(_database.GetScalar(sql, hash).ToString());
        }

        /// <summary>
        /// 判断货位是否是SDTC
        /// </summary>
        /// <param name="locateName"></param>
        /// <returns></returns>
        public bool IsSDTCLocate(string locateName)
        {
            // Only a locate_type of exactly "D" makes a location SDTC; the value is not trimmed.
            string sql = "select locate_type from SysLocate where locate_name=@locate_name";
            Hashtable hash = new Hashtable(1);
            hash.Add("@locate_name", locateName);
            object obj = _database.GetScalar(sql, hash);
            if (obj == null)
                return false;
            if (obj.ToString() == "D")
                return true;
            else
                return false;
        }

        /// <summary>
        /// 判断货位是否存在
        /// </summary>
        /// <param name="locateName"></param>
        /// <returns></returns>
        public bool IsExistsLocate(string locateName)
        {
            // True when any SysLocate row has this name.
            string sql = "select 1 from SysLocate where locate_name=@locate_name";
            Hashtable hash = new Hashtable(1);
            hash.Add("@locate_name", locateName);
            if (_database.GetScalar(sql, hash) == null)
                return false;
            else
                return true;
        }

        /// <summary>
        /// 检查货位是否可上此收货批次物料
        /// </summary>
        /// <param name="locateName"></param>
        /// <param name="sureNo"></param>
        /// <returns></returns>
        public string CheckMaterialInStock(string locateName, string sureNo)
        {
            #region 检查收货信息

            // An empty string means the location is acceptable; any other return value is a
            // message to show. The receipt is checked first, because the single-material rule
            // below compares against its first row.
            DataTable gr = GetGoodsReceiveDataBySureNo(sureNo);
            if (!CheckDataValid(gr))
                return "获取收货信息错误！";

            #endregion

            #region 检查库位信息

            // Existence has to be confirmed before GetMaterialsInLocate runs, since that method's
            // id lookup fails for unknown locations.
            if (!IsExistsLocate(locateName))
                return "货位不存在！";

            #endregion

            #region 是否可上架

            // A location with no stock accepts any receipt, whatever its type.
            string[] locateMaterials = GetMaterialsInLocate(locateName);
            if (locateMaterials == null)
                return string.Empty;//可上

            // SDTC locations ('D' type) skip the material rules and accept mixed stock.
            if (!IsSDTCLocate(locateName))
            {
                if (locateMaterials.Length > 1)
                    return "非SDTC货位，不能放多种物料！";

                // The receipt's material is taken from its first row in Bin, Material order.
                // Example: a location holding only M1 accepts a receipt for M1, rejects one for
                // M2, and a location already holding M1 and M2 is rejected before this comparison.
                if (locateMaterials[0] != gr.Rows[0]["Material"].ToString())
                    return "非SDTC货位，只能放一种物料！";
            }

            #endregion

            return string.Empty;
        }

        /// <summary>
        /// 上架
        /// </summary>
        /// <param name="locateName">货位名称</param>
        /// <param name="sureNo">收获批次号</param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public bool PutMaterialInStock(string locateName, string sureNo, string userID)
        {
            List<string> sqlList = new List<string>();
            List<Hashtable> hashList = new List<Hashtable>();
            string sql = string.Empty;
            Hashtable hash = new Hashtable();

            // Returns false when the SureNo has no receipt rows. This method does not repeat the
            // checks of CheckMaterialInStock, and an unknown location fails in the id lookup.
            DataTable gr = GetGoodsReceiveDataBySureNo(sureNo);
            if (!CheckDataValid(gr))
                return false;

            // For a normal batch only the first receipt row's material and quantity are booked.
            string material = gr.Rows[0]["Material"].ToString();
            double qty = Convert.ToDouble(gr.Rows[0]["GRQty"].ToString());

            //如果关键件库位中批次收货

            if (IsSDTCBySureNo(sureNo))
            {
                // For an SDTC batch the stock row is keyed by the SureNo instead of a material
                // number, and its quantity is the sum of all receipt rows: rows of 2, 3 and 5 give
                // 10.
                material = sureNo;
                qty = 0;
                foreach (DataRow dr in gr.Rows)
                {
                    qty += Convert.ToDouble(dr["GRQty"].ToString());
                }

            }
            // Existing stock of the same key at this location is merged: its total is added to the
            // new row, and the old rows are removed below.
            int originalQty = GetMaterialQtyInStock(material, locateName);
            if (originalQty > 0)
            {
                #region 删除物料原有库存

                // The old rows are copied into SysHtStock before they are deleted, which requires
                // SysHtStock to have the same column layout as SysStock.
                sql = "insert into SysHtStock select * from SysStock where material=@material and locate_id=@locate_id; delete from SysStock where material=@material and locate_id=@locate_id; ";
                hash.Clear();
                hash.Add("@material", material);
                hash.Add("@locate_id", GetLocateIDByName(locateName));
                sqlList.Add(sql);
                hashList.Add(hash);

                #endregion
            }
            #region 添加物料到货位

            sql = "insert into SysStock (material, date_code, qty, status, locate_id, update_userid, update_ymd, update_hms, type, carton_no) values(@material, @date_code, @qty, @status, @locate_id, @update_userid, @update_ymd, @update_hms, @type, @carton_no); ";
            sql += "update SysLocate set locate_empty='N' where locate_id=@locate_id; ";
            // A new Hashtable is created instead of clearing the old one, because the earlier
            // instance is already in hashList and clearing it would wipe the delete statement's
            // parameters.
            hash = new Hashtable();
            hash.Add("@material", material);
            hash.Add("@date_code", DateTime.Now.ToString("yyyy-MM-dd"));
            // The merged quantity goes into one row: existing 40 plus received 10 writes a single
            // row of 50.
            hash.Add("@qty", qty + originalQty);
            hash.Add("@status", "I");
            // The location is also flagged as not empty in the same statement text, so it drops
            // out of GetSysRecommandLocate's candidate list.
            hash.Add("@locate_id", GetLocateIDByName(locateName));
            hash.Add("@update_userid", userID);
            hash.Add("@update_ymd", DateTime.Now.ToString("yyyy-MM-dd"));
            hash.Add("@update_hms", DateTime.Now.ToString("HH:mm:ss"));
            hash.Add("@type", "InStock");
            hash.Add("@carton_no", sureNo);
            sqlList.Add(sql);
            hashList.Add(hash);

            #endregion
            // The archive and delete step, when present, and the insert are handed over together
            // in list order, and this method returns whatever ExecuteSQL reports.
            return _database.ExecuteSQL(sqlList, hashList);

        }


        /// <summary>
        /// 获取收货数据
        /// </summary>
        /// <param name="IBGUID"></param>
        /// <param name="type">0：全部；1：关键件；2：非关键件</param>
        /// <returns></returns>
        public DataTable GetGoodsReceiveDataByIBGUID(string IBGUID, int type)
        {
            // The clause GetWhereStringByType returns for type is concatenated straight between
            // the IBGUID condition and ORDER BY, so it must be valid SQL in that position.
            string sql = "select * from WmsGoodsReceive Where IBGUID=@IBGUID" + GetWhereStringByType(type, false) + " order by Bin, Material";
            Hashtable hash = new Hashtable(1);
            hash.Add("@IBGUID", IBGUID);
            return _database.GetDataTable(sql, hash);
        }

        /// <summary>
        /// 通过提单查询是否收货完整，同时具有一批提单所有箱验收完毕
        /// </summary>
        /// <param name="blNumber"></param>
        /// <returns>true:完全收货  false:存在未完全收货</returns>
        public bool IsReceiveAllByBLNumberNo(string blNumber)
        {
            //左连接，左边为提单计划表，右边是收货表，取出右表为空的结果。已经取消掉A07所发的取消收货和已经收货的入库计划
            string sql = "select a.MeansOfTransID from WmsIB a left join WmsGoodsReceive b on a.MeansOfTransID=b.MeansOfTransID where a.BLNumber=@CaseNo and a.Status<>'900' and a.Status<>'999' and a.Plnt<>'CN90' group by a.MeansOfTransID, b.MeansOfTransID having b.MeansOfTransID is null";
            Hashtable hash = new Hashtable(1);
            hash.Add("@CaseNo", blNumber);
            // The left join keeps planned cases of the BL (excluding Status '900' and '999' and
            // Plnt 'CN90') that have no receipt row. Any such case makes the result false: cases
            // C1 received and C2 not gives false, and a BL with no qualifying planned cases gives
            // true.
            if (_database.GetScalar(sql, hash) != null)
                return false;
            else
                return true;
        }

        /// <summary>
        /// 通过BL集合得到收货的数量
        /// </summary>
        /// <param name="blNumbers"></param>
        /// <returns>高16位为总箱数，低16位为已收货箱数</returns>
        public int GetReceiveInfoByBLNumbers(string blNumbers)
        {
            // Empty input returns 0, which decodes to zero cases and zero received.
            if (string.IsNullOrEmpty(blNumbers))
                return 0;
            // Entries are used untrimmed, and a BL listed twice is counted twice.
            List<string> blNumberList = StringValuesToList(blNumbers);

            // Because the join is on case number, each planned case forms one group: C1 counts
            // cases and C2 counts only those with a receipt. Status '999' and Plnt 'CN90' are
            // excluded, but unlike IsReceiveAllByBLNumberNo, Status '900' is still counted.
            string strSql = "select count(C1) as CaseCount,COUNT(C2) as ReceivedCount from (select a.MeansOfTransID as C1, b.MeansOfTransID as C2 from WmsIB a left join WmsGoodsReceive b on a.MeansOfTransID=b.MeansOfTransID where a.BLNumber=@BLNumbers and a.Status<>'999' and a.Plnt<>'CN90' group by a.MeansOfTransID,b.MeansOfTransID) TN";

            Hashtable hashData = new Hashtable(1);
            short caseCount = 0;
            short receivedCount = 0;
            DataRow drReceived = null;
            foreach (string blNumber in blNumberList)
            {
                // The same Hashtable is reused for each BL, so it is cleared before the next value
                // is added.
                hashData.Clear();
                hashData.Add("@BLNumbers", blNumber);
                // A null row from GetDataRow skips the BL, leaving the totals unchanged.
                drReceived = _database.GetDataRow(strSql, hashData);
                if (drReceived == null)
                {
                    continue;
                }
                else
                {
                    // Totals are kept in short and accumulate across all BL numbers in the list.
                    caseCount += Convert.ToInt16(drReceived[0].ToString());
                    receivedCount += Convert.ToInt16(drReceived[1].ToString());
                }
            }

            // The case total goes into the high 16 bits and the received total into the low 16
            // bits. Example: 12 cases with 7 received gives (12 << 16) + 7 = 786439; result >> 16
            // recovers 12 and result & 0xFFFF recovers 7.
            return (caseCount << 16) + receivedCount;
        }

        /// <summary>
        /// 进口配件中心收货发货完成
        /// </summary>
        /// <param name="blNumbers"></param>
        /// <returns></returns>
        public bool AbroadGoodsReceiveDoComplete(string blNumbers, string userNo)
        {
            // Empty input returns false without touching the database.
            if (string.IsNullOrEmpty(blNumbers))
                return false;

            List<string> blNumberList = StringValuesToList(blNumbers);
            List<string> sqlList = new List<string>(blNumberList.Count);
            List<Hashtable> hashList = new List<Hashtable>(blNumberList.Count);

            // One UPDATE per BL number sets the IsIndex flag to 'Y' and records date, time and
            // user on all its receipt rows.
            string sqlString = "update WmsGoodsReceive set IsIndex='Y',IsIndexYmd=@Ymd,IsIndexHms=@Hms,IsIndexBy=@UserNo where BLNumber=@BLNumber";
            Hashtable hashData = new Hashtable(1);
            hashData.Add("@BLNumber", string.Empty);
            // Date and time are captured once, so all BL numbers in one call get the same stamp.
            hashData.Add("@Ymd", DateTime.Now.ToString("yyyy-MM-dd"));
            hashData.Add("@Hms", DateTime.Now.ToString("HH:mm:ss"));
            hashData.Add("@UserNo", userNo);
            foreach (string blNumber in blNumberList)
            {
                sqlList.Add(sqlString);
                // Each statement gets its own copy of the template parameters, because a single
                // shared Hashtable would leave every statement with the last BL number. The copy
                // is shallow, which is enough here because the values are strings.
                Hashtable hash = hashData.Clone() as Hashtable;
                hash["@BLNumber"] = blNumber;
                hashList.Add(hash);
            }

            // All updates are handed to ExecuteSQL in one call, and its result is returned.
            return _database.ExecuteSQL(sqlList, hashList);
        }

        /// <summary>
        /// 获取进口配件中心提单中未收货的箱列表
        /// </summary>
        /// <param name="blNumbers"></param>
        /// <returns></returns>
        public DataTable AbroadGoodsReceiveGetNoReceiveList(string blNumbers)
        {
            // Empty input gives null, the same value as when no query returns a table.
            if (string.IsNullOrEmpty(blNumbers))
                return null;

            List<string> blNumberList = StringValuesToList(blNumbers);
            // Lists planned cases of the BL with no receipt row, excluding Status '900' and '999'
            // and Plnt 'CN90', with their reference and bill-of-lading fields.
            string strSql = "select a.BLNumber, a.Reference, a.BillOfLading, a.MeansOfTransID from WmsIB a left join WmsGoodsReceive b on a.MeansOfTransID=b.MeansOfTransID where a.BLNumber=@BLNumbers and a.Status<>'900' and a.Status<>'999' and a.Plnt<>'CN90' and b.MeansOfTransID is null group by a.BLNumber, a.Reference, a.BillOfLading, a.MeansOfTransID";
            Hashtable hashData = new Hashtable(1);
            DataTable tableResult = null;
            foreach (string blNumber in blNumberList)
            {
                hashData.Clear();
                hashData.Add("@BLNumbers", blNumber);
                // A null table for one BL is skipped and the remaining BL numbers are still
                // queried.
                DataTable tableTemp = _database.GetDataTable(strSql, hashData);
                if (tableTemp == null)
                {
                    continue;
                }
                else
                {
                    // The first table returned becomes the result itself, so if its query found
                    // nothing the method can return an empty table rather than null.
                    if (tableResult == null)
                    {
                        tableResult = tableTemp;
                    }
                    else
                    {
                        foreach (DataRow dr in tableTemp.Rows)
                        {
                            // Later rows are copied into the first table; this works because every
                            // table comes from the same query with the same columns.
                            tableResult.ImportRow(dr);
                        }
                    }
                }
            }

            // Result rows are grouped by BL in the order the BL numbers were listed.
            return tableResult;
        }


        /// <summary>
        /// 根据确认号判断是否已经存在确认记录
        /// </summary>
        /// <param name="sureNo"></param>
        /// <returns></returns>
        public bool IsExistSureNo(string sureNo)
        {
            // True when any receipt row carries this SureNo, whether confirmed or not.
            string sql = "select top 1 1 from WmsGoodsReceive where SureNo=@SureNo";
            Hashtable hash = new Hashtable(1);
            hash.Add("@SureNo", sureNo);
            if (_database.GetScalar(sql, hash) != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 判断该批确认零件是否已经确认过了
        /// </summary>
        /// <param name="sureNo"></param>
        /// <returns></returns>
        public bool IsHadSure(string sureNo)
        {
            // Only rows whose IsSure holds the literal '是' count as already confirmed.
            string sql = "select top 1 1 from WmsGoodsReceive where SureNo=@SureNo and IsSure='是'";
            Hashtable hash = new Hashtable(1);
            hash.Add("@SureNo", sureNo);
            if (_database.GetScalar(sql, hash) != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 判断确认零件所在的箱子是否是零散箱子
        /// </summary>
        /// <param name="sureNo"></param>
        /// <returns></returns>
        public bool IsPartsBySureNo(string sureNo)
        {
            // Uses the case of the batch's first receipt row and a limit of 1, so the result is
            // true when that case has more than one WmsIB row. A SureNo with no receipt rows fails
            // on Rows[0], so its existence should be checked first, for example with
            // IsExistSureNo.
            return IsPartsCase(GetGoodsReceiveDataBySureNo(sureNo).Rows[0]["MeansOfTransID"].ToString(), 1);
        }

        /// <summary>
        /// 根据sureNo获取收货表中数据
        /// </summary>
        /// <param name="sureNo"></param>
        /// <returns></returns>
        public DataTable GetGoodsReceiveDataBySureNo(string sureNo)
        {
            // The Bin, Material order fixes which row is "first" for CheckMaterialInStock,
            // PutMaterialInStock and IsPartsBySureNo.
            string sql = "select * from WmsGoodsReceive where SureNo=@SureNo order by bin, material";
            Hashtable hash = new Hashtable(1);
            hash.Add("@SureNo", sureNo);
            return _database.GetDataTable(sql, hash);
        }

        /// <summary>
        /// 根据收货单号获取对应的PO行号
        /// </summary>
        /// <param name="purchDoc"></param>
        /// <param name="poItem"></param>
        /// <returns></returns>
        public DataTable GetPOItemData(string purchDoc, string poItem)
        {
            // Rows matching both the PO number and the item number; no match gives an empty table.
            string sql = "select * from WmsPOItem where PurchDoc=@PurchDoc and Item=@Item";
            Hashtable hash = new Hashtable(2);
            hash.Add("@PurchDoc", purchDoc);
            hash.Add("@Item", poItem);
            return _database.GetDataTable(sql, hash);
        }

        /// <summary>
        /// 更新PO行号的GRQty
        /// </summary>
        /// <param name="purchDoc"></param>
        /// <param name="poItem"></param>
        /// <param name="grQty"></param>
        public void UpdateGRQtyOfWmsPOItem(string purchDoc, string poItem, double grQty)
        {
            // GRQty is overwritten with the given value, not added to, so the caller must pass the
            // new total.
            string sql = "update WmsPOItem set GRQty=@GRQty where PurchDoc=@PurchDoc and Item=@POItem";
            Hashtable hash = new Hashtable(3);
            hash.Add("@PurchDoc", purchDoc);
            hash.Add("@POItem", poItem);
            hash.Add("@GRQty", grQty);
            // The result of ExecuteSQL is discarded, so callers get no sign whether any row was
            // updated.
            _database.ExecuteSQL(sql, hash);

        }

        /// <summary>
        /// 查询某箱内是否存在未经过确认的零件,true为存在
        /// </summary>
        /// <param name="caseNo"></param>
        /// <returns></returns>
        public bool IsExistNoSure(string caseNo)
        {
            // Looks for rows whose IsSure holds the literal '否', the counterpart of IsHadSure's
            // '是'; any such row in the case gives true.
            string sql = "select top 1 1 from WmsGoodsReceive where MeansOfTransID=@CaseNo and IsSure='否'";
            Hashtable hash = new Hashtable(1);
            hash.Add("@CaseNo", caseNo);
            if (_database.GetScalar(sql, hash) == null)
                return false;
            else
                return true;
        }

        /// <summary>
        /// 查询零件号是否存在
        /// </summary>
        /// <param name="material"></param>
        /// <returns></returns>
        public bool IsExistMaterialNo(string material)
        {
            // True when the material exists in wmsmaterial; callers can check a scanned part
            // number with it before other lookups.
            string sql = "select 1 from wmsmaterial where Material=@material";
            Hashtable hash = new Hashtable(1);
            hash.Add("@material", material);
            if (_database.GetScalar(sql, hash) == null)
                return false;
            else
                return true;
        }

        #endregion

    }
}
