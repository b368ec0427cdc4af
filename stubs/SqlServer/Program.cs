// Stand-in for SQL Server: command line entry point.
using System;
using System.Threading;

namespace TrackIt.Stubs.SqlServer
{
    /// <summary>Runs the stand-in: --port N (default 14330) --db FILE [--script FILE.sql].</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The default port is 14330, not the 1433 of a default SQL Server instance, so clients
            // must name the port.
            int port = 14330;
            string db = "standin.db";
            string script = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--db": db = args[i + 1]; break;
                    case "--script": script = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine("usage: SqlServerStandIn [--port N] [--db FILE] [--script FILE.sql]");
                        return 2;
                }
            }
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            using var server = new StandInServer(port, db, script);
            server.Start();
            Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{server.Port}, database {server.DatabasePath}");
            stop.Wait();
            return 0;
        }
    }
}
