/*
 * Assembles SQL Server statement text from chained calls on one mutable instance. An action method
 * records the statement kind and, except for Select, the table; From sets the table for queries,
 * and the clause methods append conditions, ordering, paging and column values to private
 * collections. Build rejects a blank table or unset action, then dispatches to the matching
 * helper, which joins those pieces, brackets identifiers through EscapeIdentifier and writes set
 * values into Parameters, while conditions and raw expressions are copied as written. BuildCount
 * reuses the table and conditions, and the extension methods hand the builder to a repository.
 */
using ELVIREN.Shared.Application.Repositories;
using ELVIREN.Shared.Domain.ValueObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELVIREN.Shared.Application.Builders
{
    public class SqlQueryBuilder
    {
        /// <summary>
        /// Target table, written by From and by Insert, Update, Delete and Upsert, so the last of
        /// these calls wins; Build and BuildCount throw when it is blank.
        /// </summary>
        private string _table;
        /// <summary>
        /// Upper-case statement kind set by the most recent action method; it stays null until one
        /// is called, and Build then throws.
        /// </summary>
        private string _action;
        private IEnumerable<string> _upsertMatchColumns;
        /// <summary>
        /// Same entry forms as the match columns; after Upsert it holds an array or null.
        /// </summary>
        private IEnumerable<string> _upsertUpdateColumns;

        /// <summary>
        /// Values keyed by parameter name without the @ sign; every writer uses the indexer, so a
        /// repeated name keeps only the latest value.
        /// </summary>
        public Dictionary<string, object> Parameters { get; } = [];

        /// <summary>
        /// Select-list entries in call order; "*" and any entry with a space or parenthesis are not
        /// bracketed.
        /// </summary>
        private readonly List<string> _selects = [];
        /// <summary>
        /// Each entry is a complete condition; the builders AND-join them.
        /// </summary>
        private readonly List<string> _wheres = [];
        private readonly List<string> _orderBys = [];
        private readonly Dictionary<string, object> _sets = [];
        /// <summary>
        /// Column-to-SQL-text pairs written into the statement unchanged, with no parameter.
        /// </summary>
        private readonly Dictionary<string, string> _rawSets = [];

        /// <summary>
        /// Null means not set; together with _offset it decides between TOP (n) and OFFSET/FETCH in
        /// BuildSelect.
        /// </summary>
        private int? _top;
        private int? _offset;

        /// <summary>
        /// 0-based page size
        /// </summary>
        public int PageSize => _top ?? 0;
        /// <summary>
        /// Number of rows to skip
        /// </summary>
        public int Offset => _offset ?? 0;

        /// <summary>
        /// Brackets bare names and leaves expressions alone, e.g. "Name" becomes "[Name]", "u.Name"
        /// becomes "[u].[Name]", "dbo.[Users]" becomes "[dbo].[Users]", and "COUNT(*)" is
        /// unchanged.
        /// </summary>
        private string EscapeIdentifier(string identifier)
        {
            if (string.IsNullOrWhiteSpace(identifier))
                return identifier;

            // Without trimming, a padded name such as " Name " would hit the space rule below and
            // stay unbracketed.
            identifier = identifier.Trim();

            // Skip if already escaped or contains special functions
            if (identifier == "*" || identifier.Contains(" ") || identifier.Contains("(") || identifier.Contains(")"))
                return identifier;

            // If already fully escaped (starts and ends with brackets), return as-is
            if (identifier.StartsWith("[") && identifier.EndsWith("]"))
                return identifier;

            // If it's something like alias.Column, split and escape each part
            if (identifier.Contains("."))
            {
                var parts = identifier.Split('.');
                // Each part goes back through this method, so an already bracketed part is kept
                // and a bare part gets brackets.
                return string.Join(".", parts.Select(EscapeIdentifier));
            }

            // Escape single-part identifier
            return $"[{identifier}]";
        }

        /// <summary>
        /// Columns accumulate across calls, so Select("Id").Select("Name") lists "[Id], [Name]"; a
        /// call with no columns adds "*". The table comes from From.
        /// </summary>
        public SqlQueryBuilder Select(params string[] columns)
        {
            _action = "SELECT";
            if (columns == null || columns.Length == 0)
            {
                _selects.Add("*");
            }
            else
            {
                _selects.AddRange(columns);
            }
            return this;
        }

        /// <summary>
        /// Only records the kind and table; columns come from Set and SetRaw, and Build throws if
        /// both are empty.
        /// </summary>
        public SqlQueryBuilder Insert(string tableName)
        {
            _action = "INSERT";
            _table = tableName;
            return this;
        }

        public SqlQueryBuilder Update(string tableName)
        {
            _action = "UPDATE";
            _table = tableName;
            return this;
        }

        /// <summary>
        /// Needs no columns; without a Where call the built DELETE has no WHERE clause and covers
        /// every row of the table.
        /// </summary>
        public SqlQueryBuilder Delete(string tableName)
        {
            _action = "DELETE";
            _table = tableName;
            return this;
        }

        public SqlQueryBuilder Upsert(string tableName, object parameters, IEnumerable<string> matchColumns, IEnumerable<string> updateColumns = null)
        {
            _action = "UPSERT";
            _table = tableName;
            _upsertMatchColumns = matchColumns;

            // Inference runs only when no update columns are passed and parameters is not null;
            // otherwise updateColumns is kept as given, and a null leaves BuildUpsert to throw.
            if ((updateColumns == null || !updateColumns.Any()) && parameters != null)
            {
                var excludedColumns = matchColumns?.ToArray() ?? [];

                var paramType = parameters.GetType();
                // The type is matched by name and read through reflection, so no compile-time
                // reference to it is needed; its ParameterNames property supplies the names.
                if (paramType.Name == "DynamicParameters")
                {
                    var propInfo = paramType.GetProperty("ParameterNames");
                    if (propInfo != null && propInfo.GetValue(parameters) is IEnumerable<string> names)
                    {
                        updateColumns = [.. names.Except(excludedColumns)];
                    }
                }
                else 
                {
                    // A string is an IEnumerable of char, so it is excluded; for a collection the
                    // first element's type supplies the property names.
                    if (parameters is System.Collections.IEnumerable enumerable && paramType != typeof(string))
                    {
                        var enumerator = enumerable.GetEnumerator();
                        if (enumerator.MoveNext() && enumerator.Current != null)
                        {
                            paramType = enumerator.Current.GetType();
                        }
                    }
                
                    // Except also drops duplicate names. Example: new { Id, Name, Email } with
                    // match column "Id" gives update columns Name and Email.
                    updateColumns = [.. paramType.GetProperties().Select(p => p.Name).Except(excludedColumns)];
                }
            }

            // ToArray copies the names here, so a later change to the caller's sequence does not
            // alter the statement.
            _upsertUpdateColumns = updateColumns?.ToArray();
            // A single object's values are bound through Parameters, as with Where; a collection
            // or DynamicParameters is passed to the command by the caller.
            if (parameters is not System.Collections.IEnumerable && parameters?.GetType().Name != "DynamicParameters")
            {
                AddParameters(parameters);
            }
            return this;
        }

        /// <summary>
        /// Sets only the table; the action stays whatever the last action method chose.
        /// </summary>
        public SqlQueryBuilder From(string tableName)
        {
            _table = tableName;
            return this;
        }

        /// <summary>
        /// Alone it yields SELECT TOP (n); combined with Skip the same count becomes FETCH NEXT n
        /// ROWS ONLY instead.
        /// </summary>
        public SqlQueryBuilder Top(int count)
        {
            _top = count;
            return this;
        }

        /// <para>
        /// Can be used with a <see cref="Top"/>(<paramref name="count"/>) call.
        /// <para/>
        /// Example: Select('*').Top(10).Skip(20)
        /// </para>
        /// 
        /// <para>
        /// Will result in: SELECT * FROM {table} ORDER BY (SELECT NULL) OFFSET 20 ROWS FETCH NEXT 10 ROWS ONLY
        /// </para>
        public SqlQueryBuilder Skip(int count)
        {
            _offset = count;
            return this;
        }

        /// <para>
        /// Use named placeholders to reference the anonymously typed <paramref name="parameters"/>.
        /// </para>
        /// <para>
        /// example: "Description LIKE @_desc"
        /// </para>
        /// <para>
        /// example: "CreatedDate BETWEEN @_from AND @_to"
        /// </para>
        /// <para>
        /// example: "Id NOT IN @_ids"
        /// </para>
        /// <para>
        /// example: "LastName = ISNULL(@_lastName, 'N/A')"
        /// </para>
        /// <para>
        /// example: "Id IN (SELECT * FROM _ids)"
        /// </para>
        /// <para>
        /// example: "FirstName <> @_fname AND LastName = @_lname OR LastName LIKE @_lname2"
        /// </para>
        public SqlQueryBuilder Where(string condition, object parameters = null)
        {
            // The condition text is kept verbatim, and the parameter object's property values are
            // read at this call.
            _wheres.Add(condition);
            if (parameters != null)
            {
                AddParameters(parameters);
            }
            return this;
        }

        /// <para> valid use: OrderBy("FirstName ASC, LastName Desc") </para>
        /// <para/><para> valid use: OrderBy("CreatedDate, LastName Desc, Age") </para>
        /// <para/><para> invalid use: OrderBy("Id IN(1,2,3,4)") </para>
        /// <para/><para> invalid use: OrderBy("model.dll.exe") </para>
        /// <para/><para> invalid use: OrderBy("x'; exec sp_help") </para>
        public SqlQueryBuilder OrderBy(string orderBy)
        {
            // Entries are comma-joined into one ORDER BY clause, and any entry replaces the
            // (SELECT NULL) ordering used for paging.
            _orderBys.Add(orderBy);
            return this;
        }

        public SqlQueryBuilder Set(string column, object value)
        {
            // Setting the same column again replaces its value; the value reaches Parameters only
            // when Build runs, under the column name.
            _sets[column] = value;
            return this;
        }

        public SqlQueryBuilder SetRaw(string column, string sqlExpression)
        {
            // Example: SetRaw("Created", "GETDATE()") renders [Created] = GETDATE() in an UPDATE.
            // A column given to both Set and SetRaw appears twice.
            _rawSets[column] = sqlExpression;
            return this;
        }

        public SqlQueryBuilder AddParameters(object parameters)
        {
            if (parameters == null)
            {
                return this;
            }

            // Reads each public property through reflection, so new { _id = 5 } adds
            // Parameters["_id"] = 5; a name already present is overwritten.
            foreach (var prop in parameters.GetType().GetProperties())
            {
                Parameters[prop.Name] = prop.GetValue(parameters);
            }

            return this;
        }

        public SqlQueryBuilder AddParameter(string name, object value)
        {
            Parameters[name] = value;
            return this;
        }

        public string Build()
        {
            if (string.IsNullOrWhiteSpace(_table))
            {
                throw new InvalidOperationException("Table name is not specified. Please call From(tableName), Update(tableName), etc.");
            }

            // Dispatch follows the last action chosen, so calling Update after Select makes Build
            // produce an UPDATE and ignore the select columns.
            return _action?.ToUpperInvariant() switch
            {
                "SELECT" => BuildSelect(),
                "INSERT" => BuildInsert(),
                "UPDATE" => BuildUpdate(),
                "DELETE" => BuildDelete(),
                "UPSERT" => BuildUpsert(),
                _ => throw new InvalidOperationException("Action not set. Please call Select(), Insert(), Update(), Delete() or Upsert() first."),
            };
        }

        /// <summary>
        /// Ignores select columns, ordering and paging, so the count covers every row the
        /// conditions match; with the same conditions and Parameters it gives the total behind a
        /// paged Select.
        /// </summary>
        public string BuildCount()
        {
            if (string.IsNullOrWhiteSpace(_table))
            {
                throw new InvalidOperationException("Table name is not specified. Please call From(tableName), etc.");
            }

            var sql = $"SELECT COUNT(*) FROM {EscapeIdentifier(_table)}";
            if (_wheres.Count > 0)
            {
                sql += " WHERE " + string.Join(" AND ", _wheres);
            }

            return sql;
        }

        private string BuildSelect()
        {
            var columns = _selects.Count > 0 ? string.Join(", ", _selects.Select(EscapeIdentifier)) : "*";
            // TOP is emitted only without an offset, because OFFSET paging carries its row limit
            // in FETCH NEXT.
            var topClause = _top.HasValue && !_offset.HasValue ? $"TOP ({_top.Value}) " : "";
            var sql = $"SELECT {topClause}{columns} FROM {EscapeIdentifier(_table)}";

            if (_wheres.Count > 0)
            {
                // Conditions get no added parentheses; since AND binds tighter than OR, Where("A
                // OR B").Where("C") reads as A OR (B AND C).
                sql += " WHERE " + string.Join(" AND ", _wheres);
            }

            if (_orderBys.Count > 0)
            {
                sql += " ORDER BY " + string.Join(", ", _orderBys);
            }
            else if (_offset.HasValue)
            {
                // SQL Server accepts OFFSET only after ORDER BY; (SELECT NULL) meets that rule
                // without choosing any sort column.
                sql += " ORDER BY (SELECT NULL)";
            }

            if (_offset.HasValue)
            {
                sql += $" OFFSET {_offset.Value} ROWS";
                // With Skip but no Top there is no FETCH, so Skip(20) alone gives OFFSET 20 ROWS
                // and returns every later row.
                if (_top.HasValue)
                {
                    sql += $" FETCH NEXT {_top.Value} ROWS ONLY";
                }
            }

            return sql;
        }

        private string BuildInsert()
        {
            if (_sets.Count == 0 && _rawSets.Count == 0)
            {
                throw new InvalidOperationException("No columns provided to insert. Use Set() or SetRaw() first.");
            }

            var columnNames = new List<string>();
            var paramPlaceholders = new List<string>();

            // Placeholders use the raw key, not the escaped name, so column "Name" binds @Name;
            // values are copied into Parameters here, so read Parameters after Build.
            foreach (var kvp in _sets)
            {
                columnNames.Add(EscapeIdentifier(kvp.Key));
                paramPlaceholders.Add("@" + kvp.Key);
                Parameters[kvp.Key] = kvp.Value;
            }

            // Raw columns follow all parameter columns, keeping names and values in matching
            // positions.
            foreach (var kvp in _rawSets)
            {
                columnNames.Add(EscapeIdentifier(kvp.Key));
                paramPlaceholders.Add(kvp.Value);
            }

            // Example: Insert("Users").Set("Name", x).SetRaw("Created", "GETDATE()") builds INSERT
            // INTO [Users] ([Name], [Created]) VALUES (@Name, GETDATE()).
            return $"INSERT INTO {EscapeIdentifier(_table)} ({string.Join(", ", columnNames)}) VALUES ({string.Join(", ", paramPlaceholders)})";
        }

        private string BuildUpdate()
        {
            if (_sets.Count == 0 && _rawSets.Count == 0)
            {
                throw new InvalidOperationException("No columns provided to update. Use Set() or SetRaw() first.");
            }

            var setClauses = new List<string>();

            foreach (var kvp in _sets)
            {
                setClauses.Add(EscapeIdentifier(kvp.Key) + " = @" + kvp.Key);
                Parameters[kvp.Key] = kvp.Value;
            }

            foreach (var kvp in _rawSets)
            {
                setClauses.Add(EscapeIdentifier(kvp.Key) + " = " + kvp.Value);
            }

            var sql = $"UPDATE {EscapeIdentifier(_table)} SET {string.Join(", ", setClauses)}";

            // With no Where call the statement has no WHERE and updates every row.
            if (_wheres.Count > 0)
            {
                sql += " WHERE " + string.Join(" AND ", _wheres);
            }

            return sql;
        }

        private string BuildDelete()
        {
            var sql = $"DELETE FROM {EscapeIdentifier(_table)}";
            if (_wheres.Count > 0)
            {
                sql += " WHERE " + string.Join(" AND ", _wheres);
            }
            return sql;
        }

        private string BuildUpsert()
        {
            // A null match list counts as zero entries and throws here rather than in the loop
            // below.
            if ((_upsertMatchColumns?.ToArray() ?? []).Length == 0)
            {
                throw new InvalidOperationException("At least one match column must be specified for Upsert.");
            }

            var columns = _upsertUpdateColumns?.ToArray() ?? [];
            if (columns.Length == 0)
            {
                throw new InvalidOperationException("At least one update column must be specified for Upsert.");
            }

            var setClauses = new List<string>();
            var insertColumns = new List<string>();
            var insertValues = new List<string>();
            var matchClauses = new List<string>();

            // Example: match "Id" with update "Name" and "Modified = GETDATE()" gives WHERE [Id] =
            // @Id, SET [Name] = @Name, [Modified] = GETDATE(), and INSERT ([Id], [Name],
            // [Modified]) VALUES (@Id, @Name, GETDATE()).
            foreach (var columnDef in _upsertMatchColumns)
            {
                if (columnDef.Contains("="))
                {
                    // Splits at the first "=" only, so any later "=" stays in the value text.
                    var parts = columnDef.Split(['='], 2);
                    var col = parts[0].Trim();
                    var val = parts[1].Trim();

                    matchClauses.Add($"{EscapeIdentifier(col)} = {val}");
                    insertColumns.Add(EscapeIdentifier(col));
                    insertValues.Add(val);
                }
                else
                {
                    matchClauses.Add($"{EscapeIdentifier(columnDef)} = @{columnDef}");
                    insertColumns.Add(EscapeIdentifier(columnDef));
                    insertValues.Add("@" + columnDef);
                }
            }

            // Parse update columns and construct clauses
            foreach (var columnDef in _upsertUpdateColumns)
            {
                // Parsed like the match columns and appended after them, so the INSERT lists both
                // groups.
                if (columnDef.Contains("="))
                {
                    var parts = columnDef.Split(['='], 2);
                    var col = parts[0].Trim();
                    var val = parts[1].Trim();

                    setClauses.Add($"{EscapeIdentifier(col)} = {val}");
                    insertColumns.Add(EscapeIdentifier(col));
                    insertValues.Add(val);
                }
                else
                {
                    setClauses.Add($"{EscapeIdentifier(columnDef)} = @{columnDef}");
                    insertColumns.Add(EscapeIdentifier(columnDef));
                    insertValues.Add("@" + columnDef);
                }
            }

            var setSql = string.Join(", ", setClauses);
            var matchSql = string.Join(" AND ", matchClauses);
            var columnSql = string.Join(", ", insertColumns);
            var valuesSql = string.Join(", ", insertValues);

            // IF EXISTS then UPDATE or INSERT is two statements; the transaction and the UPDLOCK,
            // HOLDLOCK hint keep the key locked between them, so concurrent calls cannot both take
            // the INSERT path.
            return $@"
                SET XACT_ABORT ON;
                BEGIN TRAN;
                IF EXISTS (SELECT 1 FROM {EscapeIdentifier(_table)} WITH (UPDLOCK, HOLDLOCK) WHERE {matchSql})
                BEGIN
                    UPDATE {EscapeIdentifier(_table)}
                    SET {setSql}
                    WHERE {matchSql};
                END
                ELSE
                BEGIN
                    INSERT INTO {EscapeIdentifier(_table)} ({columnSql})
                    VALUES ({valuesSql});
                END
                COMMIT TRAN;";
        }
    }

    /// <summary>
    /// Let a builder chain end in a call on an IRepository, passing the builder itself rather than
    /// built text.
    /// </summary>
    public static class SqlQueryBuilderExtensions
    {
        public static int Execute(this SqlQueryBuilder builder, IRepository repo) => repo.Execute(builder);
        public static PagedData<T> GetPagedData<T>(this SqlQueryBuilder builder, IRepository repo) => repo.GetPagedData<T>(builder);
    }
}
