/*
 * Implements IDatabase with Microsoft.Data.SqlClient and keeps only the connection string between
 * calls. Each public method gets a freshly opened connection from Open and builds its command in
 * CreateCommand; using blocks dispose both before the method returns. The convenience overloads
 * pass null parameters on to the parameterized ones. The two batch overloads run every statement
 * on one connection under one transaction. Insert and Update generate their SQL from the Hashtable
 * keys and pass the same Hashtable on as the parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Microsoft.Data.SqlClient;

namespace DataAccessLayer
{
    /// <summary>
    /// SQL Server 数据库访问，每次操作打开连接（连接池），操作完成后关闭
    /// </summary>
    public class SqlServerDatabase : IDatabase
    {
        private string _connString;

        public SqlServerDatabase(string connString)
        {
            _connString = connString;
        }

        /// <summary>
        /// The returned connection is already open, and the caller owns it; every caller here
        /// disposes it with using.
        /// </summary>
        private SqlConnection Open()
        {
            SqlConnection connection = new SqlConnection(_connString);
            connection.Open();
            return connection;
        }

        private SqlCommand CreateCommand(SqlConnection connection, string sql, Hashtable parameters, SqlTransaction transaction)
        {
            SqlCommand cmd = new SqlCommand(sql, connection, transaction);
            if (parameters != null)
            {
                foreach (DictionaryEntry entry in parameters)
                {
                    string name = entry.Key.ToString();
                    if (!name.StartsWith("@"))
                        name = "@" + name;
                    cmd.Parameters.AddWithValue(name, entry.Value ?? DBNull.Value);
                }
            }
            return cmd;
        }

        public DataTable GetDataTable(string sql)
        {
            return GetDataTable(sql, null);
        }

        public DataTable GetDataTable(string sql, Hashtable parameters)
        {
            using (SqlConnection connection = Open())
            using (SqlCommand cmd = CreateCommand(connection, sql, parameters, null))
            using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
            {
                DataTable table = new DataTable();
                adapter.Fill(table);
                return table;
            }
        }

        public object GetScalar(string sql)
        {
            return GetScalar(sql, null);
        }

        public object GetScalar(string sql, Hashtable parameters)
        {
            using (SqlConnection connection = Open())
            using (SqlCommand cmd = CreateCommand(connection, sql, parameters, null))
            {
                // ExecuteScalar gives null when there are no rows and DBNull.Value when the first
                // column holds SQL NULL, so callers must handle both.
                return cmd.ExecuteScalar();
            }
        }

        public DataRow GetDataRow(string sql, Hashtable parameters)
        {
            // The whole result is read, but only the first row is returned, still attached to its
            // table. No rows gives null.
            DataTable table = GetDataTable(sql, parameters);
            if (table.Rows.Count < 1)
                return null;
            return table.Rows[0];
        }

        public int ExecuteSQL(string sql)
        {
            return ExecuteSQL(sql, null);
        }

        public int ExecuteSQL(string sql, Hashtable parameters)
        {
            using (SqlConnection connection = Open())
            using (SqlCommand cmd = CreateCommand(connection, sql, parameters, null))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Either all statements commit together, or the first exception makes Rollback undo the
        /// earlier ones and the method returns false without rethrowing. An empty sqlList commits
        /// an empty transaction and returns true.
        /// </summary>
        public bool ExecuteSQL(List<string> sqlList, List<Hashtable> parameterList)
        {
            using (SqlConnection connection = Open())
            {
                SqlTransaction transaction = connection.BeginTransaction();
                try
                {
                    for (int i = 0; i < sqlList.Count; i++)
                    {
                        // parameterList may be null or shorter than sqlList. With three statements
                        // and one Hashtable, only the first statement gets parameters.
                        Hashtable parameters = parameterList != null && i < parameterList.Count ? parameterList[i] : null;
                        using (SqlCommand cmd = CreateCommand(connection, sqlList[i], parameters, transaction))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                    return true;
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    return false;
                }
            }
        }

        public bool ExecuteSQL(ArrayList sqlList)
        {
            List<string> list = new List<string>();
            // Each item goes through ToString, so the list must hold no null item; the batch then
            // runs without parameters.
            foreach (object sql in sqlList)
                list.Add(sql.ToString());
            return ExecuteSQL(list, null);
        }

        /// <summary>
        /// Returns the row count from ExecuteNonQuery, not the procedure's RETURN value. A null
        /// parameters list throws when the loop reads it.
        /// </summary>
        public int ExecuteSotreProcedure(string procedureName, List<StoreProcedureParameter> parameters)
        {
            using (SqlConnection connection = Open())
            using (SqlCommand cmd = new SqlCommand(procedureName, connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                foreach (StoreProcedureParameter p in parameters)
                {
                    SqlParameter sp = cmd.Parameters.Add(new SqlParameter(p.Name, p.Value ?? DBNull.Value));
                    sp.DbType = p.DbType;
                    sp.Direction = p.Direction;
                }
                return cmd.ExecuteNonQuery();
            }
        }

        public bool Insert(string tableName, Hashtable values)
        {
            StringBuilder columns = new StringBuilder();
            StringBuilder names = new StringBuilder();
            foreach (DictionaryEntry entry in values)
            {
                if (columns.Length > 0)
                {
                    columns.Append(",");
                    names.Append(",");
                }
                columns.Append("[" + entry.Key + "]");
                names.Append("@" + entry.Key);
            }
            return ExecuteSQL("insert into [" + tableName + "] (" + columns + ") values (" + names + ")", values) > 0;
        }

        public bool Update(string tableName, Hashtable values, string where)
        {
            StringBuilder sets = new StringBuilder();
            foreach (DictionaryEntry entry in values)
            {
                if (sets.Length > 0)
                    sets.Append(",");
                sets.Append("[" + entry.Key + "]=@" + entry.Key);
            }
            // where is appended as it is after one space, so it must carry the WHERE keyword
            // itself. @Id in "where Id=@Id" is bound only if Id is a key in values, and then [Id]
            // is also set. An empty where updates every row.
            return ExecuteSQL("update [" + tableName + "] set " + sets + " " + where, values) > 0;
        }

        // 每次操作后连接已关闭（回到连接池），这里没有需要释放的连接
        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }
}
