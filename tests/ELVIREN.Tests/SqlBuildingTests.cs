/*
 * Tests SQL text generation: SqlQueryBuilder for select, insert, update, delete and upsert,
 * PredicateBuilder joins, table-name validation, and DatabaseQuerySpecification's plain and paged
 * queries. Identifiers are bracketed per dotted part while values go into the Parameters
 * dictionary rather than the text. Builds missing a required clause throw instead of emitting
 * partial SQL.
 */
using ELVIREN.Shared.Application.Builders;
using ELVIREN.Shared.Application.Helpers;
using ELVIREN.Shared.Application.ValueObjects;
using ELVIREN.Shared.Domain.Exceptions;
using ELVIREN.Shared.Domain.Validations;
using ELVIREN.Shared.Domain.ValueObjects;
using ELVIREN.Shared.Infrastructure.Extensions;

namespace ELVIREN.Tests;

public class SqlBuildingTests
{
    [Fact]
    public void Select_escapes_names_pages_and_keeps_values_as_parameters()
    {
        // "t.Name" is bracketed per part while "COUNT(*)" is left as written. With Skip and no
        // ordering, paging uses ORDER BY (SELECT NULL) and Top becomes FETCH NEXT; without Skip,
        // Top becomes TOP (5).
        var builder = new SqlQueryBuilder()
            .Select("Id", "t.Name", "COUNT(*)")
            .From("dbo.Jobs")
            .Where("Name = @name", new { name = "x'; DROP TABLE Jobs" })
            .Top(10)
            .Skip(20);

        Assert.Equal("SELECT [Id], [t].[Name], COUNT(*) FROM [dbo].[Jobs] WHERE Name = @name ORDER BY (SELECT NULL) OFFSET 20 ROWS FETCH NEXT 10 ROWS ONLY", builder.Build());
        // The quote-laden value stays whole in Parameters and never enters the SQL text.
        Assert.Equal("x'; DROP TABLE Jobs", builder.Parameters["name"]);
        // BuildCount keeps FROM and WHERE but drops paging.
        Assert.Equal("SELECT COUNT(*) FROM [dbo].[Jobs] WHERE Name = @name", builder.BuildCount());
        Assert.Equal("SELECT TOP (5) * FROM [Jobs] ORDER BY Id", new SqlQueryBuilder().Select().From("Jobs").Top(5).OrderBy("Id").Build());
    }

    [Fact]
    public void Insert_update_and_delete_bind_set_values_by_column()
    {
        // Set binds a parameter named after the column, while SetRaw writes its expression into
        // VALUES as is.
        var insert = new SqlQueryBuilder().Insert("dbo.MemNums").Set("Name", "Jane").SetRaw("CreatedAt", "SYSUTCDATETIME()");
        Assert.Equal("INSERT INTO [dbo].[MemNums] ([Name], [CreatedAt]) VALUES (@Name, SYSUTCDATETIME())", insert.Build());
        Assert.Equal("Jane", insert.Parameters["Name"]);

        var update = new SqlQueryBuilder().Update("Jobs").Set("Status", "DONE").Where("Id = @id", new { id = 7 });
        Assert.Equal("UPDATE [Jobs] SET [Status] = @Status WHERE Id = @id", update.Build());
        Assert.Equal(7, update.Parameters["id"]);

        // Where without an object adds no parameters.
        Assert.Equal("DELETE FROM [Jobs] WHERE Id = @id", new SqlQueryBuilder().Delete("Jobs").Where("Id = @id").Build());
        // An insert without values, a select without FROM, and a FROM without any statement all
        // throw InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => new SqlQueryBuilder().Insert("Jobs").Build());
        Assert.Throws<InvalidOperationException>(() => new SqlQueryBuilder().Select().Build());
        Assert.Throws<InvalidOperationException>(() => new SqlQueryBuilder().From("Jobs").Build());
    }

