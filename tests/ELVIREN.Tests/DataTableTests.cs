/*
 * Tests the DataTable helpers: ConvertValue on single values, GetMatchingSchema copying a table
 * into another's columns, GetValue with no source column, and ToDictionaryList.
 */
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using ELVIREN.Shared.Application.Extensions;
using DataTableExtensions = ELVIREN.Shared.Application.Extensions.DataTableExtensions;

namespace ELVIREN.Tests;

public class DataTableTests
{
    /// <summary>
    /// Each case is raw value, target type, whether DBNull is allowed, and expected result: text is
    /// trimmed, unparsable text gives the default or DBNull, a bad date gives SqlDateTime.MinValue,
    /// and an enum is read from a lowercase name.
    /// </summary>
    public static TheoryData<object?, Type, bool, object> Conversions => new()
    {
        { " 42 ", typeof(int), false, 42 },
        { "abc", typeof(int), false, 0 },
        { "abc", typeof(int), true, DBNull.Value },
        { "   ", typeof(string), false, "" },
        { null, typeof(DateTime), true, DBNull.Value },
        { "1,234.5", typeof(decimal), false, 1234.5m },
        { "not a date", typeof(DateTime), false, (DateTime)SqlDateTime.MinValue },
        { "friday", typeof(DayOfWeek), false, DayOfWeek.Friday },
        { "7", typeof(int?), true, 7 },
        { "true", typeof(bool), false, true },
    };

    [Theory]
    [MemberData(nameof(Conversions))]
    public void ConvertValue_parses_text_or_falls_back_to_null_or_default(object? raw, Type type, bool allowDbNull, object expected)
        => Assert.Equal(expected, raw.ConvertValue(type, allowDbNull));

    [Fact]
    public void GetMatchingSchema_keeps_the_shared_columns_with_converted_values()
    {
        var schema = new DataTable();
        schema.Columns.Add("Id", typeof(int));
        schema.Columns.Add("Missing", typeof(string));
        var source = new DataTable();
        source.Columns.Add("id", typeof(string));
        source.Columns.Add("Extra", typeof(string));
        source.Rows.Add("12", "x");

        var result = source.GetMatchingSchema(schema);

        // Columns match by name regardless of case, id to Id; Extra, absent from the schema, and
        // Missing, absent from the source, are left out, and the text 12 becomes the int 12.
        Assert.Equal(["Id"], result.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        Assert.Equal(12, result.Rows[0]["Id"]);
        // A source table with no columns gives back every column of the schema.
        Assert.Equal(2, new DataTable().GetMatchingSchema(schema).Columns.Count);

        var culture = CultureInfo.CurrentCulture;
        // de-DE writes decimals with a comma and orders dates differently; the test checks that
        // 1.5 and the date come through unchanged under it, and finally restores the culture for
        // later tests.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var typed = new DataTable();
            typed.Columns.Add("Total", typeof(decimal));
            typed.Columns.Add("Seen", typeof(DateTime));
            typed.Rows.Add(1.5m, new DateTime(2026, 11, 24, 9, 30, 0));
            var copy = typed.GetMatchingSchema(typed).Rows[0];
            Assert.Equal((1.5m, new DateTime(2026, 11, 24, 9, 30, 0)), ((decimal)copy["Total"], (DateTime)copy["Seen"]));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void GetValue_without_a_source_column_gives_the_default_or_null()
    {
        var table = new DataTable();
        var notNull = table.Columns.Add("Count", typeof(int));
        notNull.AllowDBNull = false;
        var nullable = table.Columns.Add("Name", typeof(string));
        var row = table.NewRow();

        // With no source column, a column that disallows DBNull gets its type's default, 0, and
        // one that allows it gets DBNull.
        Assert.Equal(0, DataTableExtensions.GetValue(row, null!, notNull));
        Assert.Equal(DBNull.Value, DataTableExtensions.GetValue(row, null!, nullable));
    }

    [Fact]
    public void ToDictionaryList_turns_DBNull_into_null()
    {
        var table = new DataTable();
        table.Columns.Add("A");
        table.Columns.Add("B");
        table.Rows.Add("1", DBNull.Value);

        var row = Assert.Single(table.ToDictionaryList());
        Assert.Equal("1", row["A"]);
        Assert.Null(row["B"]);
    }
}
