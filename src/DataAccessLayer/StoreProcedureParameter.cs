/*
 * Carries one stored-procedure argument; SqlServerDatabase.ExecuteSotreProcedure copies Name,
 * Value (null sent as DBNull), DbType and Direction into a SqlParameter.
 */
using System.Data;

namespace DataAccessLayer
{
    /// <summary>
    /// 存储过程参数
    /// </summary>
    public class StoreProcedureParameter
    {
        public DbType DbType;
        public ParameterDirection Direction;
        public string Name;
        public object Value;

        public StoreProcedureParameter(DbType dbType, ParameterDirection direction, string name, object value)
        {
            DbType = dbType;
            Direction = direction;
            Name = name;
            Value = value;
        }
    }
}
