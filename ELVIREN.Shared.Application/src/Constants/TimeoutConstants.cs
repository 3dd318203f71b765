/*
 * Command timeouts in seconds: 300 as the default and 3600 as the ceiling.
 */
namespace ELVIREN.Shared.Application.Constants
{
    public static class TimeoutConstants
    {
        public const int SQL_COMMAND_TIMEOUT = 300;

        /// <summary>
        /// 1 hour max
        /// </summary>
        public const int SQL_COMMAND_TIMEOUT_MAX = 3600;
    }
}
