// Part of the stand-in for SQL Server (see Program.cs): what running T-SQL gives back, in the
// shape that the TDS layer sends it to the client.
using System;
using System.Collections.Generic;

namespace SqlServerStandIn
{
    public enum ColumnKind { Int, BigInt, Float, Text, Binary }

    public sealed class ResultColumn
    {
        public string Name;
        public ColumnKind Kind;
    }

    public abstract class Outcome { }

    // A result set: COLMETADATA, one ROW each, then DONE/DONEINPROC with the row count.
    public sealed class RowSet : Outcome
    {
        public List<ResultColumn> Columns = new List<ResultColumn>();
        public List<object[]> Rows = new List<object[]>();
    }

    // A statement that changed rows: DONE/DONEINPROC with DONE_COUNT, CurCmd as TDS names it
    // (0xC3 INSERT, 0xC4 DELETE, 0xC5 UPDATE).
    public sealed class RowCount : Outcome
    {
        public int Count;
        public ushort CurCmd;
    }

    // A procedure's return status: RETURNSTATUS.
    public sealed class ReturnStatus : Outcome
    {
        public int Status;
    }

    // A statement that SQL Server would refuse: ends the batch, sent as ERROR.
    public sealed class SqlError : Exception
    {
        public int Number;
        public SqlError(int number, string message) : base(message) { Number = number; }
    }
}
