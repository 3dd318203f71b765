/*
 * Checks a SQL Server object name, which may be bracketed and dot-qualified, part by part against
 * a letters, digits and underscore pattern, and throws ApiException 400 on failure.
 */
using System;
using System.Text.RegularExpressions;
using ELVIREN.Shared.Domain.Exceptions;
using ELVIREN.Shared.Domain.ValueObjects;

namespace ELVIREN.Shared.Domain.Validations
{

    public static class SqlValidations
    {
        /// <summary>
        /// validate sql server object name
        /// </summary>
        public static void ValidateTableName(string input)
        {

            // Brackets are removed wherever they occur, so "[dbo].[Users]" becomes "dbo.Users" and
            // is checked as "dbo" and "Users".
            input = input.Replace("[", "").Replace("]", "");
            // An empty part, as from "dbo..Users" or a trailing dot, fails the "+" pattern and is
            // rejected.
            foreach (var name in input.Split('.'))
            {
                if (!RegexValidObjectName.Value.IsMatch(name))
                {
                    throw new ApiException(400, "Invalid table name");
                }
            }
        }

        static readonly Lazy<Regex> RegexValidObjectName
            = new Lazy<Regex>(() => new Regex(@"^[a-zA-Z0-9_]+$"));
    }
}
