using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Microsoft.Data.SqlClient;
using SqlServerStandIn;
using Xunit;

namespace PDAService.Tests
{
    // Starts the SQL Server stand-in (stubs/SqlServer) on 127.0.0.1:1433, as ObjectSetting.ini
    // names it, on a fresh database loaded with db/garravik_wms.sql and the tests' data (Data/*.sql).
    public class Database : IDisposable
    {
        private TdsServer _server;

        public Database()
        {
            string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", ".."));
            string file = Path.Combine(Path.GetTempPath(), "garravik_wms_test_" + Guid.NewGuid().ToString("N") + ".db");
            List<string> scripts = new List<string>();
            scripts.Add(Path.Combine(root, "db", "garravik_wms.sql"));
            string[] data = Directory.GetFiles(Path.Combine(root, "tests", "Data"), "*.sql");
            Array.Sort(data, StringComparer.Ordinal);
            scripts.AddRange(data);
            _server = new TdsServer(file, scripts);
            _server.Start();
        }

        public void Dispose()
        {
            _server.Stop();
        }

        // Reads the database's state as the tests check it, on the service's own connection string.
        public static DataTable Query(string sql)
        {
            string conn = Utility.DESEncrypt.DesDecrypt(Utility.IniFileReader.ReadKey(com.garravik.PDAService.INI_FILE_NAME, "DBConnStrings", "MSSql"));
            using (SqlDataAdapter adapter = new SqlDataAdapter(sql, conn))
            {
                DataTable table = new DataTable();
                adapter.Fill(table);
                return table;
            }
        }
    }

    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<Database>
    {
    }
}
