using ELVIREN.Shared.Domain.Abstraction;

namespace ELVIREN.Shared.Application.ValueObjects
{
    /// <summary>
    /// Non-generic form that fixes the parameter type to object, so any parameter bag can be
    /// passed.
    /// </summary>
    public class DatabaseQuerySpecification
        : DatabaseQuerySpecification<object>, IDatabaseQuerySpecification
    {
        public DatabaseQuerySpecification() : base()
        { }
    }

    /// <summary>
    /// Describes one table query as separate clause strings; T is the type of the parameter object
    /// bound to its placeholders.
    /// </summary>
    public class DatabaseQuerySpecification<T>
        : IDatabaseQuerySpecification<T>
    {
        /// <summary>
        /// Defaults to all columns when no column list is given.
        /// </summary>
        public string Columns { get; set; } = "*";

        public string TableName { get; set; }

        /// <summary>
        /// <list type="bullet">
        /// <item>
        /// <description>WHERE clause of the SQL query.</description>
        /// </item>
        /// <item>
        /// <description>E.g. <example>"deleted = 0 OR (deletedBy = 'abc' AND deletedDate >= '2011-01-01')"</example></description>
        /// </item>
        /// </list>
        /// </summary>
        public string Predicate { get; set; } = "";

        /// <summary>
        /// <list type="bullet">
        /// <item>
        /// <description>ORDER BY clause of the SQL query. e.g.</description>
        /// </item>
        /// <item>
        /// <description><example>"deletedBy ASC"</example></description>
        /// </item>
        /// <item>
        /// <description><example>"deletedBy DESC"</example></description>
        /// </item>
        /// <item>
        /// <description><example>"deletedBy ASC, deletedDate DESC"</example></description>
        /// </item>
        /// </list>
        /// </summary>
        public string OrderBy { get; set; } = "";

        /// <summary>
        /// Nullable, with -1 as the default rather than null, so readers must handle both null and
        /// -1.
        /// </summary>
        public int? Limit { get; set; } = -1;

        /// <summary>
        /// Parameter object whose values feed the named placeholders used in Predicate.
        /// </summary>
        public T Parameters { get; set; }
    }
}
