/*
 * Defines short string codes for job states and groups them into arrays for checking a status
 * against a set of states.
 */
namespace ELVIREN.Shared.Domain.Constants
{
    public static class JobStatusCode
    {
        public const string NEW = "NEW";

        public const string START = "START";

        public const string COMPLETE = "COMPL";

        public const string ERROR = "ERROR";

        public const string FAIL = "FAIL";

        public const string INVALID_DATE = "IDATE";

        public const string CALL_THROTTLE = "THRTL";

        public const string INVALID_PROXY = "IPROX";

        public const string INVALID_ACCOUNT = "IACC";

        public const string ACTIVE = "ACTIVE";

        public const string VALID = "VALID";

        public const string INVALID = "INVALID";

        /// <summary>
        /// ERROR and FAIL appear both in Actives and in Invalid, so a failed job counts in both
        /// sets; ACTIVE, VALID and INVALID belong to none of the four arrays.
        /// </summary>
        public static readonly string[] Actives = { NEW, START, COMPLETE, FAIL, ERROR };
        public static readonly string[] Failures = { ERROR, FAIL };
        public static readonly string[] Valid = { NEW, START, COMPLETE };
        /// <summary>
        /// Invalid holds the two codes in Failures plus IDATE, THRTL, IPROX and IACC.
        /// </summary>
        public static readonly string[] Invalid = { ERROR, FAIL, INVALID_DATE, CALL_THROTTLE, INVALID_PROXY, INVALID_ACCOUNT };
    }
}
