/*
 * Tests PreviousDataHolder and PreviousHashedDataHolder, which know rows by the values or by a
 * hash of chosen columns, and DataRowColumnComparer, which compares rows column by column; the row
 * tests build their tables through Table.
 */
using System.Data;
using ELVIREN.Scrapers.Domain.Models;

namespace ELVIREN.Tests;

public class ChangeTrackingTests
{
    /// <summary>
    /// Columns are Id, Name, Seen and Price; each array gives one row's values in that order.
    /// </summary>
    private static DataTable Table(params object?[][] rows)
    {
        var table = new DataTable();
        table.Columns.Add("Id", typeof(int));
        table.Columns.Add("Name", typeof(string));
        table.Columns.Add("Seen", typeof(DateTime));
        table.Columns.Add("Price", typeof(double));
        foreach (var row in rows)
        {
            table.Rows.Add(row);
        }
        return table;
    }

    [Fact]
    public void PreviousDataHolder_knows_rows_by_their_compare_columns()
    {
        var seen = new DateTime(2026, 1, 2);
        // NotAColumn is not in the table and Price is not compared, so the first current row,
        // which differs only in Price, counts as known.
        var holder = new PreviousDataHolder(Table([1, "a", seen, 1.5]), ["Id", "Name", "Seen", "NotAColumn"]);
        var current = Table([1, "a", seen, 9.9], [2, "b", seen, 1.5]);

        Assert.True(holder.Contains(current.Rows[0]));
        Assert.False(holder.Contains(current.Rows[1]));
        Assert.True(holder.Add(current.Rows[1]));
        Assert.False(holder.Add(current.Rows[1]));
        Assert.Equal(["a", "b"], holder.SelectValues("Name").Order());
        // Clone gives a table with no rows.
        Assert.Equal(0, holder.Clone().Rows.Count);
    }

    [Fact]
    public void DataRowColumnComparer_compares_values_and_treats_null_only_as_equal_to_null()
    {
        // Rows 0 and 1 are both null in Name and Seen and count as equal; row 2 has a Name where
        // row 0 has null.
        var table = Table([1, DBNull.Value, DBNull.Value, 2.0], [1, DBNull.Value, DBNull.Value, 2.0], [1, "a", DBNull.Value, 2.0]);
        var comparer = new DataRowColumnComparer(["Id", "Name", "Seen", "Price"]);

        Assert.True(comparer.Equals(table.Rows[0], table.Rows[1]));
        Assert.False(comparer.Equals(table.Rows[0], table.Rows[2]));
        Assert.False(comparer.Equals(table.Rows[0], null!));

        var other = new DataTable();
        other.Columns.Add("Total", typeof(decimal));
        other.Columns.Add("Done", typeof(bool));
        other.Rows.Add(1.5m, true);
        other.Rows.Add(1.5m, true);
        other.Rows.Add(1.5m, false);
        var byTotalAndDone = new DataRowColumnComparer(["Total", "Done"]);
        Assert.True(byTotalAndDone.Equals(other.Rows[0], other.Rows[1]));
        Assert.False(byTotalAndDone.Equals(other.Rows[0], other.Rows[2]));
    }

    /// <summary>
    /// 9 of 10 skipped is 90 percent and allows the skip, 8 of 10 does not, and 0 of 0 allows it;
    /// both holders must answer alike.
    /// </summary>
    [Theory]
    [InlineData(9, 10, true)]
    [InlineData(8, 10, false)]
    [InlineData(0, 0, true)]
    public void CanSkipNextPage_from_ninety_percent_skipped(int skipped, int total, bool expected)
    {
        Assert.Equal(expected, PreviousDataHolder.CanSkipNextPage(skipped, total));
        Assert.Equal(expected, PreviousHashedDataHolder.CanSkipNextPage(skipped, total));
    }

    [Fact]
    public void PreviousHashedDataHolder_knows_rows_by_the_hash_of_their_columns()
    {
        var table = Table([1, "a", DBNull.Value, 1.5], [1, "a", DBNull.Value, 2.5]);
        var known = PreviousHashedDataHolder.CalculateHash(table.Rows[0], ["Id", "Name"]);
        // The seed hash is over Id and Name but the holder hashes Id and Price, so row 1, whose Id
        // and Name hash equals the seed, is not contained, while row 0 is once added.
        var holder = new PreviousHashedDataHolder([known], ["Id", "Price"]);

        Assert.Equal(known, PreviousHashedDataHolder.CalculateHash(table.Rows[1], ["Id", "Name"]));
        Assert.NotEqual(known, PreviousHashedDataHolder.CalculateHash(table.Rows[0], ["Id", "Price"]));
        Assert.True(holder.Add(table.Rows[0]));
        Assert.True(holder.Contains(table.Rows[0]));
        Assert.False(holder.Contains(table.Rows[1]));
        Assert.Throws<ArgumentException>(() => PreviousHashedDataHolder.CalculateHash(table.Rows[0], []));
    }
}
