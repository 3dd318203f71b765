/*
 * Builds SELECT text from a query specification and runs SQL commands into DataTables or DataSets.
 * The builders check the table name, then paste Columns, Predicate and OrderBy in as given. Values
 * inside a predicate must therefore be parameter names such as @Id, filled from the parameter list
 * passed to the Get methods. Each Get method creates one SqlCommand, binds each string parameter
 * (null becomes DBNull), runs a reader and loads it, disposing reader and command. The connection
 * is used as passed and must already be open, since ExecuteReader throws on a closed one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using ELVIREN.Shared.Domain.Abstraction;
using ELVIREN.Shared.Domain.Validations;
using ELVIREN.Shared.Domain.ValueObjects;

namespace ELVIREN.Shared.Infrastructure.Extensions;

/// <summary>
/// Turns query specifications into SQL Server text and loads query results into DataTables and
/// DataSets. Values always travel as parameters; only checked names and the specification's own
/// clauses are written into the text.
/// </summary>
public static class SqlExtensions
{
    /// <summary>
    /// SELECT [TOP (Limit)] Columns FROM TableName [WHERE Predicate] [ORDER BY OrderBy].
    /// </summary>
    public static string BuildQuery<T>(this IDatabaseQuerySpecification<T> specs)
    {
        SqlValidations.ValidateTableName(specs.TableName);
        // A Limit of 0 or less means no TOP; for example, Limit 50 gives "SELECT TOP (50) Columns
        // FROM Table".
        var top = specs.Limit > 0 ? $"TOP ({specs.Limit}) " : "";
        // Where returns either nothing or text starting with a space, so it can be appended
        // directly after the table name.
        var sql = $"SELECT {top}{specs.Columns} FROM {specs.TableName}{Where(specs)}";
        return string.IsNullOrWhiteSpace(specs.OrderBy) ? sql : $"{sql} ORDER BY {specs.OrderBy}";
    }

    /// <summary>
    /// One batch: sets the @TotalRows output parameter to the number of matching rows, then selects
    /// the page at @Offset of @PageSize rows.
    /// </summary>
    public static string BuildQueryForPagedData<T>(this IDatabaseQuerySpecification<T> specs) where T : SearchCriteria
    {
        SqlValidations.ValidateTableName(specs.TableName);
        var orderBy = specs.OrderBy;
        if (string.IsNullOrWhiteSpace(orderBy))
        {
            var sortColumn = specs.Parameters.SortColumn;
            if (string.IsNullOrWhiteSpace(sortColumn))
            {
                // SQL Server requires ORDER BY for OFFSET/FETCH; ORDER BY (SELECT NULL) meets that
                // without choosing an order, so which rows land on a page is not fixed between
                // runs.
                orderBy = "(SELECT NULL)";
            }
            else
            {
                // The sort column comes from search criteria, so it passes the same name check as
                // a table name before being written into the text.
                SqlValidations.ValidateTableName(sortColumn);
                // SortOrder is trimmed and compared ignoring case; " desc " gives DESC, while
                // null, "down" or anything else gives ASC.
                var direction = string.Equals(specs.Parameters.SortOrder?.Trim(), "DESC", StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC";
                orderBy = $"{sortColumn} {direction}";
            }
        }

        var where = Where(specs);
        // Both statements share the same WHERE, so @TotalRows counts every match while the second
        // statement returns one page. The caller must add @TotalRows as an output parameter and
        // supply @Offset and @PageSize.
        return $"SELECT @TotalRows = COUNT(*) FROM {specs.TableName}{where};\n" +
               $"SELECT {specs.Columns} FROM {specs.TableName}{where} ORDER BY {orderBy} OFFSET @Offset ROWS FETCH NEXT @PageSize ROWS ONLY;";
    }

    private static string Where<T>(IDatabaseQuerySpecification<T> specs)
        => string.IsNullOrWhiteSpace(specs.Predicate) ? "" : " WHERE " + specs.Predicate;

    public static DataTable GetDataTable(this SqlConnection connection, string query, CommandType commandType, int timeout)
        => connection.GetDataTable(query, null, commandType, timeout);

    public static DataTable GetDataTable(this SqlConnection connection, string query, IEnumerable<KeyValuePair<string, string>>? parameters, CommandType commandType, int timeout)
    {
        using var cmd = CreateCommand(connection, query, parameters, commandType, timeout);
        return LoadTable(cmd.ExecuteReader());
    }

    public static Task<DataTable> GetDataTableAsync(this SqlConnection connection, string query, CommandType commandType, int timeout, CancellationToken ct = default)
        => connection.GetDataTableAsync(query, null, commandType, timeout, ct);

    public static async Task<DataTable> GetDataTableAsync(this SqlConnection connection, string query, IEnumerable<KeyValuePair<string, string>>? parameters, CommandType commandType, int timeout, CancellationToken ct = default)
    {
        using var cmd = CreateCommand(connection, query, parameters, commandType, timeout);
        return LoadTable(await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false));
    }

    public static DataSet GetDataSet(this SqlConnection connection, string query, IEnumerable<KeyValuePair<string, string>>? parameters, CommandType commandType, int timeout)
    {
        using var cmd = CreateCommand(connection, query, parameters, commandType, timeout);
        return LoadDataSet(cmd.ExecuteReader());
    }

    public static async Task<DataSet> GetDataSetAsync(this SqlConnection connection, string query, IEnumerable<KeyValuePair<string, string>>? parameters, CommandType commandType, int timeout, CancellationToken ct = default)
    {
        using var cmd = CreateCommand(connection, query, parameters, commandType, timeout);
        return LoadDataSet(await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false));
    }

    private static SqlCommand CreateCommand(SqlConnection connection, string query, IEnumerable<KeyValuePair<string, string>>? parameters, CommandType commandType, int timeout)
    {
        var cmd = new SqlCommand(query, connection) { CommandType = commandType, CommandTimeout = timeout };
        // A null parameter list runs the command without parameters.
        foreach (var parameter in parameters ?? [])
        {
            // AddWithValue takes its type from the value, so every parameter is sent as a string
            // and SQL Server converts it where it meets a column of another type.
            cmd.Parameters.AddWithValue(parameter.Key, (object?)parameter.Value ?? DBNull.Value);
        }
        return cmd;
    }

    private static DataTable LoadTable(DbDataReader reader)
    {
        using (reader)
        {
            var table = new DataTable();
            // Only the first result set becomes the table; use the DataSet methods for queries
            // that return several.
            table.Load(reader);
            return table;
        }
    }

    /// <summary>
    /// One table per result set, in the order the query returns them.
    /// </summary>
    private static DataSet LoadDataSet(DbDataReader reader)
    {
        using (reader)
        {
            var dataSet = new DataSet();
            // DataTable.Load moves the reader to the next result set, and closes it after the last.
            while (!reader.IsClosed)
            {
                var table = new DataTable();
                table.Load(reader);
                // A result set with no rows still adds a table, so table positions in the DataSet
                // match result-set positions in the query.
                dataSet.Tables.Add(table);
            }
            return dataSet;
        }
    }
}
