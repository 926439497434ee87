// Part of the stand-in for SQL Server (see Program.cs): writes one T-SQL statement, as ScriptDom
// parsed it, as SQLite text. Names lose their db./dbo. qualifiers and are quoted with [ ];
// variables become SQLite parameters; TOP becomes LIMIT; T-SQL functions become SQLite ones;
// UPDATE/DELETE on an alias of a FROM clause become statements keyed on rowid.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    sealed class Rewriter
    {
        const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";
        const string NewId = "upper(hex(randomblob(4))||'-'||hex(randomblob(2))||'-4'||substr(hex(randomblob(2)),2)||'-'||"
            + "substr('89AB',1+(abs(random())%4),1)||substr(hex(randomblob(2)),2)||'-'||hex(randomblob(6)))";

        readonly Engine engine;
        readonly Frame frame;
        // Variables the text refers to (bound as parameters), and the targets of SELECT @v = ..., in order.
        public readonly HashSet<string> Used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public readonly List<string> Assigned = new List<string>();
        // The declared kind of each result column that SQLite cannot tell (literals, count, CAST), when the
        // select list has no *: used for the columns of an empty result.
        public List<string> Hints;

        public Rewriter(Engine engine, Frame frame)
        {
            this.engine = engine;
            this.frame = frame;
        }

        public static string ParamName(string name)
        {
            return "@" + new string(name.TrimStart('@').ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
        }

        static string Q(string id) { return "[" + id + "]"; }

        static string Name(SchemaObjectName n) { return Q(n.BaseIdentifier.Value); }

        // The declared length of a character type: n, null for max, dflt when absent.
        public static object Length(SqlDataTypeReference t, object dflt = null)
        {
            if (t.Parameters.Count == 0) return dflt ?? (t.SqlDataTypeOption == SqlDataTypeOption.Text || t.SqlDataTypeOption == SqlDataTypeOption.NText
                || t.SqlDataTypeOption == SqlDataTypeOption.UniqueIdentifier ? null : (object)1L);
            return t.Parameters[0] is MaxLiteral ? null : (object)long.Parse(t.Parameters[0].Value);
        }

        internal static bool IsText(SqlDataTypeOption o)
        {
            return o == SqlDataTypeOption.Char || o == SqlDataTypeOption.VarChar || o == SqlDataTypeOption.NChar || o == SqlDataTypeOption.NVarChar
                || o == SqlDataTypeOption.Text || o == SqlDataTypeOption.NText || o == SqlDataTypeOption.UniqueIdentifier;
        }

        internal static string Kind(SqlDataTypeOption o)
        {
            switch (o)
            {
                case SqlDataTypeOption.Int: case SqlDataTypeOption.SmallInt: case SqlDataTypeOption.TinyInt: case SqlDataTypeOption.Bit: return "int";
                case SqlDataTypeOption.BigInt: return "bigint";
                // Decimal, numeric, money and smallmoney become float here, so they hold doubles
                // with binary rounding, where SQL Server keeps exact decimal values.
                case SqlDataTypeOption.Float: case SqlDataTypeOption.Real: case SqlDataTypeOption.Decimal: case SqlDataTypeOption.Numeric:
                case SqlDataTypeOption.Money: case SqlDataTypeOption.SmallMoney: return "float";
                case SqlDataTypeOption.Binary: case SqlDataTypeOption.VarBinary: case SqlDataTypeOption.Image: return "varbinary";
                default: return "text";
            }
        }

        public string Statement(TSqlStatement st)
        {
            switch (st)
            {
                case SelectStatement s: return Query(s.QueryExpression, true);
                case InsertStatement s: return Insert(s.InsertSpecification);
                case UpdateStatement s: return Update(s.UpdateSpecification);
                case DeleteStatement s: return Delete(s.DeleteSpecification);
                case CreateViewStatement s:
                    return "CREATE VIEW " + Name(s.SchemaObjectName) + (s.Columns.Count > 0 ? "(" + string.Join(", ", s.Columns.Select(c => Q(c.Value))) + ")" : "")
                        + " AS " + Query(s.SelectStatement.QueryExpression);
                case CreateTableStatement s: return CreateTable(s);
            }
            // Any statement kind not matched above ends the batch with error 40000 here, even
            // where SQL Server would run it.
            throw new SqlError(40000, "Statement not supported by this server: " + st.GetType().Name);
        }

        // ---- queries ----

        // top: the statement's own select (unnamed expressions get an empty name, as SQL Server gives them).
        // types: the declared types of the columns an INSERT puts this select's values into.
        public string Query(QueryExpression q, bool top = false, List<string> types = null)
        {
            QuerySpecification s = q as QuerySpecification;
            // Only a single SELECT block is written. UNION, EXCEPT, INTERSECT and a parenthesized
            // query come from ScriptDom as other QueryExpression types and are refused here.
            if (s == null) throw new SqlError(40000, "Query not supported by this server: " + q.GetType().Name);
            List<string> cols = new List<string>();
            if (top) Hints = s.SelectElements.Any(e => e is SelectStarExpression) ? null : s.SelectElements.Select(e => Hint((e as SelectScalarExpression)?.Expression)).ToList();
            foreach (SelectElement e in s.SelectElements)
            {
                switch (e)
                {
                    case SelectStarExpression star:
                        cols.Add(star.Qualifier == null ? "*" : Q(star.Qualifier.Identifiers.Last().Value) + ".*");
                        break;
                    case SelectScalarExpression sc:
                        cols.Add(Num(Expr(sc.Expression), types != null && cols.Count < types.Count ? types[cols.Count] : "")
                            + (sc.ColumnName != null ? " AS " + Q(sc.ColumnName.Value) : top && !(sc.Expression is ColumnReferenceExpression) ? " AS []" : ""));
                        break;
                    case SelectSetVariable sv:
                        Engine.Variable(frame, sv.Variable.Name);
                        Assigned.Add(sv.Variable.Name);
                        cols.Add(Expr(sv.Expression));
                        break;
                }
            }
            // TOP becomes LIMIT on its expression alone, and PERCENT and WITH TIES are not read,
            // so TOP 10 PERCENT returns up to 10 rows rather than a tenth of them; an OFFSET/FETCH
            // clause is dropped.
            return "SELECT " + (s.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "") + string.Join(", ", cols)
                + (s.FromClause != null ? " FROM " + From(s.FromClause) : "")
                + (s.WhereClause != null ? " WHERE " + Bool(s.WhereClause.SearchCondition) : "")
                + (s.GroupByClause != null ? " GROUP BY " + string.Join(", ", s.GroupByClause.GroupingSpecifications.Select(g => Expr(((ExpressionGroupingSpecification)g).Expression))) : "")
                + (s.HavingClause != null ? " HAVING " + Bool(s.HavingClause.SearchCondition) : "")
                + (s.OrderByClause != null ? " ORDER BY " + string.Join(", ", s.OrderByClause.OrderByElements.Select(o => Expr(o.Expression) + (o.SortOrder == SortOrder.Descending ? " DESC" : ""))) : "")
                + (s.TopRowFilter != null ? " LIMIT " + Expr(s.TopRowFilter.Expression) : "");
        }

        static string Hint(ScalarExpression e)
        {
            switch (e)
            {
                case IntegerLiteral _: return "int";
                case NumericLiteral _: case RealLiteral _: return "float";
                case FunctionCall f when f.FunctionName.Value.Equals("count", StringComparison.OrdinalIgnoreCase): return "int";
                case CastCall c when c.DataType is SqlDataTypeReference t: return IsText(t.SqlDataTypeOption) ? "text" : Kind(t.SqlDataTypeOption);
                case ConvertCall c when c.DataType is SqlDataTypeReference t: return IsText(t.SqlDataTypeOption) ? "text" : Kind(t.SqlDataTypeOption);
            }
            return null;
        }

        string From(FromClause f)
        {
            return string.Join(", ", f.TableReferences.Select(Table));
        }

        string Table(TableReference t)
        {
            switch (t)
            {
                case NamedTableReference n:
                    return Name(n.SchemaObject) + (n.Alias != null ? " AS " + Q(n.Alias.Value) : "");
                case QualifiedJoin j:
                    // Only INNER and LEFT joins are written. RIGHT and FULL joins fall to the
                    // error below, as do CROSS JOIN and APPLY, which are not qualified joins.
                    if (j.QualifiedJoinType != QualifiedJoinType.Inner && j.QualifiedJoinType != QualifiedJoinType.LeftOuter) break;
                    return Table(j.FirstTableReference) + (j.QualifiedJoinType == QualifiedJoinType.Inner ? " INNER JOIN " : " LEFT JOIN ")
                        + Table(j.SecondTableReference) + " ON " + Bool(j.SearchCondition);
                case QueryDerivedTable d:
                    return "(" + Query(d.QueryExpression) + ")" + (d.Alias != null ? " AS " + Q(d.Alias.Value) : "");
            }
            throw new SqlError(40000, "Table source not supported by this server: " + t.GetType().Name);
        }

        // The table reference of a FROM clause that an UPDATE/DELETE target names (by alias or name).
        static NamedTableReference Find(TableReference t, string name)
        {
            switch (t)
            {
                case NamedTableReference n:
                    return string.Equals(n.Alias != null ? n.Alias.Value : n.SchemaObject.BaseIdentifier.Value, name, StringComparison.OrdinalIgnoreCase) ? n : null;
                case JoinTableReference j:
                    return Find(j.FirstTableReference, name) ?? Find(j.SecondTableReference, name);
            }
            return null;
        }

        // ---- data changes ----

        // SQL Server converts a value to its int or float column's type ('' is 0, a fraction is
        // truncated, other text fails); SQLite would keep it as given.
        static string Num(string value, string type)
        {
            type = type.ToLowerInvariant();
            string kind = type.Contains("int") ? "int" : type.Contains("float") ? "float" : null;
            return kind == null ? value : "tsql_cast(" + value + ", '" + kind + "')";
        }

        string Insert(InsertSpecification s)
        {
            string table = ((NamedTableReference)s.Target).SchemaObject.BaseIdentifier.Value;
            List<string[]> all = engine.Columns(table);
            List<string> names = s.Columns.Select(c => c.MultiPartIdentifier.Identifiers.Last().Value).ToList();
            bool list = names.Count > 0;
            // Without a column list SQL Server fills every column but the identity one.
            if (!list) names = all.Where(c => !(c[1] == "INTEGER" && c[2] == "1")).Select(c => c[0]).ToList();
            List<string> types = names.Select(n => all.Where(c => string.Equals(c[0], n, StringComparison.OrdinalIgnoreCase)).Select(c => c[1]).FirstOrDefault() ?? "").ToList();
            string source;
            switch (s.InsertSource)
            {
                case ValuesInsertSource v:
                    source = "VALUES " + string.Join(", ", v.RowValues.Select(r => "(" + string.Join(", ", r.ColumnValues.Select((x, i) => Num(Expr(x), i < types.Count ? types[i] : ""))) + ")"));
                    break;
                case SelectInsertSource q:
                    if (q.Select is QuerySpecification qs && !qs.SelectElements.Any(e => !(e is SelectScalarExpression)))
                        source = Query(q.Select, false, types);
                    else source = Query(q.Select);
                    break;
                default:
                    throw new SqlError(40000, "INSERT source not supported by this server.");
            }
            return "INSERT INTO " + Q(table) + (list || names.Count < all.Count ? " (" + string.Join(", ", names.Select(Q)) + ") " : " ") + source;
        }

        string Update(UpdateSpecification s)
        {
            string target = ((NamedTableReference)s.Target).SchemaObject.BaseIdentifier.Value;
            string where = s.WhereClause != null ? Bool(s.WhereClause.SearchCondition) : "1";
            NamedTableReference r = s.FromClause == null ? null : s.FromClause.TableReferences.Select(t => Find(t, target)).FirstOrDefault(x => x != null);
            List<string[]> all = engine.Columns(r != null ? r.SchemaObject.BaseIdentifier.Value : target);
            List<string[]> sets = new List<string[]>();
            foreach (SetClause c in s.SetClauses)
            {
                AssignmentSetClause a = c as AssignmentSetClause;
                if (a == null || a.Column == null || a.AssignmentKind != AssignmentKind.Equals)
                    throw new SqlError(40000, "SET clause not supported by this server.");
                string col = a.Column.MultiPartIdentifier.Identifiers.Last().Value;
                sets.Add(new[] { Q(col), Num(Expr(a.NewValue), all.Where(x => string.Equals(x[0], col, StringComparison.OrdinalIgnoreCase)).Select(x => x[1]).FirstOrDefault() ?? "") });
            }
            if (r == null)
                return "UPDATE " + Q(target) + " SET " + string.Join(", ", sets.Select(x => x[0] + " = " + x[1]))
                    + (s.FromClause != null ? " FROM " + From(s.FromClause) : "") + " WHERE " + where;
            // The target is a table of the FROM clause: update its rows by rowid.
            string alias = Q(r.Alias != null ? r.Alias.Value : r.SchemaObject.BaseIdentifier.Value), from = From(s.FromClause);
            return "UPDATE " + Name(r.SchemaObject) + " AS [__t] SET "
                + string.Join(", ", sets.Select(x => x[0] + " = (SELECT " + x[1] + " FROM " + from + " WHERE " + alias + ".rowid = [__t].rowid AND (" + where + ") LIMIT 1)"))
                + " WHERE [__t].rowid IN (SELECT " + alias + ".rowid FROM " + from + " WHERE " + where + ")";
        }

        string Delete(DeleteSpecification s)
        {
            string target = ((NamedTableReference)s.Target).SchemaObject.BaseIdentifier.Value;
            string where = s.WhereClause != null ? " WHERE " + Bool(s.WhereClause.SearchCondition) : "";
            if (s.FromClause == null) return "DELETE FROM " + Q(target) + where;
            NamedTableReference r = s.FromClause.TableReferences.Select(t => Find(t, target)).FirstOrDefault(x => x != null);
            if (r == null) return "DELETE FROM " + Q(target) + " WHERE EXISTS (SELECT 1 FROM " + From(s.FromClause) + where + ")";
            return "DELETE FROM " + Name(r.SchemaObject) + " WHERE rowid IN (SELECT " + Q(r.Alias != null ? r.Alias.Value : r.SchemaObject.BaseIdentifier.Value)
                + ".rowid FROM " + From(s.FromClause) + where + ")";
        }

        // identity -> INTEGER PRIMARY KEY AUTOINCREMENT; text columns compare case-insensitively.
        string CreateTable(CreateTableStatement s)
        {
            List<string> parts = new List<string>();
            ColumnDefinition identity = s.Definition.ColumnDefinitions.FirstOrDefault(c => c.IdentityOptions != null);
            foreach (ColumnDefinition c in s.Definition.ColumnDefinitions)
            {
                SqlDataTypeReference t = c.DataType as SqlDataTypeReference;
                string col = Q(c.ColumnIdentifier.Value) + " ";
                // The IDENTITY seed and increment are not read: values start at 1 and go up by 1
                // whatever IDENTITY(seed, increment) declares.
                if (c == identity) col += "INTEGER PRIMARY KEY AUTOINCREMENT";
                else if (t != null && IsText(t.SqlDataTypeOption))
                    col += (t.SqlDataTypeOption == SqlDataTypeOption.UniqueIdentifier ? "text" : t.SqlDataTypeOption.ToString().ToLowerInvariant()
                        + (Length(t) is long n ? "(" + n + ")" : "")) + " COLLATE NOCASE";
                else col += t == null ? "text COLLATE NOCASE" : Kind(t.SqlDataTypeOption) + (Kind(t.SqlDataTypeOption) == "text" ? " COLLATE NOCASE" : "");
                foreach (ConstraintDefinition k in c.Constraints)
                {
                    if (k is NullableConstraintDefinition nc && !nc.Nullable) col += " NOT NULL";
                    if (k is UniqueConstraintDefinition u && c != identity) col += u.IsPrimaryKey && identity == null ? " PRIMARY KEY" : " UNIQUE";
                }
                if (c.DefaultConstraint != null) col += " DEFAULT (" + Expr(c.DefaultConstraint.Expression) + ")";
                parts.Add(col);
            }
            // Only PRIMARY KEY and UNIQUE are kept. FOREIGN KEY and CHECK constraints, here and in
            // the column loop above, are dropped and so not enforced.
            foreach (ConstraintDefinition k in s.Definition.TableConstraints)
            {
                if (!(k is UniqueConstraintDefinition u)) continue;
                List<string> cols = u.Columns.Select(c => c.Column.MultiPartIdentifier.Identifiers.Last().Value).ToList();
                if (identity != null && u.IsPrimaryKey && cols.Count == 1 && string.Equals(cols[0], identity.ColumnIdentifier.Value, StringComparison.OrdinalIgnoreCase)) continue;
                parts.Add((u.IsPrimaryKey && identity == null ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(", ", cols.Select(Q)) + ")");
            }
            return "CREATE TABLE " + Name(s.SchemaObjectName) + " (" + string.Join(", ", parts) + ")";
        }

        // ---- expressions ----

        string Var(string name)
        {
            Engine.Variable(frame, name);
            Used.Add(name);
            return ParamName(name);
        }

        public string Expr(ScalarExpression e)
        {
            switch (e)
            {
                case ColumnReferenceExpression c:
                    if (c.ColumnType == ColumnType.Wildcard) return "*";
                    IList<Identifier> ids = c.MultiPartIdentifier.Identifiers;
                    return (ids.Count > 1 ? Q(ids[ids.Count - 2].Value) + "." : "") + Q(ids[ids.Count - 1].Value);
                case StringLiteral s: return "'" + s.Value.Replace("'", "''") + "'";
                case NullLiteral _: return "NULL";
                case Literal l: return l.Value;
                case VariableReference v: return Var(v.Name);
                case ParenthesisExpression p: return "(" + Expr(p.Expression) + ")";
                case UnaryExpression u when u.UnaryExpressionType == UnaryExpressionType.Negative: return "(-" + Expr(u.Expression) + ")";
                case BinaryExpression b:
                    string x = Expr(b.FirstExpression), y = Expr(b.SecondExpression);
                    switch (b.BinaryExpressionType)
                    {
                        case BinaryExpressionType.Add: return "tsql_add(" + x + ", " + y + ")";
                        case BinaryExpressionType.Subtract: return "(" + x + " - " + y + ")";
                        case BinaryExpressionType.Multiply: return "(" + x + " * " + y + ")";
                        // SQLite gives NULL for division by zero, where SQL Server ends the batch
                        // with an error.
                        case BinaryExpressionType.Divide: return "(" + x + " / " + y + ")";
                    }
                    // Modulo and bitwise operators are not mapped and reach the error below.
                    break;
                case FunctionCall f: return Function(f);
                case CastCall c: return Convert(c.DataType, Expr(c.Parameter), null);
                case ConvertCall c: return Convert(c.DataType, Expr(c.Parameter), c.Style);
                case ScalarSubquery q: return "(" + Query(q.QueryExpression) + ")";
                case SearchedCaseExpression c:
                    return "CASE" + string.Concat(c.WhenClauses.Select(w => " WHEN " + Bool(w.WhenExpression) + " THEN " + Expr(w.ThenExpression)))
                        + (c.ElseExpression != null ? " ELSE " + Expr(c.ElseExpression) : "") + " END";
                case SimpleCaseExpression c:
                    return "CASE " + Expr(c.InputExpression) + string.Concat(c.WhenClauses.Select(w => " WHEN " + Expr(w.WhenExpression) + " THEN " + Expr(w.ThenExpression)))
                        + (c.ElseExpression != null ? " ELSE " + Expr(c.ElseExpression) : "") + " END";
            }
            throw new SqlError(40000, "Expression not supported by this server: " + e.GetType().Name);
        }

        string Function(FunctionCall f)
        {
            List<string> a = f.Parameters.Select(Expr).ToList();
            switch (f.FunctionName.Value.ToLowerInvariant())
            {
                case "isnull": return "ifnull(" + a[0] + ", " + a[1] + ")";
                // GETDATE gives the local time as text with milliseconds, not as a datetime value.
                case "getdate": return Now;
                case "newid": return NewId;
                case "len": return "length(rtrim(" + a[0] + "))";
                case "substring": return "substr(" + string.Join(", ", a) + ")";
            }
            // Other functions go to SQLite under their own names, so a T-SQL-only function such as
            // DATEADD or CHARINDEX reaches SQLite as written.
            return f.FunctionName.Value + "(" + (f.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "") + string.Join(", ", a) + ")";
        }

        string Convert(DataTypeReference t, string x, ScalarExpression style)
        {
            SqlDataTypeReference st = t as SqlDataTypeReference;
            if (st == null) return x;
            if (IsText(st.SqlDataTypeOption))
                return "tsql_str(" + x + ", " + (style != null ? Expr(style) : "NULL") + ", " + (Length(st, 30L) ?? "NULL") + ")";
            string kind = st.SqlDataTypeOption == SqlDataTypeOption.Bit ? "bit" : Kind(st.SqlDataTypeOption);
            // Casts to date and time types, which Kind maps to text, and to binary types pass the
            // value through unchanged, where SQL Server would parse the date or turn the value
            // into bytes.
            return kind == "text" || kind == "varbinary" ? x : "tsql_cast(" + x + ", '" + kind + "')";
        }

        public string Bool(BooleanExpression b)
        {
            switch (b)
            {
                case BooleanComparisonExpression c:
                    string op;
                    switch (c.ComparisonType)
                    {
                        case BooleanComparisonType.Equals: op = " = "; break;
                        case BooleanComparisonType.GreaterThan: op = " > "; break;
                        case BooleanComparisonType.LessThan: op = " < "; break;
                        case BooleanComparisonType.GreaterThanOrEqualTo: case BooleanComparisonType.NotLessThan: op = " >= "; break;
                        case BooleanComparisonType.LessThanOrEqualTo: case BooleanComparisonType.NotGreaterThan: op = " <= "; break;
                        default: op = " <> "; break;
                    }
                    // NOCASE folds only ASCII letters and SQLite counts trailing spaces, so 'é' =
                    // 'É' and 'a' = 'a ' are false here, though SQL Server's case-insensitive
                    // collation makes both true.
                    return Expr(c.FirstExpression) + op + Expr(c.SecondExpression) + " COLLATE NOCASE";
                case BooleanBinaryExpression bb:
                    return "(" + Bool(bb.FirstExpression) + (bb.BinaryExpressionType == BooleanBinaryExpressionType.And ? " AND " : " OR ") + Bool(bb.SecondExpression) + ")";
                case BooleanNotExpression n: return "NOT (" + Bool(n.Expression) + ")";
                case BooleanParenthesisExpression p: return "(" + Bool(p.Expression) + ")";
                case BooleanIsNullExpression n: return Expr(n.Expression) + (n.IsNot ? " IS NOT NULL" : " IS NULL");
                case InPredicate i:
                    return Expr(i.Expression) + (i.NotDefined ? " NOT IN (" : " IN (")
                        + (i.Subquery != null ? Query(i.Subquery.QueryExpression) : string.Join(", ", i.Values.Select(Expr))) + ")";
                case LikePredicate l:
                    // SQLite LIKE knows only % and _, so a T-SQL character class such as [a-c] is
                    // matched as literal text, and an ESCAPE clause is not read.
                    return Expr(l.FirstExpression) + (l.NotDefined ? " NOT LIKE " : " LIKE ") + Expr(l.SecondExpression);
                case ExistsPredicate x: return "EXISTS (" + Query(x.Subquery.QueryExpression) + ")";
            }
            throw new SqlError(40000, "Condition not supported by this server: " + b.GetType().Name);
        }
    }
}
