using System;
using System.Collections.Generic;
using System.Data;
using ELVIREN.Shared.Application.Extensions;

namespace ELVIREN.Shared.Infrastructure.DataReaders;

/// <summary>
/// The DataTable form of <see cref="DictionaryMatchingSchemaReader"/>: after the optional
/// mapDefaultValues callback, yields the table's rows in the cached schema's column order,
/// matched by name and converted to each column's type.
/// </summary>
internal sealed class DataTableMatchingSchemaReader(
    DataTable input,
    TableSchemaMetadata schema,
    Action<DataTable, DataColumnCollection>? mapDefaultValues = null)
    : DictionaryMatchingSchemaReader(MapRows(input, mapDefaultValues), schema)
{
    private static IEnumerable<IDictionary<string, object>> MapRows(DataTable input, Action<DataTable, DataColumnCollection>? mapDefaultValues)
    {
        mapDefaultValues?.Invoke(input, input.Columns);
        return input.ToDictionaryList();
    }
}
