// Runs one sync of the worker on the stand-ins (see StandInHost), then stops them.
using StandIns;

await using var standIns = await StandInHost.StartAsync(args);
standIns.RunWorker(args);
