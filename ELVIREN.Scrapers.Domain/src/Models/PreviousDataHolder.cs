/*
 * Holds a previously loaded DataTable and a set of its rows, deduplicated by a row comparer
 * (column-based by default), that later rows are checked against and added to. SelectValues
 * gathers the distinct text of one column, and Clone returns an empty table with the same schema.
 */
using System.Data;

namespace ELVIREN.Scrapers.Domain.Models;

public class PreviousDataHolder
{
    public PreviousDataHolder(DataTable previousData, IEqualityComparer<DataRow> comparer)
    {
        PreviousData = previousData;
        CurrentData = new HashSet<DataRow>(previousData.Rows.Cast<DataRow>(), comparer);
    }

    public DataTable PreviousData { get;  }
    public HashSet<DataRow> CurrentData { get; }

    public PreviousDataHolder(DataTable previousData, string[] compareColumns) : this(previousData, new DataRowColumnComparer(compareColumns))
    {
    }

    public bool Contains(DataRow row)
    {
        return CurrentData.Contains(row);
    }

    public bool Add(DataRow row)
    {
        return CurrentData.Add(row);
    }

    public HashSet<string> SelectValues(string key)
    {
        HashSet<string> values = [];

        IEnumerable<string> reply = CurrentData.Select(x => x[key].ToString() ?? "");
        foreach (string item in reply)
        {
            values.Add(item);
        }   

        return values;
    }

    public DataTable Clone()
    {
        return PreviousData.Clone();
    }

    public static bool CanSkipNextPage(int skipped, int total)
    {
        if (total <= 0)
        {
            return true;
        }

        // The percentage uses integer division. Example: 9 skipped of 10 gives 90 and returns
        // true, while 89 of 100 gives 89 and returns false.
        return ((skipped * 100) / total) >= 90;
    }
}
