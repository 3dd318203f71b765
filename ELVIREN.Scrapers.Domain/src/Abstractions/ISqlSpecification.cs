/*
 * Declares limit, where and order-by clause text plus an untyped parameters object.
 */
namespace ELVIREN.Scrapers.Domain.Abstractions;

public interface ISqlSpecification
{
    string LimitClause { get; }
    string WhereClause { get; }
    string OrderByClause { get; }
    object Parameters { get; }
}
