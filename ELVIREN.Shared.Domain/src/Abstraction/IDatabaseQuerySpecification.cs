/*
 * Describes one database query as a table name, column list, predicate, ordering, typed parameters
 * and optional row limit.
 */
namespace ELVIREN.Shared.Domain.Abstraction
{
    public interface IDatabaseQuerySpecification<T>
    {
        string TableName { get; }

        string Columns { get; }

        string Predicate { get; }

        string OrderBy { get; }

        T Parameters { get; }

        int? Limit { get; }
    }

    public interface IDatabaseQuerySpecification : IDatabaseQuerySpecification<object>
    {
    }
}
