/*
 * Writes scrape progress and error rows to the RspScrapLogs table through the AutoRepairSMS
 * repository. One overload takes the fields directly, and the other derives them from an exception
 * and forwards to the first. Database failures are caught and only logged as warnings, so a failed
 * log write does not propagate to the caller.
 */
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ELVIREN.RepairShopPortal.Application.Models;

namespace ELVIREN.RepairShopPortal.Application.Services
{
    public class LogService(
        [FromKeyedServices("AutoRepairSMS")] Shared.Application.Repositories.IRepository repo,
        ILogger<LogService> logger)
    {
        /// <summary>
        /// Insert rsp scrap error log
        /// </summary>
        public async Task InsertRSPScrapErrorlog(string message, string methodName, string className,
            string errorType, string lineNumber, string bigId, string memberId = "")
        {
            // InsertedDate comes from the database clock through CURRENT_TIMESTAMP rather than
            // from a parameter. Null error type, method, class and line values are stored as empty
            // strings.
            try
            {
                await repo.InsertRecords(
                    tableName: "RspScrapLogs",
                    columnNames: "BigId,Error,InsertedDate,ErrorType,MethodName,ClassName,LineNumber,MemberId",
                    values: "@AccountId,@ErrorMessage,CURRENT_TIMESTAMP,@ErrorType,@MethodName,@ClassName,@LineNumber,@MemberId",
                    parameters: new
                    {
                        AccountId = bigId,
                        ErrorMessage = message,
                        ErrorType = errorType ?? "",
                        MethodName = methodName ?? "",
                        ClassName = className ?? "",
                        LineNumber = lineNumber ?? "",
                        MemberId = memberId
                    });
            }
            catch (Exception ex)
            {
                // Because the exception is swallowed here, callers such as RspDataService carry on
                // even when the log table cannot be written.
                logger.LogWarning(ex, "Failed to insert log to db");
            }
        }

        /// <summary>
        /// Insert rsp scrap error log
        /// </summary>
        public async Task InsertRSPScrapErrorlog(Exception ex, string bigId, string? memberid = null)
        {
            // Uses the first stack frame, the deepest one shown, where the exception was thrown,
            // as the method and class of the error.
            var trace = new StackTrace(ex);
            
            // lineNumber is the last seven characters of the full stack trace text, taken as they
            // stand.
            await InsertRSPScrapErrorlog(
                message: ex.Message,
                methodName: trace.GetFrames().First().GetMethod()?.Name,
                className: trace.GetFrames().First().GetMethod()?.DeclaringType?.Name,
                errorType: ex.GetType().ToString(),
                lineNumber: ex.StackTrace?.Substring(ex.StackTrace.Length - 7, 7),
                    bigId: bigId, 
                memberId: memberid ?? "");
        }
    }
}
