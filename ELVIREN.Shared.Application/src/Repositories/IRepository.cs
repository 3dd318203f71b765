using ELVIREN.Shared.Application.Builders;
using ELVIREN.Shared.Domain.Abstraction;
using ELVIREN.Shared.Domain.ValueObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace ELVIREN.Shared.Application.Repositories
{
    public interface IRepository
    {
        /// <summary>
        /// The default predicate "1=0" is false for every row in SQL, so a call that omits the
        /// predicate matches and deletes nothing. Pass an explicit predicate to delete rows.
        /// </summary>
        [System.Obsolete("Use the new SqlQueryBuilder methods instead for more flexibility.")]
        int Delete(
            string tableName,
            string predicate = "1=0",
            object parameters = null);

        /// <summary>
        /// This returns an int, unlike GetData and GetSingleData, which map rows from the same kind
        /// of procedure call.
        /// </summary>
        int ExecuteProcedure(string procedureName, object parameter);

        /// <summary>
        /// This overload is specification-driven. The overload below it runs a stored procedure by
        /// name.
        /// </summary>
        IEnumerable<T> GetData<T>(IDatabaseQuerySpecification specs);

        IEnumerable<T> GetData<T>(string procedureName, object parameter);

        /// <summary>
        /// There are overloads for SearchCriteria, AppSearchCriteria and a generic TSearch.
        /// Overload resolution picks one by the static type of specs, so changing a variable's
        /// declared type can change which method runs.
        /// </summary>
        PagedData<T> GetPagedData<T>(IDatabaseQuerySpecification<SearchCriteria> specs);

        PagedData<T> GetPagedData<T>(IDatabaseQuerySpecification<AppSearchCriteria> specs);

        /// <summary>
        /// This is the general form behind the SearchCriteria and AppSearchCriteria overloads.
        /// TSearch is limited to SearchCriteria or a type derived from it.
        /// </summary>
        PagedData<T> GetPagedData<T, TSearch>(IDatabaseQuerySpecification<TSearch> specs) where TSearch : SearchCriteria;
        /// <summary>
        /// This is the paged counterpart to Query for the SqlQueryBuilder style. Unlike the other
        /// GetPagedData overloads, no search criteria type is involved.
        /// </summary>
        PagedData<T> GetPagedData<T>(SqlQueryBuilder builder);

        /// <summary>
        /// This is the single-value counterpart to GetData, with the same specification and
        /// procedure overload pair.
        /// </summary>
        T GetSingleData<T>(IDatabaseQuerySpecification specs);

        T GetSingleData<T>(string procedureName, object parameter);

        /// <summary>
        /// The compareColumns default is null, so callers may leave it out. Keep that default so
        /// existing callers still compile.
        /// </summary>
        DataTable GetSchema(string tableName, string[] compareColumns = null);

        /// <summary>
        /// This is the multi-table form. Each dictionary key is a table name paired with its column
        /// list, and the result comes back as a DataSet rather than a single DataTable.
        /// </summary>
        DataSet GetSchema(IDictionary<string, string[]> tablesColumns);

        /// <summary>
        /// The columns and values are passed as plain strings beside a data object. Keep the order
        /// of names in columns the same as the order of entries in values.
        /// </summary>
        [System.Obsolete("Use the new SqlQueryBuilder methods instead for more flexibility.")]
        int PutData(
            string tableName,
            string columns,
            string values,
            object data);

        /// <summary>
        /// InsertBulk and InsertBulkCopy share the same signature and documentation, so only the
        /// name tells callers which one they get.
        /// </summary>
        int InsertBulk<T>(
            string tableName,
            IEnumerable<T> data);

        /// <inheritdoc cref="IRepository.InsertBulk{T}(string,IEnumerable{T})" />
        int InsertBulkCopy<T>(
                string tableName,
                IEnumerable<T> data);

        /// <param name="data">
        /// The table to insert.ColumnMappings.Clear() should be called before calling this method.
        /// </param>
        /// <inheritdoc cref="IRepository.InsertBulk{T}(string,IEnumerable{T})" />
        int InsertBulkCopy(
            string tableName,
            DataTable data);

        /// <summary>
        /// This overload takes a whole DataSet, so several tables can be passed in one call. The
        /// other InsertBulkCopy overloads take one tableName each.
        /// </summary>
        int InsertBulkCopy(
            DataSet data);

        /// <summary>
        /// There is no default for the predicate here, unlike Delete, so every caller must state
        /// which rows to change. The setColumns and setValues arrays are separate arrays paired by
        /// position.
        /// </summary>
        [System.Obsolete("Use the new SqlQueryBuilder methods instead for more flexibility.")]
        int Update(
            string tableName,
            string[] setColumns,
            string[] setValues,
            string predicate,
            object parameters = null);

        /// <param name="tableName">the table name of the table to update.</param>
        /// <param name="updateColumns">the columns to update. If null, all columns except the identity columns will be updated.</param>
        /// <param name="matchColumns">the columns used in the where clause to check for existence.</param>
        /// <param name="parameters">the parameters to use in the update/insert. The parameters will be created from this all properties in this object.</param>
        /// <returns>The number of records updated or inserted or -1 if an error occurred.</returns>
        int UpdateOrInsert(
            string tableName,
            object parameters,
            IEnumerable<string> matchColumns,
            IEnumerable<string> updateColumns = null);

        /// <summary>
        /// Queries the database using the provided <see cref="SqlQueryBuilder"/> and returns the results mapped to type <typeparamref name="T"/>.
        /// </summary>
        IEnumerable<T> Query<T>(SqlQueryBuilder builder);

        /// <summary>
        /// Queries the database using the provided <see cref="SqlQueryBuilder"/> and returns the first result mapped to type <typeparamref name="T"/> or default value if no result is found.
        /// </summary>
        T QueryFirstOrDefault<T>(SqlQueryBuilder builder);

        /// <summary>
        /// Executes the command with the provided <see cref="SqlQueryBuilder"/> instance.
        /// </summary>
        int Execute(SqlQueryBuilder builder);

        /// <summary>
        /// Executes the query with the provided <see cref="SqlQueryBuilder"/> instance as a bulk insert/update.
        /// </summary>
        int ExecuteBulk<T>(SqlQueryBuilder builder, IEnumerable<T> data);

        /// <summary>
        /// Executes the query with the provided <see cref="SqlQueryBuilder"/> instance and returns the first column of the first row in the result set returned by the query.
        /// </summary>
        T ExecuteScalar<T>(SqlQueryBuilder builder);

        /// <summary>
        /// Executes stored procedure and returns the first column of the first row in the result set returned by the query.
        /// </summary>
        T ExecuteScalar<T>(
            string procedureName,
            object parameters);

        /// <summary>
        /// Dequeue the batch number of records to process.
        /// </summary>
        /// <typeparam name="T">type of the record</typeparam>
        /// <param name="tableName">table name of the queue</param>
        /// <param name="batchSize">number of records to dequeue and process</param>
        /// <param name="columns">the columns to dequeue</param>
        IEnumerable<T> DequeueBatch<T>(
            string tableName,
            int batchSize,
            IEnumerable<string> columns);

        /// <summary>
        /// Asynchronous version of DequeueBatch.
        /// </summary>
        /// <inheritdoc cref="IRepository.DequeueBatch{T}(string,int,System.Collections.Generic.IEnumerable{string})"/>
        Task<IEnumerable<T>> DequeueBatchAsync<T>(
            string tableName,
            int batchSize,
            IEnumerable<string> columns);

        /// <summary>
        /// The async readers return T[] where the sync readers return IEnumerable&lt;T&gt;. The
        /// results are therefore already materialized when the task completes.
        /// </summary>
        Task<T[]> GetDataAsync<T>(IDatabaseQuerySpecification specs);

        /// <summary>
        /// The parameters default to null, so a procedure with no inputs can be called with just
        /// its name. The sync GetData overload has no such default.
        /// </summary>
        Task<T[]> GetDataAsync<T>(string procedure, object parameters = null);

        /// <summary>
        /// This is the async form of GetSingleData, even though its name does not say so and it has
        /// no Async suffix.
        /// </summary>
        Task<T> GetSingleValue<T>(IDatabaseQuerySpecification specs);

        /// <summary>
        /// Executes the specified query with the specified parameters.
        /// </summary>
        /// <typeparam name="T">the query View object</typeparam>
        /// <param name="query">the parameterized query to execute</param>
        /// <param name="parameters">the input parameters for the query</param>
        /// <param name="commandType">if <see cref="CommandType.StoredProcedure"/> the query should be stored procedure</param>
        Task<T[]> QueryAsync<T>(
            string query,
            object parameters = null,
            CommandType commandType = CommandType.Text);

        /// <summary>
        /// Executes the specified <paramref name="query"/> with the input <paramref name="parameters"/>. Returns value indication whether the query is successful.
        /// </summary>
        /// <param name="query">the parameterized query to execute</param>
        /// <param name="parameters">the input parameters</param>
        /// <param name="commandType">if <see cref="CommandType.StoredProcedure"/> the query should be stored procedure</param>
        Task<int> ExecuteAsync(
            string query,
            object parameters = null,
            CommandType commandType = CommandType.Text);

        /// <summary>
        /// Executes the specified <paramref name="query"/> with the input <paramref name="parameters"/>. Returns the first element in the table.
        /// </summary>
        /// <param name="query">the parameterized query to execute</param>
        /// <param name="parameters">the input parameters</param>
        /// <param name="commandType">if <see cref="CommandType.StoredProcedure"/> the query should be stored procedure</param>
        Task<T> ExecuteScalarAsync<T>(
            string query,
            object parameters = null,
            CommandType commandType = CommandType.Text);

        /// <summary>
        /// Executes the specified <paramref name="query"/> as stored procedure with the input <paramref name="parameters"/>.
        /// </summary>
        /// <param name="query">the stored procedure name</param>
        /// <param name="parameters">the input parameters for the stored procedure</param>
        /// <param name="commandType">if <see cref="CommandType.StoredProcedure"/> the query should be stored procedure</param>
        /// <returns>The loaded <see cref="DataTable"/></returns>
        DataTable GetDataTableUsingSP(
            string query,
            IEnumerable<KeyValuePair<string, string>> parameters,
            CommandType commandType = CommandType.Text);

        /// <summary>
        /// Executes the specified <paramref name="query"/> as stored procedure with the input <paramref name="parameters"/>.
        /// </summary>
        /// <param name="query">the stored procedure name</param>
        /// <param name="parameters">the input parameters for the stored procedure</param>
        /// <param name="commandType">if <see cref="CommandType.StoredProcedure"/> the query should be stored procedure</param>
        Task<DataTable> GetDataTableUsingSPAsync(
            string query,
            IEnumerable<KeyValuePair<string, string>> parameters,
            CommandType commandType = CommandType.Text,
            CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// Returns the contents of the specified table.<br/>
        /// The table name can be in format of databaseName.schemaName.tableName or schemaName.tableName.
        /// </summary>
        /// <param name="tableName">The table name to retrieve the content from.</param>
        /// <param name="columns">The list of columns of the table to retrieve. The format is the same you'd specify when generating a SELECT query.</param>
        /// <param name="predicate">The where clause predicate to filter the data. The format is the same you'd specify when generating a SELECT query.</param>
        DataTable GetDataTable(string tableName, string columns = "*", string predicate = "1=1");

        /// <inheritdoc cref="IRepository.GetDataTable(string,string,string)"/>
        Task<DataTable> GetDataTableAsync(
            string tableName,
            string columns = "*",
            string predicate = "1=1",
            CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// Executes the specified <paramref name="query"/> as stored procedure with the input <paramref name="parameters"/>.
        /// </summary>
        /// <param name="query">the stored procedure name</param>
        /// <param name="parameters">the input parameters for the stored procedure</param>
        /// <param name="commandType">if <see cref="CommandType.StoredProcedure"/> the query should be stored procedure</param>
        /// <returns>The loaded <see cref="DataSet"/></returns>
        DataSet GetDataSetUsingSP(
            string query,
            IEnumerable<KeyValuePair<string, string>> parameters,
            CommandType commandType = CommandType.Text);

        /// <summary>
        /// Executes the specified <paramref name="query"/> as stored procedure with the input <paramref name="parameters"/>.
        /// </summary>
        /// <param name="query">the stored procedure name</param>
        /// <param name="parameters">the input parameters for the stored procedure</param>
        /// <param name="commandType">if <see cref="CommandType.StoredProcedure"/> the query should be stored procedure</param>
        Task<DataSet> GetDataSetUsingSPAsync(
            string query,
            IEnumerable<KeyValuePair<string, string>> parameters,
            CommandType commandType = CommandType.Text,
            CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// This method and the next are both asynchronous but are not named with Async. They are
        /// told apart only by their parameter lists.
        /// </summary>
        Task<int> InsertRecords(
            string tableName,
            string columnNames,
            string values,
            object parameters);

        /// <summary>
        /// With parameter left as null, only the procedure name is supplied.
        /// </summary>
        Task<int> InsertRecords(string procedureName, object parameter = null);

        /// <param name="procedureName">the stored procedure to use for inserting the records</param>
        /// <param name="parameterName">the name of the parameter to use if <paramref name="table"/> to insert</param>
        /// <param name="typeName">the name of the user defined type (UDTT) to use</param>
        /// <param name="table">the records to insert. The column names and order should match the list of columns in the UDTT</param>
        /// <param name="additionalParameters">any additional parameters required by the stored procedure</param>
        /// <param name="commandTimeout">the command timeout. If <see langword="null"/> the default timeout will be used</param>
        /// <param name="ct">the token to cancel the request</param>
        Task<int> InsertByStructuredType(
            string procedureName,
            string parameterName,
            string typeName,
            DataTable table,
            object additionalParameters = null,
            int? commandTimeout = default(int?),
            CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// This has the same signature as the InsertByStructuredType overload above. Callers can
        /// use either name.
        /// </summary>
        Task<int> InsertByStructuredTypeAsync(
            string procedureName,
            string parameterName,
            string typeName,
            DataTable table,
            object additionalParameters = null,
            int? commandTimeout = default(int?),
            CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// Inserts the <paramref name="data"/> using the specified stored <paramref name="procedureName"/>. The stored procedure then calls the actual insert stored procedure.
        /// </summary>
        /// <typeparam name="T">the type of data to insert</typeparam>
        /// <param name="procedureName">the stored procedure name</param>
        /// <param name="parameterName">the parameter name for the table value parameter</param>
        /// <param name="typeName">the name of the used defined/structured type</param>
        /// <param name="data">the data to pass as table valued parameter</param>
        /// <param name="additionalParameters">any additional parameters to pass to the stored procedure</param>
        /// <param name="commandTimeout">the command timeout</param>
        /// <param name="ct">the cancellation token</param>
        Task<int> InsertByStructuredType<T>(
            string procedureName,
            string parameterName,
            string typeName,
            IEnumerable<T> data,
            object additionalParameters = null,
            int? commandTimeout = default(int?),
            CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// This has the same signature as the generic InsertByStructuredType&lt;T&gt; above. The T
        /// items are passed as the table valued parameter.
        /// </summary>
        Task<int> InsertByStructuredTypeAsync<T>(
            string procedureName,
            string parameterName,
            string typeName,
            IEnumerable<T> data,
            object additionalParameters = null,
            int? commandTimeout = default(int?),
            CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// Writes the content of the <paramref name="input"/> DataTable to the table with the same name. The content is written in bulk and the name mapping is done automatically.
        /// </summary>
        /// <returns>the number of rows affected</returns>
        Task<int> WriteRowsAsync(
            DataTable input,
            CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// Like <see cref="WriteRowsAsync(DataTable, CancellationToken)"/> but allows customization of default values.
        /// </summary>
        /// <param name="mapDefaultValues">lets you map default values for writing. For example, setting the GetDate() or <see cref="System.DateTime.UtcNow"/> value for the CreateDateTime column</param>
        /// <returns>the number of rows affected</returns>
        Task<int> WriteRows(
            DataTable input,
            Action<DataTable, DataColumnCollection> mapDefaultValues,
            CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// This is the staging counterpart to WriteRowsAsync(DataTable). It has no tableName
        /// parameter, so the target comes from the DataTable itself.
        /// </summary>
        Task<int> WriteToStagingRows(
            DataTable input,
            CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// Like the overload above, but mapDefaultValues receives the table and its columns so
        /// callers can set values such as a creation time before writing.
        /// </summary>
        Task<int> WriteToStagingRows(
            DataTable input,
            Action<DataTable, DataColumnCollection> mapDefaultValues,
            CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// Each dictionary is one row, keyed by column name. The target table is named explicitly
        /// here, unlike the DataTable overloads.
        /// </summary>
        Task<int> WriteRowsAsync(
            IEnumerable<IDictionary<string, object>> input,
            string tableName,
            CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// mapRow is called with each row's dictionary, so callers can add or change values before
        /// the row is written.
        /// </summary>
        Task<int> WriteRowsAsync(
            IEnumerable<IDictionary<string, object>> input,
            string tableName,
            Action<IDictionary<string, object>> mapRow,
            CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// Writes the content of the <paramref name="input"/> dictionary to the table <paramref name="tableName"/>. The content is written in bulk and the name mapping is done automatically.
        /// </summary>
        Task<int> WriteToStagingRowsAsync(
            IEnumerable<IDictionary<string, object>> input,
            string tableName,
            CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// This is the staging form of the mapRow overload above and has the same per-row callback.
        /// </summary>
        Task<int> WriteToStagingRowsAsync(
            IEnumerable<IDictionary<string, object>> input,
            string tableName,
            Action<IDictionary<string, object>> mapRow,
            CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// Writes the rows of <paramref name="input"/> to the specified table for merging purpose.
        /// </summary>
        /// <param name="tableName">the table name to merge the content</param>
        /// <param name="mapDefaultValues">lets you map default values for writing. For example, setting the GetDate() or <see cref="System.DateTime.UtcNow"/> value for the CreateDateTime column</param>
        Task<int> WriteRows(
            DataTable input,
            string tableName,
            Action<DataTable, DataColumnCollection> mapDefaultValues,
            CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// This merges rows already written by the staging writers into their target. The staging
        /// write must therefore come before this call. The appName, tableName and bigId values are
        /// passed as strings.
        /// </summary>
        Task<int> MergeStagingRows(
            string appName,
            string tableName,
            string bigId);

        /// <summary>
        /// This takes no arguments and returns no count, so all its inputs come from the
        /// implementation.
        /// </summary>
        Task CreateStagingTable();

        /// <summary>
        /// This async overload runs a named procedure. The table-based Update overloads below take
        /// a table name instead.
        /// </summary>
        Task<int> Update(string procedureName, object parameters = null);

        /// <summary>Update the record(s) specified in <paramref name="tableName"/> with the provided arguments.</summary>
        /// <param name="tableName">The table name of the update.</param>
        /// <param name="parameter">Additional input parameters that aren't columns passed to the stored proc. Example: you may need current user</param>
        /// <param name="columns">The column names to update.</param>
        /// <param name="values">The values to update. Count must match of <paramref name="columns"/>.</param>
        /// <param name="identityColumns">If <paramref name="identityColumns"/> is null, defaults to using the table's primary key unless the column name is explicitly provided.</param>
        Task<int> Update(
            string tableName,
            object parameter,
            string[] columns,
            string[] values,
            string[] identityColumns);

        /// <summary>
        /// This has the same parameters as the Update above it, including the paired columns and
        /// values arrays. It is distinct from the sync UpdateOrInsert, which takes matchColumns as
        /// an IEnumerable.
        /// </summary>
        Task<int> UpdateOrInsert(
            string tableName,
            object parameter,
            string[] columns,
            string[] values,
            string[] identityColumns);

        /// <summary>
        /// This deletes by a single bigId passed as a string, rather than by a predicate.
        /// </summary>
        Task<int> DeleteRecords(string tableName, string bigId);

        /// <summary>
        /// This is the predicate form of DeleteRecords. Unlike the obsolete Delete, it has no
        /// default predicate, so the row filter must always be supplied.
        /// </summary>
        Task<int> DeleteRecords(string tableName, string predicate, object parameter);
    }
}
