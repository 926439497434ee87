/*
 * Picks the IDatabase implementation for a DatabaseType. SQLServer, the enum's only member, gives
 * a SqlServerDatabase over connString, and any other value, such as a cast out-of-range integer,
 * throws NotSupportedException.
 */
using System;
using DataAccessLayer;

namespace DbCommon
{
    /// <summary>
    /// 按数据库类型创建数据库访问对象
    /// </summary>
    public class DatabaseFactory
    {
        public enum DatabaseType
        {
            SQLServer
        }

        public static IDatabase CreateDataBase(DatabaseType type, string connString)
        {
            switch (type)
            {
                case DatabaseType.SQLServer:
                    return new SqlServerDatabase(connString);
                default:
                    throw new NotSupportedException(type.ToString());
            }
        }
    }
}
