/*
 * Defines a shared string constant that names a data column.
 */
namespace ELVIREN.Scrapers.Domain.Constants;

public static class ColumnConstants
{
    public const string COLUMN_BIG_ID = "BigId";
}