    [Fact]
    public void Upsert_updates_every_parameter_but_the_match_columns()
    {
        // Every property of the object becomes a parameter. The match column Id feeds the
        // existence check under UPDLOCK, HOLDLOCK, the rest go into SET, and an empty match list
        // makes Build throw.
        var upsert = new SqlQueryBuilder().Upsert("Jobs", new { Id = 1, Name = "a", Status = "b" }, ["Id"]);
        var sql = upsert.Build();

        Assert.Contains("BEGIN TRAN;\n                IF EXISTS (SELECT 1 FROM [Jobs] WITH (UPDLOCK, HOLDLOCK) WHERE [Id] = @Id)", sql);
        Assert.Contains("SET [Name] = @Name, [Status] = @Status", sql);
        Assert.Contains("INSERT INTO [Jobs] ([Id], [Name], [Status])", sql);
        Assert.Contains("VALUES (@Id, @Name, @Status)", sql);
        Assert.Equal(new Dictionary<string, object> { ["Id"] = 1, ["Name"] = "a", ["Status"] = "b" }, upsert.Parameters);
        Assert.Throws<InvalidOperationException>(() => new SqlQueryBuilder().Upsert("Jobs", new { Id = 1 }, []).Build());
    }

    [Fact]
    public void PredicateBuilder_joins_fragments_in_parentheses()
    {
        // Each fragment is wrapped in parentheses, the whitespace-only And adds no term, and an
        // empty seed builds "1=1".
        var predicate = new PredicateBuilder("Deleted = 0")
            .Equals("Status", "status")
            .And(" ")
            .OrIn("Id", "ids")
            .IsNotNull("Name");

        Assert.Equal("(Deleted = 0) AND (Status=@status) OR (Id IN @ids) AND (Name IS NOT NULL)", predicate.Build());
        Assert.Equal("1=1", new PredicateBuilder("").Build());
    }

    [Fact]
    public void SqlValidations_rejects_a_name_that_is_not_plain()
    {
        // A name carrying a statement separator is rejected with status 400, while a bracketed,
        // schema-qualified name with an underscore and digit passes.
        Assert.Equal(400, Assert.Throws<ApiException>(() => SqlValidations.ValidateTableName("Jobs; DROP TABLE Jobs")).StatusCode);
        SqlValidations.ValidateTableName("[dbo].[Jobs_2]");
    }

    [Fact]
    public void BuildQuery_writes_only_the_clauses_given()
    {
        // Columns, predicate and order are copied verbatim and Limit becomes TOP. Only TableName
        // gives SELECT *, and "Jobs--" is rejected.
        var spec = new DatabaseQuerySpecification { TableName = "dbo.Jobs", Columns = "Id, Name", Predicate = "Status = @status", OrderBy = "Id DESC", Limit = 5 };

        Assert.Equal("SELECT TOP (5) Id, Name FROM dbo.Jobs WHERE Status = @status ORDER BY Id DESC", spec.BuildQuery());
        Assert.Equal("SELECT * FROM dbo.Jobs", new DatabaseQuerySpecification { TableName = "dbo.Jobs" }.BuildQuery());
        Assert.Throws<ApiException>(() => new DatabaseQuerySpecification { TableName = "Jobs--" }.BuildQuery());
    }

    [Fact]
    public void BuildQueryForPagedData_counts_then_pages_by_parameter()
    {
        // The first statement assigns the count to @TotalRows and the second pages by @Offset and
        // @PageSize. "desc" gives DESC and any other order gives ASC. OrderBy overrides
        // SortColumn, neither gives (SELECT NULL), and an unsafe SortColumn throws ApiException.
        var spec = new DatabaseQuerySpecification<SearchCriteria>
        {
            TableName = "dbo.Jobs", Predicate = "Status = @Status",
            Parameters = new SearchCriteria { SortColumn = "Name", SortOrder = "desc", Offset = 40, PageSize = 20, Status = "x" }
        };

        Assert.Equal(
            "SELECT @TotalRows = COUNT(*) FROM dbo.Jobs WHERE Status = @Status;\n" +
            "SELECT * FROM dbo.Jobs WHERE Status = @Status ORDER BY Name DESC OFFSET @Offset ROWS FETCH NEXT @PageSize ROWS ONLY;",
            spec.BuildQueryForPagedData());

        spec.Parameters.SortOrder = "sideways";
        Assert.Contains("ORDER BY Name ASC", spec.BuildQueryForPagedData());
        spec.OrderBy = "Id";
        Assert.Contains("ORDER BY Id OFFSET", spec.BuildQueryForPagedData());
        spec.OrderBy = "";
        spec.Parameters.SortColumn = null!;
        Assert.Contains("ORDER BY (SELECT NULL) OFFSET", spec.BuildQueryForPagedData());
        spec.Parameters.SortColumn = "Name; DROP TABLE Jobs";
        Assert.Throws<ApiException>(() => spec.BuildQueryForPagedData());
    }
}
