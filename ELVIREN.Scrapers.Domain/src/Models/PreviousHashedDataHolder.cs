/*
 * Tracks rows already seen as MD5 hex strings instead of DataRows, seeded from previously stored
 * hashes. Contains and Add hash a row's compare columns with CalculateHash. CalculateHash joins
 * the values with '|', formatting IFormattable values in invariant culture and DBNull as empty
 * text, then returns 32 uppercase hex characters. The set uses the default ordinal string
 * comparison, so stored hashes match only if they are uppercase and built from the same columns in
 * the same order.
 */
using System.Data;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace ELVIREN.Scrapers.Domain.Models;

public class PreviousHashedDataHolder
{
    private readonly string[] compareColumns;
    
    public PreviousHashedDataHolder(IEnumerable<string> previousData, string[] compareColumns)
    {
        this.compareColumns = compareColumns;
        
        PreviousData = previousData;
        HashSet<string> hashes = [];
        // Duplicate stored hashes collapse into a single entry.
        foreach (string hash in previousData)
        {
            hashes.Add(hash);
        }
        CurrentData = hashes;
    }

    public IEnumerable<string> PreviousData { get; }
    public HashSet<string> CurrentData { get; }

    public bool Contains(DataRow row)
    {
        string hash = CalculateHash(row, compareColumns);
        return CurrentData.Contains(hash);
    }

    public bool Add(DataRow row)
    {
        string hash = CalculateHash(row, compareColumns);
        return CurrentData.Add(hash);
    }

    public static bool CanSkipNextPage(int skipped, int total)
    {
        if (total <= 0)
        {
            return true;
        }

        // Example: 45 skipped of 50 gives 90, so the method returns true; a total of zero or less
        // returns true before any division.
        return ((skipped * 100) / total) >= 90;
    }

    public static string CalculateHash(DataRow row, string[] columns)
    {
        if (columns == null || columns.Length == 0)
            throw new ArgumentException("Columns array cannot be null or empty");

        // Concatenate column values
        string concatenated = string.Join("|", columns.Select(c =>
        {
            object? val = row[c];
            return val is IFormattable f ? f.ToString(null, System.Globalization.CultureInfo.InvariantCulture) : val?.ToString() ?? "";
        }));

        // Hash using MD5
        byte[] hashBytes = MD5.HashData(Encoding.UTF8.GetBytes(concatenated));
        StringBuilder sb = new();
        foreach (byte b in hashBytes)
            sb.Append(b.ToString("X2"));

        return sb.ToString();
    }
}
