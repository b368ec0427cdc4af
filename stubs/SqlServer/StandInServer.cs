// Stand-in for SQL Server: the TCP listener, startable in-process by tests or by Program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TrackIt.Stubs.SqlServer
{
    /// <summary>
    /// A stand-in for SQL Server on 127.0.0.1: speaks TDS to System.Data.SqlClient and runs every statement
    /// on SQLite, one SQLite connection per client connection, all on one database file.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly List<TdsConnection> _connections = new List<TdsConnection>();
        private TcpListener _listener;
        private Thread _acceptThread;
        private int _nextSpid = 50;

        /// <param name="port">TCP port on 127.0.0.1; 0 picks a free one (read Port after Start).</param>
        /// <param name="databasePath">The SQLite database file.</param>
        /// <param name="scriptPath">An optional T-SQL script run at start (batches separated by GO).</param>
        public StandInServer(int port, string databasePath, string scriptPath = null)
        {
            Port = port;
            DatabasePath = Path.GetFullPath(databasePath);
            ScriptPath = scriptPath;
        }

        public int Port { get; private set; }

        public string DatabasePath { get; }

        public string ScriptPath { get; }

        /// <summary>Prepares the database, runs the script and starts listening.</summary>
        public void Start()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath));
            using (var session = new SqlSession(DatabasePath, 0))
            {
                session.Setup();
                if (ScriptPath != null)
                {
                    try
                    {
                        session.RunBatch(File.ReadAllText(ScriptPath), null, new List<Outcome>());
                    }
                    catch (SqlServerError e)
                    {
                        throw new InvalidOperationException($"{ScriptPath}: error {e.Number}: {e.Message}", e);
                    }
                }
            }
            _listener = new TcpListener(IPAddress.Loopback, Port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "SqlServerStandIn" };
            _acceptThread.Start();
        }

        /// <summary>Stops listening and closes every client connection.</summary>
        public void Dispose()
        {
            _listener?.Stop();
            lock (_connections)
            {
                foreach (var c in _connections)
                {
                    c.Dispose();
                }
            }
            _acceptThread?.Join();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                client.NoDelay = true;
                var connection = new TdsConnection(client, DatabasePath, Interlocked.Increment(ref _nextSpid));
                lock (_connections)
                {
                    _connections.Add(connection);
                }
                new Thread(() =>
                {
                    connection.Run();
                    lock (_connections)
                    {
                        _connections.Remove(connection);
                    }
                }) { IsBackground = true }.Start();
            }
        }
    }
}
