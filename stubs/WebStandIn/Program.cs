// Entry point of WebStandIn, a stand-in for the program's web service and Bing's picture archive, for tests and local runs.
string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5000/";
string dataFolder = args.Length > 1 ? args[1] : Directory.GetCurrentDirectory();

using (var server = new WebStandIn.WebStandIn(prefix, dataFolder))
using (var stop = new ManualResetEventSlim())
{
    Console.CancelKeyPress += (sender, e) =>
    {
        e.Cancel = true;
        stop.Set();
    };
    server.Start();
    Console.WriteLine("Listening on " + prefix + " with data folder " + Path.GetFullPath(dataFolder) + " (Ctrl+C stops)");
    stop.Wait();
}
