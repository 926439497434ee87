// Part of the stand-in for SQL Server (see Program.cs): the T-SQL half. Batches are parsed with
// ScriptDom; this class walks their control flow (DECLARE, SET, SELECT @v =, IF/ELSE, BEGIN..END,
// RETURN, EXEC, CREATE PROCEDURE/VIEW/TABLE) and runs each plain statement on SQLite after
// Rewriter has turned it into SQLite's dialect, with parameters and variables bound by name.
// Procedures are kept as text in the table _tsql_procs of the database file.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    // A variable (or procedure parameter) and its declared type; Type is null for client parameters.
    sealed class Var
    {
        public object Value;
        public DataTypeReference Type;
    }

    // The variables of one batch or procedure call, and how its statement list is being left.
    sealed class Frame
    {
        public Dictionary<string, Var> Vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
        public string Text;
        public bool Returned;
        public int ReturnValue;
    }

    public sealed class Engine : IDisposable
    {
        static readonly ConcurrentDictionary<string, TSqlScript> Parsed = new ConcurrentDictionary<string, TSqlScript>();
        readonly SqliteConnection db;
        int tranCount;

        public Engine(string dbFile)
        {
            db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dbFile, Pooling = false, DefaultTimeout = 30 }.ToString());
            db.Open();
            db.CreateFunction<object, object, object>("tsql_add", Add);
            db.CreateFunction<object, object, object, object>("tsql_str", Str);
            db.CreateFunction<object, string, object>("tsql_cast", Cast);
            Sql("PRAGMA journal_mode=WAL; PRAGMA busy_timeout=30000; " +
                "CREATE TABLE IF NOT EXISTS _tsql_procs(name TEXT PRIMARY KEY COLLATE NOCASE, body TEXT)");
        }

        public bool InTransaction { get { return tranCount > 0; } }

        public void BeginTransaction()
        {
            if (tranCount == 0) Sql("BEGIN IMMEDIATE");
            tranCount++;
        }

        public void Commit()
        {
            if (tranCount == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (--tranCount == 0) Sql("COMMIT");
        }

        /// <summary>
        /// With no open transaction this returns quietly, unlike SQL Server, where ROLLBACK
        /// TRANSACTION without BEGIN TRANSACTION raises error 3903.
        /// </summary>
        public void Rollback()
        {
            if (tranCount == 0) return;
            tranCount = 0;
            Sql("ROLLBACK");
        }

        public void Dispose()
        {
            try { Rollback(); } catch (Exception) { }
            db.Dispose();
        }

        public void RunScript(string script)
        {
            Checked(() =>
            {
                foreach (TSqlBatch batch in Parse(script).Batches)
                    RunList(batch.Statements, new Frame { Text = script }, new List<Outcome>());
                return 0;
            });
        }

        public List<Outcome> Execute(string sql, IList<KeyValuePair<string, object>> parameters)
        {
            Frame f = new Frame { Text = sql };
            if (parameters != null)
                foreach (KeyValuePair<string, object> p in parameters)
                    f.Vars[p.Key.StartsWith("@") ? p.Key : "@" + p.Key] = new Var { Value = ToDb(p.Value) };
            List<Outcome> outs = new List<Outcome>();
            return Checked(() =>
            {
                foreach (TSqlBatch batch in Parse(sql).Batches)
                {
                    f.Returned = false;
                    RunList(batch.Statements, f, outs);
                }
                return outs;
            });
        }

        public List<Outcome> ExecuteProcedure(string name, IList<KeyValuePair<string, object>> parameters)
        {
            List<KeyValuePair<string, object>> args = new List<KeyValuePair<string, object>>();
            if (parameters != null)
                foreach (KeyValuePair<string, object> p in parameters)
                    args.Add(new KeyValuePair<string, object>(string.IsNullOrEmpty(p.Key) ? null : (p.Key.StartsWith("@") ? p.Key : "@" + p.Key), ToDb(p.Value)));
            List<Outcome> outs = new List<Outcome>();
            // Only the part after the last dot is kept, so schema-qualified names fall into one
            // name space. In SQL Server, dbo.p and s.p are different procedures.
            name = name.Substring(name.LastIndexOf('.') + 1).Trim('[', ']');
            return Checked(() => { Call(name, args, outs); return outs; });
        }

        // ---- statements ----

        void RunList(IList<TSqlStatement> list, Frame f, List<Outcome> o)
        {
            foreach (TSqlStatement st in list)
            {
                Run(st, f, o);
                if (f.Returned) return;
            }
        }

        void Run(TSqlStatement st, Frame f, List<Outcome> o)
        {
            switch (st)
            {
                case DeclareVariableStatement d:
                    foreach (DeclareVariableElement e in d.Declarations)
                    {
                        Var v = new Var { Type = e.DataType };
                        if (e.Value != null) v.Value = Coerce(Eval(e.Value, f), v.Type);
                        f.Vars[e.VariableName.Value] = v;
                    }
                    break;
                case SetVariableStatement s:
                    {
                        Var v = Variable(f, s.Variable.Name);
                        v.Value = Coerce(Eval(s.Expression, f), v.Type);
                    }
                    break;
                case SelectStatement s:
                    RunSelect(s, f, o);
                    break;
                case InsertStatement _:
                case UpdateStatement _:
                case DeleteStatement _:
                    {
                        Rewriter rw = new Rewriter(this, f);
                        string sql = rw.Statement(st);
                        int n = Command(sql, rw, f).ExecuteNonQuery();
                        o.Add(new RowCount { Count = n, CurCmd = (ushort)(st is InsertStatement ? 0xC3 : st is DeleteStatement ? 0xC4 : 0xC5) });
                    }
                    break;
                case IfStatement s:
                    if (Cond(s.Predicate, f)) Run(s.ThenStatement, f, o);
                    else if (s.ElseStatement != null) Run(s.ElseStatement, f, o);
                    break;
                case BeginEndBlockStatement s:
                    RunList(s.StatementList.Statements, f, o);
                    break;
                case ReturnStatement s:
                    f.ReturnValue = s.Expression == null ? 0 : Convert.ToInt32(Coerce(Eval(s.Expression, f), null) ?? 0L);
                    f.Returned = true;
                    break;
                case ExecuteStatement s:
                    Exec(s, f, o);
                    break;
                // This stub accepts CREATE PROCEDURE and CREATE VIEW anywhere in a batch. SQL
                // Server requires each to be the first statement of its batch and otherwise raises
                // error 111.
                case CreateProcedureStatement s:
                    {
                        // Kept as its text in _tsql_procs; EXEC parses and runs it.
                        string text = f.Text.Substring(s.StartOffset, s.FragmentLength);
                        if (ProcText(s.ProcedureReference.Name.BaseIdentifier.Value) != null)
                            throw new SqlError(2714, "There is already an object named '" + s.ProcedureReference.Name.BaseIdentifier.Value + "' in the database.");
                        SqliteCommand c = Command("INSERT INTO _tsql_procs(name, body) VALUES (@n, @b)", null, f);
                        c.Parameters.AddWithValue("@n", s.ProcedureReference.Name.BaseIdentifier.Value);
                        c.Parameters.AddWithValue("@b", text);
                        c.ExecuteNonQuery();
                    }
                    break;
                case CreateViewStatement _:
                case CreateTableStatement _:
                    {
                        Rewriter rw = new Rewriter(this, f);
                        Command(rw.Statement(st), rw, f).ExecuteNonQuery();
                    }
                    break;
                // Any other statement kind, such as WHILE, DROP, ALTER, TRUNCATE or BEGIN
                // TRANSACTION, fails here with 40000, where SQL Server would run it.
                default:
                    throw new SqlError(40000, "Statement not supported by this server: " + st.GetType().Name);
            }
        }

        void RunSelect(SelectStatement s, Frame f, List<Outcome> o)
        {
            Rewriter rw = new Rewriter(this, f);
            string sql = rw.Statement(s);
            using (SqliteDataReader r = Command(sql, rw, f).ExecuteReader())
            {
                if (rw.Assigned.Count > 0)
                {
                    while (r.Read())
                    {
                        for (int i = 0; i < rw.Assigned.Count; i++)
                        {
                            Var v = Variable(f, rw.Assigned[i]);
                            v.Value = Coerce(r.IsDBNull(i) ? null : r.GetValue(i), v.Type);
                        }
                    }
                    return;
                }
                RowSet rs = new RowSet();
                string[] decl = new string[r.FieldCount];
                for (int i = 0; i < r.FieldCount; i++)
                {
                    rs.Columns.Add(new ResultColumn { Name = r.GetName(i) });
                    decl[i] = (rw.Hints != null && rw.Hints[i] != null ? rw.Hints[i] : r.GetDataTypeName(i)).ToLowerInvariant();
                }
                while (r.Read())
                {
                    object[] row = new object[r.FieldCount];
                    for (int i = 0; i < row.Length; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                    rs.Rows.Add(row);
                }
                for (int i = 0; i < rs.Columns.Count; i++) rs.Columns[i].Kind = Kind(rs.Rows, i, decl[i]);
                o.Add(rs);
            }
        }

        // The kind of a result column from its values, or from its declared type when all are NULL.
        static ColumnKind Kind(List<object[]> rows, int i, string decl)
        {
            // SQL Server keeps each result column's declared type. Here the kind follows the
            // values returned, so a decimal column holding 2 and 3 comes back as Int, and one
            // holding 2.5 as Float.
            bool any = false, ints = true, longs = true, nums = true, blobs = true;
            foreach (object[] row in rows)
            {
                object v = row[i];
                if (v == null) continue;
                any = true;
                ints &= v is long l && l >= int.MinValue && l <= int.MaxValue;
                longs &= v is long;
                nums &= v is long || v is double;
                blobs &= v is byte[];
            }
            ColumnKind k;
            if (!any)
                k = decl.Contains("bigint") ? ColumnKind.BigInt : decl.Contains("int") ? ColumnKind.Int
                    : decl.Contains("float") || decl.Contains("real") ? ColumnKind.Float : decl.Contains("binary") ? ColumnKind.Binary : ColumnKind.Text;
            else k = ints ? ColumnKind.Int : longs ? ColumnKind.BigInt : nums ? ColumnKind.Float : blobs ? ColumnKind.Binary : ColumnKind.Text;
            foreach (object[] row in rows)
            {
                object v = row[i];
                if (v == null) continue;
                switch (k)
                {
                    case ColumnKind.Int: row[i] = (int)(long)v; break;
                    case ColumnKind.Float: row[i] = Convert.ToDouble(v, CultureInfo.InvariantCulture); break;
                    case ColumnKind.Text: row[i] = Text(v); break;
                }
            }
            return k;
        }

        void Exec(ExecuteStatement s, Frame f, List<Outcome> o)
        {
            ExecutableProcedureReference pr = s.ExecuteSpecification.ExecutableEntity as ExecutableProcedureReference;
            // EXEC of a string, as in EXEC(@sql), or of a procedure named by a variable fails here
            // with 40000, while SQL Server runs both.
            if (pr == null || pr.ProcedureReference.ProcedureReference == null)
                throw new SqlError(40000, "Only EXEC of a stored procedure by name is supported.");
            List<KeyValuePair<string, object>> args = new List<KeyValuePair<string, object>>();
            foreach (ExecuteParameter p in pr.Parameters)
                args.Add(new KeyValuePair<string, object>(p.Variable == null ? null : p.Variable.Name, Eval(p.ParameterValue, f)));
            Call(pr.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value, args, o);
        }

        // Runs a stored procedure: arguments by name ("@x") or, with a null name, by position.
        void Call(string name, List<KeyValuePair<string, object>> args, List<Outcome> o)
        {
            string text = ProcText(name);
            if (text == null) throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
            CreateProcedureStatement proc = (CreateProcedureStatement)Parse(text).Batches[0].Statements[0];
            // Only positional arguments are counted here. A named argument that matches no
            // parameter is ignored, whereas SQL Server rejects it with error 8145.
            if (args.Count(a => a.Key == null) > proc.Parameters.Count)
                throw new SqlError(8144, "Procedure or function " + name + " has too many arguments specified.");
            Frame pf = new Frame { Text = text };
            for (int i = 0; i < proc.Parameters.Count; i++)
            {
                ProcedureParameter pp = proc.Parameters[i];
                string pn = pp.VariableName.Value;
                int k = args.FindIndex(a => string.Equals(a.Key, pn, StringComparison.OrdinalIgnoreCase));
                if (k < 0 && i < args.Count && args[i].Key == null) k = i;
                if (k < 0 && pp.Value == null)
                    throw new SqlError(201, "Procedure or function '" + name + "' expects parameter '" + pn + "', which was not supplied.");
                pf.Vars[pn] = new Var { Type = pp.DataType, Value = Coerce(k >= 0 ? args[k].Value : Eval(pp.Value, pf), pp.DataType) };
            }
            RunList(proc.StatementList.Statements, pf, o);
            o.Add(new ReturnStatus { Status = pf.ReturnValue });
        }

        string ProcText(string name)
        {
            SqliteCommand c = db.CreateCommand();
            c.CommandText = "SELECT body FROM _tsql_procs WHERE name = @n";
            c.Parameters.AddWithValue("@n", name);
            return c.ExecuteScalar() as string;
        }

        // ---- evaluation ----

        object Eval(ScalarExpression e, Frame f)
        {
            switch (e)
            {
                case null: return null;
                case NullLiteral _: return null;
                case StringLiteral s: return s.Value;
                case IntegerLiteral i: return long.Parse(i.Value, CultureInfo.InvariantCulture);
                case VariableReference v: return Variable(f, v.Name).Value;
            }
            Rewriter rw = new Rewriter(this, f);
            string sql = "SELECT " + rw.Expr(e);
            object r = Command(sql, rw, f).ExecuteScalar();
            return r is DBNull ? null : r;
        }

        bool Cond(BooleanExpression b, Frame f)
        {
            Rewriter rw = new Rewriter(this, f);
            string sql = "SELECT CASE WHEN " + rw.Bool(b) + " THEN 1 ELSE 0 END";
            return Convert.ToInt64(Command(sql, rw, f).ExecuteScalar()) == 1;
        }

        internal static Var Variable(Frame f, string name)
        {
            if (!f.Vars.TryGetValue(name, out Var v)) throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".");
            return v;
        }

        // ---- SQLite plumbing ----

        internal SqliteCommand Command(string sql, Rewriter rw, Frame f)
        {
            SqliteCommand c = db.CreateCommand();
            c.CommandText = sql;
            if (rw != null)
                foreach (string name in rw.Used)
                    c.Parameters.AddWithValue(Rewriter.ParamName(name), Variable(f, name).Value ?? DBNull.Value);
            return c;
        }

        void Sql(string sql)
        {
            SqliteCommand c = db.CreateCommand();
            c.CommandText = sql;
            Checked(() => c.ExecuteNonQuery());
        }

        // A table's columns: name, declared type, primary key flag ("INTEGER" and "1" mark the identity column).
        internal List<string[]> Columns(string table)
        {
            List<string[]> cols = new List<string[]>();
            SqliteCommand c = db.CreateCommand();
            c.CommandText = "SELECT name, type, pk FROM pragma_table_info(@t)";
            c.Parameters.AddWithValue("@t", table);
            using (SqliteDataReader r = c.ExecuteReader())
                while (r.Read()) cols.Add(new[] { r.GetString(0), r.GetString(1), r.GetInt64(2).ToString(CultureInfo.InvariantCulture) });
            if (cols.Count == 0) throw new SqlError(208, "Invalid object name '" + table + "'.");
            return cols;
        }

        static TSqlScript Parse(string sql)
        {
            if (Parsed.TryGetValue(sql, out TSqlScript s)) return s;
            TSql160Parser parser = new TSql160Parser(true);
            TSqlFragment fr = parser.Parse(new StringReader(sql), out IList<ParseError> errors);
            if (errors.Count > 0) throw new SqlError(102, errors[0].Message + " (line " + errors[0].Line + ")");
            s = (TSqlScript)fr;
            if (Parsed.Count < 10000) Parsed[sql] = s;
            return s;
        }

        internal static T Checked<T>(Func<T> run)
        {
            try { return run(); }
            catch (SqliteException e)
            {
                string m = e.Message;
                int i = m.IndexOf("'", StringComparison.Ordinal);
                // Only the error number is translated, and the message keeps SQLite's wording. A
                // missing column, for example, reports 207 with SQLite's text rather than SQL
                // Server's "Invalid column name".
                if (m.StartsWith("SQLite Error", StringComparison.Ordinal) && i > 0 && m.EndsWith("'.")) m = m.Substring(i + 1, m.Length - i - 3);
                int n = m.Contains("no such table") || m.Contains("no such view") ? 208 : m.Contains("no such column") ? 207
                    : m.Contains("syntax error") ? 102 : m.Contains("UNIQUE constraint") ? 2627 : m.Contains("NOT NULL constraint") ? 515
                    : m.Contains("values for") || m.Contains("values were supplied") ? 213 : m.Contains("no such function") ? 195 : 50000;
                throw new SqlError(n, m);
            }
        }

        // ---- values ----

        static object ToDb(object v)
        {
            switch (v)
            {
                case null: return null;
                case DBNull _: return null;
                case bool b: return b ? 1L : 0L;
                case int i: return (long)i;
                case short s: return (long)s;
                case byte b: return (long)b;
                case long l: return l;
                case float x: return (double)x;
                // Decimal becomes double, which keeps about 15 to 17 significant digits, unlike
                // SQL Server's exact decimal arithmetic.
                case decimal m: return (double)m;
                case DateTime d: return d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                case Guid g: return g.ToString().ToUpperInvariant();
                default: return v;
            }
        }

        static string Text(object v)
        {
            switch (v)
            {
                case double d: return d.ToString(CultureInfo.InvariantCulture);
                case long l: return l.ToString(CultureInfo.InvariantCulture);
                case byte[] b: return Convert.ToHexString(b);
                default: return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }

        // Converts a string to a number as SQL Server does for arithmetic with a string operand.
        static object Number(object v, string type)
        {
            if (!(v is string s)) return v;
            s = s.Trim();
            if (s.Length == 0) return 0L;
            if (long.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long l)) return l;
            if (type != "int" && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return d;
            throw new SqlError(245, "Conversion failed when converting the varchar value '" + s + "' to data type " + type + ".");
        }

        // CAST to int / float / bit as SQL Server does it: '' is 0, other text must be a number.
        static object Cast(object v, string kind)
        {
            if (v == null) return null;
            v = Number(v, kind == "float" ? "float" : "int");
            if (kind == "float") return Convert.ToDouble(v, CultureInfo.InvariantCulture);
            long l = v is double d ? (long)Math.Truncate(d) : (long)v;
            return kind == "bit" ? (l != 0 ? 1L : 0L) : l;
        }

        // A value as a variable of the given declared type holds it.
        internal static object Coerce(object v, DataTypeReference t)
        {
            if (v == null || !(t is SqlDataTypeReference st)) return v;
            string kind = Rewriter.Kind(st.SqlDataTypeOption);
            if (st.SqlDataTypeOption == SqlDataTypeOption.Bit) kind = "bit";
            if (kind == "int" || kind == "bigint" || kind == "float" || kind == "bit") return Cast(v, kind);
            return Rewriter.IsText(st.SqlDataTypeOption) ? Str(v, null, Rewriter.Length(st)) : v;
        }

        // SQL Server's + : concatenation when both sides are strings, else arithmetic.
        static object Add(object a, object b)
        {
            if (a == null || b == null) return null;
            if (a is string sa && b is string sb) return sa + sb;
            a = Number(a, b is double ? "float" : "int");
            b = Number(b, a is double ? "float" : "int");
            if (a is long x && b is long y) return x + y;
            return Convert.ToDouble(a, CultureInfo.InvariantCulture) + Convert.ToDouble(b, CultureInfo.InvariantCulture);
        }

        // CONVERT/CAST to a character type: date styles 112 (yyyyMMdd) and 120 (yyyy-MM-dd HH:mm:ss), then truncation to n.
        static object Str(object v, object style, object n)
        {
            if (v == null) return null;
            string s = Text(v);
            if (style != null && s.Length >= 10 && s[4] == '-' && s[7] == '-'
                && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d))
            {
                int st = Convert.ToInt32(style, CultureInfo.InvariantCulture);
                // Only styles 112 and 120 are applied. Any other style, or none, leaves the date
                // text as stored, while SQL Server formats by the given style and by default as
                // "mon dd yyyy hh:miAM".
                if (st == 112) s = d.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                if (st == 120) s = d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            int len = n == null ? int.MaxValue : Convert.ToInt32(n, CultureInfo.InvariantCulture);
            return s.Length > len ? s.Substring(0, len) : s;
        }
    }
}
