// Stand-in for SQL Server, which cannot be had on this machine: a console program that answers the
// TDS protocol as far as Microsoft.Data.SqlClient uses it (Tds.cs) and runs the T-SQL it receives on
// SQLite (Engine.cs). Usage: SqlServer <database file> [script.sql ...] [--port N]
// The scripts (schema, data) run on the file first; then it listens on 127.0.0.1 until killed.
using System;
using System.Collections.Generic;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dbFile = null;
            List<string> scripts = new List<string>();
            int port = 1433;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                    port = int.Parse(args[++i]);
                else if (dbFile == null)
                    dbFile = args[i];
                else
                    scripts.Add(args[i]);
            }
            if (dbFile == null)
            {
                Console.Error.WriteLine("usage: SqlServer <database file> [script.sql ...] [--port N]");
                return 2;
            }
            TdsServer server = new TdsServer(dbFile, scripts, port);
            try
            {
                server.Start();
            }
            catch (SqlError e)
            {
                Console.Error.WriteLine("script failed: " + e.Message);
                return 1;
            }
            Console.WriteLine("listening on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
