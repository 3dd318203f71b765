// Replacement for the Seq.Extensions.Logging package, which no registry here serves: only the
// AddSeq form that the project calls, handing the events on to Serilog's Seq sink.
using Microsoft.Extensions.Configuration;
using Serilog;

namespace Microsoft.Extensions.Logging;

public static class SeqLoggingBuilderExtensions
{
    /// <summary>
    /// Sends log events to the Seq server named by the section's "ServerUrl", with its optional
    /// "ApiKey".
    /// </summary>
    public static ILoggingBuilder AddSeq(this ILoggingBuilder loggingBuilder, IConfigurationSection configuration)
    {
        var logger = new LoggerConfiguration()
            .WriteTo.Seq(configuration["ServerUrl"]!, apiKey: configuration["ApiKey"])
            .CreateLogger();
        return loggingBuilder.AddSerilog(logger, dispose: true);
    }
}
