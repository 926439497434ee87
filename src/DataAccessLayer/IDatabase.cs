/*
 * Declares the data-access contract the rest of the program works against: queries that return a
 * DataTable, one DataRow or a scalar, statements with named parameters passed in a Hashtable,
 * multi-statement batches that report success as a bool, stored-procedure calls, and Insert/Update
 * built from a column-to-value table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace DataAccessLayer
{
    /// <summary>
    /// 数据库访问接口
    /// </summary>
    public interface IDatabase : IDisposable
    {
        DataTable GetDataTable(string sql);
        DataTable GetDataTable(string sql, Hashtable parameters);
        object GetScalar(string sql);
        object GetScalar(string sql, Hashtable parameters);
        DataRow GetDataRow(string sql, Hashtable parameters);
        int ExecuteSQL(string sql);
        int ExecuteSQL(string sql, Hashtable parameters);
        bool ExecuteSQL(List<string> sqlList, List<Hashtable> parameterList);
        bool ExecuteSQL(ArrayList sqlList);
        int ExecuteSotreProcedure(string procedureName, List<StoreProcedureParameter> parameters);
        bool Insert(string tableName, Hashtable values);
        bool Update(string tableName, Hashtable values, string where);
        void Close();
    }
}
