// Stand-in for the Seq log server, which can't be had here: takes the events that the Seq sink
// posts to /seq/api/events/raw, one JSON event a line, and logs each one's level and message
// template.
using System.Text.Json;

namespace StandIns;

public static class SeqStandIn
{
    public static void Map(WebApplication app)
    {
        var logger = app.Logger;
        app.MapPost("/seq/api/events/raw", async (HttpRequest request) =>
        {
            using var body = new StreamReader(request.Body);
            while (await body.ReadLineAsync() is { } line)
            {
                if (line.Length == 0)
                {
                    continue;
                }

                // An event without "@l" is at the Information level.
                var logEvent = JsonDocument.Parse(line).RootElement;
                logger.LogInformation("Seq event {Level}: {MessageTemplate}",
                    logEvent.TryGetProperty("@l", out var level) ? level.GetString() : "Information",
                    logEvent.GetProperty("@mt").GetString());
            }
            return Results.StatusCode(StatusCodes.Status201Created);
        });
    }
}
