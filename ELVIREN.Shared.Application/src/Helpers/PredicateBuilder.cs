/*
 * Builds a WHERE-clause string from predicate fragments. Each fragment is wrapped in parentheses
 * and added to a token list, with AND or OR placed before it when a fragment already precedes it;
 * the column helpers only format text such as column=@name and route it through And or Or. Build
 * joins the tokens with spaces and returns 1=1 when none were added.
 */
using System.Collections.Generic;

namespace ELVIREN.Shared.Application.Helpers
{
    public class PredicateBuilder
    {
        #region Private fields
        private readonly List<string> _predicates = new();
        #endregion

        #region Constructors and destructors

        public PredicateBuilder()
        { }

        public PredicateBuilder(string predicate)
        {
            And(predicate);
        }

        public PredicateBuilder(string column, string parameterName)
        {
            Equals(column, parameterName);
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Blank predicates are skipped and a connector is added only after an earlier predicate,
        /// so the first one never gets a leading AND.
        /// </summary>
        public PredicateBuilder And(string predicate)
        {
            if (string.IsNullOrWhiteSpace(predicate))
            {
                return this;
            }

            if (this._predicates.Count > 0)
            {
                this._predicates.Add("AND");
            }

            // Connectors are not grouped: And("a=1").Or("b=2").And("c=3") builds (a=1) OR (b=2)
            // AND (c=3), which SQL reads as (a=1) OR ((b=2) AND (c=3)).
            this._predicates.Add("(" + predicate + ")");

            return this;
        }

        public PredicateBuilder Or(string predicate)
        {
            if (string.IsNullOrWhiteSpace(predicate))
            {
                return this;
            }

            if (this._predicates.Count > 0)
            {
                this._predicates.Add("OR");
            }

            this._predicates.Add("(" + predicate + ")");

            return this;
        }

        /// <summary>
        /// <list type="bullet">
        /// <item>
        /// <description>STATEMENT: </description><example><NAME></NAME></example></description>
        /// </item>
        /// <item>
        /// <description>STATEMENT: </description><example><FIRST_NAME> IS NULL</example></description>
        /// </item>
        /// </list>
        /// </summary>
        public PredicateBuilder IsNull(string column)
        {
            return this.And(column + " IS NULL");
        }

        /// <summary>
        /// <list type="bullet">
        /// <item>
        /// <description>STATEMENT: </description><example><NAME></NAME></example></description>
        /// </item>
        /// <item>
        /// <description>STATEMENT: </description><example><FIRST_NAME> IS NOT NULL</example></description>
        /// </item>
        /// </list>
        /// </summary>
        public PredicateBuilder IsNotNull(string column)
        {
            return this.And(column + " IS NOT NULL");
        }

        public PredicateBuilder Equals(string column, string parameterName)
        {
            return this.And(column + "=@" + parameterName);
        }

        public PredicateBuilder OrEquals(string column, string parameterName)
        {
            return this.Or(column + "=@" + parameterName);
        }

        public PredicateBuilder NotEquals(string column, string parameterName)
        {
            return this.And(column + "!=@" + parameterName);
        }

        public PredicateBuilder OrNotEquals(string column, string parameterName)
        {
            return this.Or(column + "!=@" + parameterName);
        }

        public PredicateBuilder Like(string column, string parameterName)
        {
            return this.And(column + " LIKE @" + parameterName);
        }

        public PredicateBuilder OrLike(string column, string parameterName)
        {
            return this.Or(column + " LIKE @" + parameterName);
        }

        public PredicateBuilder In(string column, string parameterName)
        {
            return this.And(column + " IN @" + parameterName);
        }

        public PredicateBuilder OrIn(string column, string parameterName)
        {
            return this.Or(column + " IN @" + parameterName);
        }

        /// <summary>
        /// An empty builder returns "1=1", which is always true, so "WHERE " + Build() stays valid.
        /// </summary>
        public string Build()
        {
            if (this._predicates.Count == 0)
            {
                return "1=1";
            }

            return string.Join(" ", this._predicates);
        }

        /// <summary>
        /// Lets the builder be placed directly in string interpolation or concatenation.
        /// </summary>
        public override string ToString()
        {
            return this.Build();
        }
        #endregion
    }
}
