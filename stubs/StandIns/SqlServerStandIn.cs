// Stand-in for SQL Server, which can't run here: an IRepository over one SQLite file, with the
// file attached again as "dbo" so that dbo.X and X are one table. A stored procedure is a row of
// the table StandInProcedures(Name, Body) whose Body is SQLite SQL, run with the call's parameters.
// Only the members the application calls work; the others throw NotSupportedException.
using System.Data;
using Dapper;
using Microsoft.Data.Sqlite;
using ELVIREN.Shared.Application.Builders;
using ELVIREN.Shared.Application.Repositories;
using ELVIREN.Shared.Domain.Abstraction;
using ELVIREN.Shared.Domain.ValueObjects;
using ELVIREN.Shared.Infrastructure.Extensions;

namespace StandIns;

public class SqlServerStandIn(string connectionString) : IRepository
{
    // A pooled connection would keep "dbo" attached, and attaching it again fails.
    private readonly string _connectionString = new SqliteConnectionStringBuilder(connectionString) { Pooling = false }.ToString();

    /// <summary>
    /// Makes the database file fresh from a seed script.
    /// </summary>
    public static void Create(string file, string seedScript)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file))!);
        File.Delete(file);
        using var connection = new SqliteConnection($"Data Source={file};Pooling=False");
        connection.Open();
        connection.Execute(seedScript);
    }

    private SqliteConnection Open()
    {
        var connection = new SqliteConnection(_connectionString);
        connection.Open();
        connection.Execute("ATTACH DATABASE @file AS dbo", new { file = connection.DataSource });
        return connection;
    }

    /// <summary>
    /// A procedure's SQL; names are looked up without brackets and without the dbo schema.
    /// </summary>
    private static string Sql(SqliteConnection connection, string query, CommandType commandType)
    {
        // Text commands run as given, so their SQL must be SQLite's, where the SQL Server
        // repository would take T-SQL.
        if (commandType != CommandType.StoredProcedure)
        {
            return query;
        }

        var name = query.Replace("[", "").Replace("]", "");
        name = name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase) ? name[4..] : name;
        // A name with no row in StandInProcedures throws InvalidOperationException here, where SQL
        // Server reports an unknown procedure through SqlClient as a SqlException.
        return connection.QuerySingleOrDefault<string>("SELECT Body FROM StandInProcedures WHERE Name = @name", new { name })
               ?? throw new InvalidOperationException($"Could not find stored procedure '{query}'.");
    }

    public IEnumerable<T> GetData<T>(IDatabaseQuerySpecification specs)
    {
        using var connection = Open();
        return connection.Query<T>(specs.BuildQuery(), specs.Parameters).ToArray();
    }

    public async Task<T[]> GetDataAsync<T>(string procedure, object parameters = null!)
    {
        using var connection = Open();
        return (await connection.QueryAsync<T>(Sql(connection, procedure, CommandType.StoredProcedure), parameters)).ToArray();
    }

    public async Task<int> ExecuteAsync(string query, object parameters = null!, CommandType commandType = CommandType.Text)
    {
        using var connection = Open();
        return await connection.ExecuteAsync(Sql(connection, query, commandType), parameters);
    }

    public async Task<DataSet> GetDataSetUsingSPAsync(string query, IEnumerable<KeyValuePair<string, string>> parameters, CommandType commandType = CommandType.Text, CancellationToken ct = default)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = Sql(connection, query, commandType);
        foreach (var parameter in parameters)
        {
            command.Parameters.AddWithValue(parameter.Key, (object?)parameter.Value ?? DBNull.Value);
        }
        using var reader = await command.ExecuteReaderAsync(ct);
        var dataSet = new DataSet();
        // DataTable.Load moves the reader to the next result set, and closes it after the last. A
        // column declared DATETIME is typed before the load, which converts its text, so it comes
        // back as DateTime, as SQL Server's would.
        while (!reader.IsClosed)
        {
            var table = dataSet.Tables.Add();
            for (var i = 0; i < reader.FieldCount; i++)
            {
                table.Columns.Add(reader.GetName(i), reader.GetDataTypeName(i) == "DATETIME" ? typeof(DateTime) : reader.GetFieldType(i));
            }
            table.Load(reader);
        }
        return dataSet;
    }

    public async Task<DataTable> GetDataTableUsingSPAsync(string query, IEnumerable<KeyValuePair<string, string>> parameters, CommandType commandType = CommandType.Text, CancellationToken ct = default)
        => (await GetDataSetUsingSPAsync(query, parameters, commandType, ct)).Tables[0];

    public Task<int> InsertRecords(string tableName, string columnNames, string values, object parameters)
        => ExecuteAsync($"INSERT INTO {tableName} ({columnNames}) VALUES ({values})", parameters);

    public Task<int> InsertRecords(string procedureName, object parameter = null!)
        => ExecuteAsync(procedureName, parameter, CommandType.StoredProcedure);

    public int Delete(string tableName, string predicate = "1=0", object parameters = null!) => throw new NotSupportedException();
    public int ExecuteProcedure(string procedureName, object parameter) => throw new NotSupportedException();
    public IEnumerable<T> GetData<T>(string procedureName, object parameter) => throw new NotSupportedException();
    public PagedData<T> GetPagedData<T>(IDatabaseQuerySpecification<SearchCriteria> specs) => throw new NotSupportedException();
    public PagedData<T> GetPagedData<T>(IDatabaseQuerySpecification<AppSearchCriteria> specs) => throw new NotSupportedException();
    public PagedData<T> GetPagedData<T, TSearch>(IDatabaseQuerySpecification<TSearch> specs) where TSearch : SearchCriteria => throw new NotSupportedException();
    public PagedData<T> GetPagedData<T>(SqlQueryBuilder builder) => throw new NotSupportedException();
    public T GetSingleData<T>(IDatabaseQuerySpecification specs) => throw new NotSupportedException();
    public T GetSingleData<T>(string procedureName, object parameter) => throw new NotSupportedException();
    public DataTable GetSchema(string tableName, string[] compareColumns = null!) => throw new NotSupportedException();
    public DataSet GetSchema(IDictionary<string, string[]> tablesColumns) => throw new NotSupportedException();
    public int PutData(string tableName, string columns, string values, object data) => throw new NotSupportedException();
    public int InsertBulk<T>(string tableName, IEnumerable<T> data) => throw new NotSupportedException();
    public int InsertBulkCopy<T>(string tableName, IEnumerable<T> data) => throw new NotSupportedException();
    public int InsertBulkCopy(string tableName, DataTable data) => throw new NotSupportedException();
    public int InsertBulkCopy(DataSet data) => throw new NotSupportedException();
    public int Update(string tableName, string[] setColumns, string[] setValues, string predicate, object parameters = null!) => throw new NotSupportedException();
    public int UpdateOrInsert(string tableName, object parameters, IEnumerable<string> matchColumns, IEnumerable<string> updateColumns = null!) => throw new NotSupportedException();
    public IEnumerable<T> Query<T>(SqlQueryBuilder builder) => throw new NotSupportedException();
    public T QueryFirstOrDefault<T>(SqlQueryBuilder builder) => throw new NotSupportedException();
    public int Execute(SqlQueryBuilder builder) => throw new NotSupportedException();
    public int ExecuteBulk<T>(SqlQueryBuilder builder, IEnumerable<T> data) => throw new NotSupportedException();
    public T ExecuteScalar<T>(SqlQueryBuilder builder) => throw new NotSupportedException();
    public T ExecuteScalar<T>(string procedureName, object parameters) => throw new NotSupportedException();
    public IEnumerable<T> DequeueBatch<T>(string tableName, int batchSize, IEnumerable<string> columns) => throw new NotSupportedException();
    public Task<IEnumerable<T>> DequeueBatchAsync<T>(string tableName, int batchSize, IEnumerable<string> columns) => throw new NotSupportedException();
    public Task<T[]> GetDataAsync<T>(IDatabaseQuerySpecification specs) => throw new NotSupportedException();
    public Task<T> GetSingleValue<T>(IDatabaseQuerySpecification specs) => throw new NotSupportedException();
    public Task<T[]> QueryAsync<T>(string query, object parameters = null!, CommandType commandType = CommandType.Text) => throw new NotSupportedException();
    public Task<T> ExecuteScalarAsync<T>(string query, object parameters = null!, CommandType commandType = CommandType.Text) => throw new NotSupportedException();
    public DataTable GetDataTableUsingSP(string query, IEnumerable<KeyValuePair<string, string>> parameters, CommandType commandType = CommandType.Text) => throw new NotSupportedException();
    public DataTable GetDataTable(string tableName, string columns = "*", string predicate = "1=1") => throw new NotSupportedException();
    public Task<DataTable> GetDataTableAsync(string tableName, string columns = "*", string predicate = "1=1", CancellationToken ct = default) => throw new NotSupportedException();
    public DataSet GetDataSetUsingSP(string query, IEnumerable<KeyValuePair<string, string>> parameters, CommandType commandType = CommandType.Text) => throw new NotSupportedException();
    public Task<int> InsertByStructuredType(string procedureName, string parameterName, string typeName, DataTable table, object additionalParameters = null!, int? commandTimeout = null, CancellationToken ct = default) => throw new NotSupportedException();
    public Task<int> InsertByStructuredTypeAsync(string procedureName, string parameterName, string typeName, DataTable table, object additionalParameters = null!, int? commandTimeout = null, CancellationToken ct = default) => throw new NotSupportedException();
    public Task<int> InsertByStructuredType<T>(string procedureName, string parameterName, string typeName, IEnumerable<T> data, object additionalParameters = null!, int? commandTimeout = null, CancellationToken ct = default) => throw new NotSupportedException();
    public Task<int> InsertByStructuredTypeAsync<T>(string procedureName, string parameterName, string typeName, IEnumerable<T> data, object additionalParameters = null!, int? commandTimeout = null, CancellationToken ct = default) => throw new NotSupportedException();
    public Task<int> WriteRowsAsync(DataTable input, CancellationToken ct = default) => throw new NotSupportedException();
    public Task<int> WriteRows(DataTable input, Action<DataTable, DataColumnCollection> mapDefaultValues, CancellationToken ct = default) => throw new NotSupportedException();
    public Task<int> WriteToStagingRows(DataTable input, CancellationToken ct = default) => throw new NotSupportedException();
    public Task<int> WriteToStagingRows(DataTable input, Action<DataTable, DataColumnCollection> mapDefaultValues, CancellationToken ct = default) => throw new NotSupportedException();
    public Task<int> WriteRowsAsync(IEnumerable<IDictionary<string, object>> input, string tableName, CancellationToken ct = default) => throw new NotSupportedException();
    public Task<int> WriteRowsAsync(IEnumerable<IDictionary<string, object>> input, string tableName, Action<IDictionary<string, object>> mapRow, CancellationToken ct = default) => throw new NotSupportedException();
    public Task<int> WriteToStagingRowsAsync(IEnumerable<IDictionary<string, object>> input, string tableName, CancellationToken ct = default) => throw new NotSupportedException();
    public Task<int> WriteToStagingRowsAsync(IEnumerable<IDictionary<string, object>> input, string tableName, Action<IDictionary<string, object>> mapRow, CancellationToken ct = default) => throw new NotSupportedException();
    public Task<int> WriteRows(DataTable input, string tableName, Action<DataTable, DataColumnCollection> mapDefaultValues, CancellationToken ct = default) => throw new NotSupportedException();
    public Task<int> MergeStagingRows(string appName, string tableName, string bigId) => throw new NotSupportedException();
    public Task CreateStagingTable() => throw new NotSupportedException();
    public Task<int> Update(string procedureName, object parameters = null!) => throw new NotSupportedException();
    public Task<int> Update(string tableName, object parameter, string[] columns, string[] values, string[] identityColumns) => throw new NotSupportedException();
    public Task<int> UpdateOrInsert(string tableName, object parameter, string[] columns, string[] values, string[] identityColumns) => throw new NotSupportedException();
    public Task<int> DeleteRecords(string tableName, string bigId) => throw new NotSupportedException();
    public Task<int> DeleteRecords(string tableName, string predicate, object parameter) => throw new NotSupportedException();
}
