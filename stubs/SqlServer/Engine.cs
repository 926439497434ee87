// Part of the stand-in for SQL Server (see Program.cs): the T-SQL half. Batches are parsed with
// ScriptDom; this class walks their control flow (DECLARE, SET, SELECT @v =, IF, WHILE, BEGIN..END,
// RETURN, EXEC, CREATE PROCEDURE/VIEW/TABLE) and runs each plain statement on SQLite after
// Rewriter has turned it into SQLite's dialect, with parameters and variables bound by name.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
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
        public bool Returned, Break, Continue;
        public int ReturnValue;
        public long RowCount;
    }

    public sealed class Engine : IDisposable
    {
        static readonly ConcurrentDictionary<string, TSqlScript> Parsed = new ConcurrentDictionary<string, TSqlScript>();
        readonly SqliteConnection db;
        int tranCount;
        bool noCount;

        public Engine(string dbFile)
        {
            db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dbFile, Pooling = false, DefaultTimeout = 30 }.ToString());
            db.Open();
            db.CreateFunction<object, object, object>("tsql_add", Add);
            db.CreateFunction<object, object, object, object>("tsql_str", Str);
            db.CreateFunction<object, object>("tsql_num", v => v is string s && s.Trim().Length == 0 ? 0L : v);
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
            name = name.Substring(name.LastIndexOf('.') + 1).Trim('[', ']');
            return Checked(() => { Call(name, args, null, outs); return outs; });
        }

        // ---- statements ----

        void RunList(IList<TSqlStatement> list, Frame f, List<Outcome> o)
        {
            foreach (TSqlStatement st in list)
            {
                Run(st, f, o);
                if (f.Returned || f.Break || f.Continue) return;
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
                        f.RowCount = n;
                        if (!noCount)
                            o.Add(new RowCount { Count = n, CurCmd = (ushort)(st is InsertStatement ? 0xC3 : st is DeleteStatement ? 0xC4 : 0xC5) });
                    }
                    break;
                case IfStatement s:
                    if (Cond(s.Predicate, f)) Run(s.ThenStatement, f, o);
                    else if (s.ElseStatement != null) Run(s.ElseStatement, f, o);
                    break;
                case WhileStatement s:
                    while (Cond(s.Predicate, f))
                    {
                        Run(s.Statement, f, o);
                        f.Continue = false;
                        if (f.Break) { f.Break = false; break; }
                        if (f.Returned) break;
                    }
                    break;
                case BreakStatement _:
                    f.Break = true;
                    break;
                case ContinueStatement _:
                    f.Continue = true;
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
                case ProcedureStatementBody s:
                    {
                        string text = f.Text.Substring(s.StartOffset, s.FragmentLength);
                        if (s is CreateProcedureStatement && ProcText(s.ProcedureReference.Name.BaseIdentifier.Value) != null)
                            throw new SqlError(2714, "There is already an object named '" + s.ProcedureReference.Name.BaseIdentifier.Value + "' in the database.");
                        SqliteCommand c = Command("INSERT OR REPLACE INTO _tsql_procs(name, body) VALUES (@n, @b)", null, f);
                        c.Parameters.AddWithValue("@n", s.ProcedureReference.Name.BaseIdentifier.Value);
                        c.Parameters.AddWithValue("@b", text);
                        c.ExecuteNonQuery();
                    }
                    break;
                case ViewStatementBody s:
                    {
                        Rewriter rw = new Rewriter(this, f);
                        string sql = rw.Statement(st);
                        if (!(s is CreateViewStatement)) Sql("DROP VIEW IF EXISTS [" + s.SchemaObjectName.BaseIdentifier.Value + "]");
                        Sql(sql);
                    }
                    break;
                case CreateTableStatement _:
                case CreateIndexStatement _:
                case DropObjectsStatement _:
                    {
                        Rewriter rw = new Rewriter(this, f);
                        Command(rw.Statement(st), rw, f).ExecuteNonQuery();
                    }
                    break;
                case PredicateSetStatement s:
                    if ((s.Options & SetOptions.NoCount) != 0) noCount = s.IsOn;
                    break;
                case BeginTransactionStatement _:
                    BeginTransaction();
                    break;
                case CommitTransactionStatement _:
                    Commit();
                    break;
                case RollbackTransactionStatement _:
                    if (tranCount == 0) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                    Rollback();
                    break;
                case PrintStatement _:
                case UseStatement _:
                    break;
                case RaiseErrorStatement s:
                    {
                        object sev = Eval(s.SecondParameter, f);
                        if (Convert.ToInt64(sev) > 10) throw new SqlError(50000, Convert.ToString(Eval(s.FirstParameter, f), CultureInfo.InvariantCulture));
                    }
                    break;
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
                    long n = 0;
                    while (r.Read())
                    {
                        n++;
                        for (int i = 0; i < rw.Assigned.Count; i++)
                        {
                            Var v = Variable(f, rw.Assigned[i]);
                            v.Value = Coerce(r.IsDBNull(i) ? null : r.GetValue(i), v.Type);
                        }
                    }
                    f.RowCount = n;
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
                f.RowCount = rs.Rows.Count;
                o.Add(rs);
            }
        }

        // The kind of a result column from its values, or from its declared type when all are NULL.
        static ColumnKind Kind(List<object[]> rows, int i, string decl)
        {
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
            if (pr == null || pr.ProcedureReference.ProcedureReference == null)
                throw new SqlError(40000, "Only EXEC of a stored procedure by name is supported.");
            List<KeyValuePair<string, object>> args = new List<KeyValuePair<string, object>>();
            Dictionary<string, string> outputs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (ExecuteParameter p in pr.Parameters)
            {
                string name = p.Variable == null ? null : p.Variable.Name;
                args.Add(new KeyValuePair<string, object>(name, Eval(p.ParameterValue, f)));
                if (p.IsOutput && p.ParameterValue is VariableReference vr) outputs[name ?? "#" + (args.Count - 1)] = vr.Name;
            }
            Frame pf = Call(pr.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value, args, outputs.Count > 0 ? outputs : null, o);
            foreach (KeyValuePair<string, string> kv in outputs)
            {
                Var target = Variable(f, kv.Value);
                target.Value = Coerce(pf.Vars[kv.Key].Value, target.Type);
            }
            if (s.ExecuteSpecification.Variable != null) Variable(f, s.ExecuteSpecification.Variable.Name).Value = (long)pf.ReturnValue;
            f.RowCount = pf.RowCount;
        }

        // Runs a stored procedure; outputs maps positional keys ("#i") to parameter names on return.
        Frame Call(string name, List<KeyValuePair<string, object>> args, Dictionary<string, string> outputs, List<Outcome> o)
        {
            string text = ProcText(name);
            if (text == null) throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
            ProcedureStatementBody proc = null;
            foreach (TSqlBatch b in Parse(text).Batches)
                foreach (TSqlStatement st in b.Statements)
                    if (st is ProcedureStatementBody p) proc = p;
            Frame pf = new Frame { Text = text };
            int pos = 0;
            foreach (KeyValuePair<string, object> a in args)
                if (a.Key == null && pos++ >= proc.Parameters.Count)
                    throw new SqlError(8144, "Procedure or function " + name + " has too many arguments specified.");
            for (int i = 0; i < proc.Parameters.Count; i++)
            {
                ProcedureParameter pp = proc.Parameters[i];
                string pn = pp.VariableName.Value;
                bool found = false;
                object value = null;
                int k = 0;
                foreach (KeyValuePair<string, object> a in args)
                {
                    if (a.Key == null ? k++ == i : string.Equals(a.Key, pn, StringComparison.OrdinalIgnoreCase)) { value = a.Value; found = true; break; }
                }
                if (!found)
                {
                    if (pp.Value == null && pp.Modifier != ParameterModifier.Output)
                        throw new SqlError(201, "Procedure or function '" + name + "' expects parameter '" + pn + "', which was not supplied.");
                    if (pp.Value != null) value = Eval(pp.Value, pf);
                }
                pf.Vars[pn] = new Var { Type = pp.DataType, Value = Coerce(value, pp.DataType) };
                if (outputs != null && outputs.TryGetValue("#" + i, out string ov) && !outputs.ContainsKey(pn))
                {
                    outputs.Remove("#" + i);
                    outputs[pn] = ov;
                }
            }
            bool saved = noCount;
            try { RunList(proc.StatementList.Statements, pf, o); }
            finally { noCount = saved; }
            o.Add(new ReturnStatus { Status = pf.ReturnValue });
            return pf;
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
                {
                    object v = name == "@@rowcount" ? f.RowCount : name == "@@trancount" ? (object)(long)tranCount : Variable(f, name).Value;
                    c.Parameters.AddWithValue(Rewriter.ParamName(name), v ?? DBNull.Value);
                }
            return c;
        }

        void Sql(string sql)
        {
            SqliteCommand c = db.CreateCommand();
            c.CommandText = sql;
            Checked(() => c.ExecuteNonQuery());
        }

        // Column names, declared types and the identity column of a table (empty when it is none).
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

        // A value as a variable of the given declared type holds it.
        internal static object Coerce(object v, DataTypeReference t)
        {
            if (v == null || !(t is SqlDataTypeReference st)) return v;
            switch (st.SqlDataTypeOption)
            {
                case SqlDataTypeOption.Int: case SqlDataTypeOption.BigInt: case SqlDataTypeOption.SmallInt: case SqlDataTypeOption.TinyInt:
                    v = Number(v, "int");
                    return v is double d ? (long)Math.Truncate(d) : v;
                case SqlDataTypeOption.Bit:
                    return Convert.ToDouble(Number(v, "bit"), CultureInfo.InvariantCulture) != 0 ? 1L : 0L;
                case SqlDataTypeOption.Float: case SqlDataTypeOption.Real: case SqlDataTypeOption.Decimal: case SqlDataTypeOption.Numeric:
                case SqlDataTypeOption.Money: case SqlDataTypeOption.SmallMoney:
                    return Convert.ToDouble(Number(v, "float"), CultureInfo.InvariantCulture);
                case SqlDataTypeOption.Char: case SqlDataTypeOption.VarChar: case SqlDataTypeOption.NChar: case SqlDataTypeOption.NVarChar:
                case SqlDataTypeOption.Text: case SqlDataTypeOption.NText: case SqlDataTypeOption.UniqueIdentifier:
                    return Str(v, null, Rewriter.Length(st));
                default:
                    return v;
            }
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

        // CONVERT/CAST to a character type: date styles 112/120/121/23/111/108, then truncation to n.
        static object Str(object v, object style, object n)
        {
            if (v == null) return null;
            string s = Text(v);
            if (style != null && s.Length >= 10 && s[4] == '-' && s[7] == '-'
                && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d))
            {
                switch (Convert.ToInt32(style, CultureInfo.InvariantCulture))
                {
                    case 112: s = d.ToString("yyyyMMdd", CultureInfo.InvariantCulture); break;
                    case 120: s = d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); break;
                    case 121: s = d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture); break;
                    case 23: s = d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); break;
                    case 111: s = d.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture); break;
                    case 108: s = d.ToString("HH:mm:ss", CultureInfo.InvariantCulture); break;
                }
            }
            int len = n == null ? int.MaxValue : Convert.ToInt32(n, CultureInfo.InvariantCulture);
            return s.Length > len ? s.Substring(0, len) : s;
        }
    }
}
