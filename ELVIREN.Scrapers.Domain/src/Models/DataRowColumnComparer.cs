/*
 * Compares DataRows for equality on a chosen set of column names, so rows can be deduplicated in
 * hash-based collections. Equals walks the names, skipping any that the first row's table lacks,
 * and passes each remaining column to AreSame. AreSame treats two DBNulls as equal and a single
 * DBNull as unequal, then compares the values by their type. GetHashCode uses only the text of the
 * first listed column.
 */
using System.Data;

namespace ELVIREN.Scrapers.Domain.Models;

public class DataRowColumnComparer : IEqualityComparer<DataRow>
{
    private string[] columns;

    public DataRowColumnComparer(string[] columns)
    {
        this.columns = columns;
    }

    public bool Equals(DataRow x, DataRow y)
    {
        if (x == null && y == null)
        {
            return true;
        }

        if (x == null || y == null)
        {
            return false;
        }

        foreach (string col in columns)
        {
            // Columns are resolved against x's table, but AreSame reads y by column name, so y's
            // table must also contain every column that x's table has.
            DataColumn dataColumn = x.Table.Columns[col];
            if (dataColumn == null)
            {
                // A name missing from x's table is ignored, so an array made only of unknown names
                // makes every pair of rows equal.
                continue;
            }

            if (!AreSame(x, y, dataColumn))
            {
                return false;
            }
        }

        return true;
    }

    private static bool AreSame(DataRow x, DataRow y, DataColumn dataColumn)
    {
        object v1 = x[dataColumn];
        object v2 = y[dataColumn.ColumnName];
        if (DBNull.Value == v1 && DBNull.Value == v2)
        {
            return true;
        }

        if (DBNull.Value == v1 || DBNull.Value == v2)
        {
            return false;
        }

        if (dataColumn.DataType.FullName == "System.Int32")
        {
            int i1 = (int)v1;
            int i2 = (int)v2;
            if (i1 == i2)
            {
                return true;
            }
        }

        // A failed typed check falls through to v1.Equals(v2) at the end. Example: two double NaN
        // values fail == here, but Equals then returns true.
        if (dataColumn.DataType.FullName == "System.Double")
        {
            double i1 = (double)v1;
            double i2 = (double)v2;
            if (i1 == i2)
            {
                return true;
            }
        }

        if (dataColumn.DataType.FullName == "System.Int64")
        {
            long i1 = (long)v1;
            long i2 = (long)v2;
            if (i1 == i2)
            {
                return true;
            }
        }

        if (dataColumn.DataType.FullName == "System.String")
        {
            string i1 = (string)v1;
            string i2 = (string)v2;
            if (i1 == i2)
            {
                return true;
            }
        }

        if (dataColumn.DataType.FullName == "System.DateTime")
        {
            DateTime i1 = (DateTime)v1;
            DateTime i2 = (DateTime)v2;
            if (i1 == i2)
            {
                return true;
            }
        }

        // Any other type, such as decimal or bool, compares by value.
        return v1.Equals(v2);
    }

    public int GetHashCode([System.Diagnostics.CodeAnalysis.DisallowNull] DataRow obj)
    {
        // Only columns[0] feeds the hash, so the array must hold at least one name.
        return obj[columns[0]]?.ToString()?.GetHashCode() ?? 0;
    }
}
