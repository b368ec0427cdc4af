// Stand-in for SQL Server: one client's TDS conversation (pre-login, login, batches, RPC, transactions, attention).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace TrackIt.Stubs.SqlServer
{
    /// <summary>Serves one TCP client: reads TDS messages and answers each from its SqlSession.</summary>
    internal sealed class TdsConnection : IDisposable
    {
        private const byte Done = 0xFD;
        private const byte DoneProc = 0xFE;
        private const byte DoneInProc = 0xFF;
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly string _dbPath;
        private readonly int _spid;
        private readonly byte[] _header = new byte[8];
        private readonly object _attention = new object();
        private SqlSession _session;
        private Task<int> _nextHeader;
        private bool _busy;
        private bool _cancelled;
        private bool _attentionAnswered;
        private int _packetSize = 4096;

        public TdsConnection(TcpClient client, string dbPath, int spid)
        {
            _client = client;
            _stream = client.GetStream();
            _dbPath = dbPath;
            _spid = spid;
        }

        public void Dispose()
        {
            _client.Dispose();
        }

        /// <summary>Answers requests until the client disconnects.</summary>
        public void Run()
        {
            try
            {
                _session = new SqlSession(_dbPath, _spid);
                while (true)
                {
                    byte[] msg = ReadMessage(out byte type, out byte status);
                    if (msg == null)
                    {
                        return;
                    }
                    if ((status & 0x08) != 0)
                    {
                        _session.Reset();
                    }
                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: Login(msg); break;
                        case 0x01: Answer(() => Batch(msg)); break;
                        case 0x03: Answer(() => Rpc(msg)); break;
                        case 0x0E: Answer(() => TransactionManager(msg)); break;
                        case 0x06:
                            if (!_attentionAnswered)
                            {
                                Send(AttentionAck());
                            }
                            _attentionAnswered = false;
                            break;
                        default: return;
                    }
                }
            }
            catch (Exception)
            {
                // A broken or closed connection, or a message the stand-in cannot read: the client is dropped.
            }
            finally
            {
                _session?.Dispose();
                _client.Dispose();
            }
        }

        private byte[] ReadMessage(out byte type, out byte status)
        {
            type = 0;
            status = 0;
            var body = new MemoryStream();
            for (bool first = true; ; first = false)
            {
                bool gotHeader = _nextHeader != null ? _nextHeader.Result == 8 : ReadExactly(_header);
                _nextHeader = null;
                var data = gotHeader ? new byte[((_header[2] << 8) | _header[3]) - 8] : null;
                if (data == null || !ReadExactly(data))
                {
                    return null;
                }
                if (first)
                {
                    type = _header[0];
                    status = _header[1];
                }
                body.Write(data, 0, data.Length);
                if ((_header[1] & 0x01) != 0)
                {
                    return body.ToArray();
                }
            }
        }

        /// <summary>
        /// Runs a request while watching for the client's attention: the only packet a client may send before
        /// the answer. An attention interrupts SQLite and the answer becomes the attention acknowledgement.
        /// </summary>
        private void Answer(Func<TdsWriter> handler)
        {
            lock (_attention)
            {
                _busy = true;
                _cancelled = false;
            }
            _nextHeader = _stream.ReadAtLeastAsync(_header, 8, false).AsTask();
            _nextHeader.ContinueWith(t =>
            {
                lock (_attention)
                {
                    if (_busy && t.IsCompletedSuccessfully && t.Result == 8 && _header[0] == 0x06)
                    {
                        _cancelled = true;
                        _session.Interrupt();
                    }
                }
            });
            var w = handler();
            lock (_attention)
            {
                _busy = false;
                _attentionAnswered = _cancelled;
            }
            Send(_cancelled ? AttentionAck() : w);
        }

        private static TdsWriter AttentionAck()
        {
            var w = new TdsWriter();
            WriteDone(w, Done, 0x20, 0, 0);
            return w;
        }

        private bool ReadExactly(byte[] buffer) => _stream.ReadAtLeast(buffer, buffer.Length, false) == buffer.Length;

        /// <summary>Sends a tabular result (type 0x04), split into packets of the negotiated size.</summary>
        private void Send(TdsWriter w)
        {
            byte[] payload = w.ToArray();
            int chunk = _packetSize - 8;
            var output = new MemoryStream();
            byte id = 1;
            for (int off = 0; off < payload.Length || off == 0; off += chunk)
            {
                int n = Math.Min(chunk, payload.Length - off);
                bool last = off + n >= payload.Length;
                output.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), (byte)(_spid >> 8), (byte)_spid, id++, 0 });
                output.Write(payload, off, n);
                if (last)
                {
                    break;
                }
            }
            _stream.Write(output.GetBuffer(), 0, (int)output.Length);
        }

        /// <summary>Pre-login answer: VERSION, ENCRYPTION = not supported, INSTOPT, THREADID, MARS off.</summary>
        private void PreLogin()
        {
            // The client's pre-login message is never read, so its requested options change
            // nothing. SQL Server, by contrast, answers according to what the client asks for, for
            // example agreeing to encryption.
            var w = new TdsWriter();
            var options = new (byte Token, int Length)[] { (0, 6), (1, 1), (2, 1), (3, 4), (4, 1) };
            int offset = options.Length * 5 + 1;
            foreach (var (token, length) in options)
            {
                w.Bytes(new[] { token, (byte)(offset >> 8), (byte)offset, (byte)(length >> 8), (byte)length });
                offset += length;
            }
            w.U8(0xFF);
            w.Bytes(new byte[] { 13, 0, 0, 0, 0, 0 });
            w.U8(2);
            w.U8(0);
            w.I32(0);
            w.U8(0);
            Send(w);
        }

        /// <summary>Login7 of any user: database, collation and packet size changes, LOGINACK, DONE.</summary>
        private void Login(byte[] msg)
        {
            // Only the packet size and database are taken from Login7; the user name and password
            // are never checked, and the database is not looked up. SQL Server authenticates the
            // login and refuses it with an error when the credentials or the database are not
            // valid.
            var r = new TdsReader(msg) { Pos = 8 };
            int packetSize = r.I32();
            r.Pos = 68;
            int dbOffset = r.U16(), dbLength = r.U16();
            string database = dbLength > 0 ? Encoding.Unicode.GetString(msg, dbOffset, dbLength * 2) : "master";
            packetSize = packetSize >= 512 && packetSize <= 32767 ? packetSize : 4096;

            var w = new TdsWriter();
            WriteEnvChange(w, 1, database, "master");
            w.U8(0xE3);
            w.U16(3 + SqlType.Collation.Length);
            w.U8(7);
            w.U8((byte)SqlType.Collation.Length);
            w.Bytes(SqlType.Collation);
            w.U8(0);
            WriteEnvChange(w, 4, packetSize.ToString(), "4096");
            string program = "SQL Server stand-in";
            w.U8(0xAD);
            w.U16(1 + 4 + 1 + program.Length * 2 + 4);
            w.U8(1);
            w.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.BVarChar(program);
            w.Bytes(new byte[] { 13, 0, 0, 0 });
            WriteDone(w, Done, 0, 0, 0);
            Send(w);
            _packetSize = packetSize;
        }

        private TdsWriter Batch(byte[] msg)
        {
            var r = new TdsReader(msg);
            SkipAllHeaders(r);
            string text = r.Unicode((msg.Length - r.Pos) / 2);
            var outs = new List<Outcome>();
            var w = new TdsWriter();
            SqlServerError error = null;
            try
            {
                _session.RunBatch(text, null, outs);
            }
            catch (Exception e)
            {
                error = SqlServerError.From(e);
            }
            WriteOutcomes(w, outs, false, error == null);
            if (error != null)
            {
                WriteError(w, error);
                WriteDone(w, Done, 0x02, 0, 0);
            }
            else if (outs.Count == 0 || !(outs[outs.Count - 1] is DoneOutcome))
            {
                WriteDone(w, Done, 0, 0, 0);
            }
            return w;
        }

        /// <summary>RPC: sp_executesql (id 10) or a stored procedure by name; several may come in one request.</summary>
        private TdsWriter Rpc(byte[] msg)
        {
            var r = new TdsReader(msg);
            var w = new TdsWriter();
            try
            {
                SkipAllHeaders(r);
                while (!r.AtEnd)
                {
                    int nameLength = r.U16();
                    int procId = nameLength == 0xFFFF ? r.U16() : 0;
                    string name = nameLength == 0xFFFF ? null : r.Unicode(nameLength);
                    r.U16();
                    var args = new List<RpcParam>();
                    while (!r.AtEnd && r.Peek() != 0x80 && r.Peek() != 0xFF && r.Peek() != 0xFE)
                    {
                        var p = new RpcParam { Name = r.BVarChar() };
                        byte status = r.U8();
                        p.Output = (status & 0x01) != 0;
                        p.Default = (status & 0x02) != 0;
                        p.Type = SqlType.ReadTypeInfo(r);
                        p.Value = p.Type.ReadValue(r);
                        args.Add(p);
                    }
                    bool more = !r.AtEnd;
                    if (more)
                    {
                        r.U8();
                    }
                    var outs = new List<Outcome>();
                    SqlServerError error = null;
                    int result = 0;
                    try
                    {
                        if (procId == 10 || string.Equals(name, "sp_executesql", StringComparison.OrdinalIgnoreCase))
                        {
                            _session.ExecuteSql(args, outs);
                        }
                        else if (procId != 0)
                        {
                            // Only procedure id 10 is run here; any other id gives error 2812. SQL
                            // Server also runs its other system procedures called by id, such as
                            // sp_prepare or the cursor procedures.
                            throw new SqlServerError(2812, $"Could not find stored procedure with id {procId}.");
                        }
                        else
                        {
                            result = _session.CallProcedure(name, args, outs);
                        }
                        args.ForEach(a => a.Value = a.Output ? a.Type.Coerce(a.Value) : a.Value);
                    }
                    catch (Exception e)
                    {
                        error = SqlServerError.From(e);
                    }
                    WriteOutcomes(w, outs, true, false);
                    if (error != null)
                    {
                        WriteError(w, error);
                    }
                    else
                    {
                        w.U8(0x79);
                        w.I32(result);
                        for (int i = 0; i < args.Count; i++)
                        {
                            if (args[i].Output)
                            {
                                WriteReturnValue(w, i, args[i]);
                            }
                        }
                    }
                    WriteDone(w, DoneProc, (error != null ? 0x02 : 0) | (more ? 0x01 : 0), 0, 0);
                }
            }
            catch (Exception e)
            {
                WriteError(w, SqlServerError.From(e));
                WriteDone(w, DoneProc, 0x02, 0, 0);
            }
            return w;
        }

        /// <summary>Transaction manager request: begin (5), commit (7) or rollback (8), each answered by ENVCHANGE.</summary>
        private TdsWriter TransactionManager(byte[] msg)
        {
            var r = new TdsReader(msg);
            var w = new TdsWriter();
            try
            {
                SkipAllHeaders(r);
                int request = r.U16();
                bool begin = request == 5;
                if (request == 7 || request == 8)
                {
                    r.BVarChar();
                    long id = request == 7 ? _session.Commit() : _session.Rollback();
                    WriteTranEnvChange(w, request == 7 ? (byte)9 : (byte)10, id);
                    begin = !r.AtEnd && r.U8() != 0;
                }
                else if (request != 5 && request != 9)
                {
                    throw new SqlServerError(50000, $"Transaction manager request {request} is not supported.");
                }
                if (begin)
                {
                    r.U8();
                    WriteTranEnvChange(w, 8, _session.BeginTransaction());
                }
                WriteDone(w, Done, 0, 0, 0);
            }
            catch (Exception e)
            {
                WriteError(w, SqlServerError.From(e));
                WriteDone(w, Done, 0x02, 0, 0);
            }
            return w;
        }

        private static void SkipAllHeaders(TdsReader r)
        {
            r.Pos = r.I32();
        }

        /// <summary>Result sets, DONE/DONEINPROC per statement, and T-SQL transaction changes.</summary>
        private static void WriteOutcomes(TdsWriter w, List<Outcome> outs, bool inProc, bool lastIsFinal)
        {
            for (int i = 0; i < outs.Count; i++)
            {
                switch (outs[i])
                {
                    case ResultSet rs:
                        w.U8(0x81);
                        w.U16(rs.Columns.Count);
                        foreach (var (name, type) in rs.Columns)
                        {
                            w.I32(0);
                            w.U16(0x0009);
                            type.WriteTypeInfo(w);
                            w.BVarChar(name);
                        }
                        foreach (var row in rs.Rows)
                        {
                            w.U8(0xD1);
                            for (int c = 0; c < row.Length; c++)
                            {
                                rs.Columns[c].Type.WriteValue(w, row[c]);
                            }
                        }
                        break;
                    case DoneOutcome d:
                        bool final = lastIsFinal && i == outs.Count - 1;
                        WriteDone(w, inProc ? DoneInProc : Done, (final ? 0 : 0x01) | (d.HasCount ? 0x10 : 0), d.CurCmd, d.HasCount ? d.Count : 0);
                        break;
                    case TranOutcome t:
                        WriteTranEnvChange(w, t.EnvType, t.Id);
                        break;
                }
            }
        }

        private static void WriteDone(TdsWriter w, byte token, int status, int curCmd, long count)
        {
            w.U8(token);
            w.U16(status);
            w.U16(curCmd);
            w.I64(count);
        }

        private static void WriteEnvChange(TdsWriter w, byte type, string newValue, string oldValue)
        {
            w.U8(0xE3);
            w.U16(3 + 2 * (newValue.Length + oldValue.Length));
            w.U8(type);
            w.BVarChar(newValue);
            w.BVarChar(oldValue);
        }

        /// <summary>ENVCHANGE 8 carries the new 8-byte descriptor; 9 and 10 carry the ended one as the old value.</summary>
        private static void WriteTranEnvChange(TdsWriter w, byte type, long id)
        {
            w.U8(0xE3);
            w.U16(11);
            w.U8(type);
            if (type == 8)
            {
                w.U8(8);
                w.I64(id);
                w.U8(0);
            }
            else
            {
                w.U8(0);
                w.U8(8);
                w.I64(id);
            }
        }

        private static void WriteError(TdsWriter w, SqlServerError e)
        {
            const string server = "standin";
            string message = e.Message.Length > 4000 ? e.Message.Substring(0, 4000) : e.Message;
            w.U8(0xAA);
            w.U16(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4);
            w.I32(e.Number);
            w.U8(e.State);
            w.U8(e.Class);
            w.UsVarChar(message);
            w.BVarChar(server);
            w.BVarChar("");
            w.I32(1);
        }

        private static void WriteReturnValue(TdsWriter w, int ordinal, RpcParam p)
        {
            w.U8(0xAC);
            w.U16(ordinal);
            w.BVarChar(p.Name);
            w.U8(0x01);
            w.I32(0);
            w.U16(0x0001);
            p.Type.WriteTypeInfo(w);
            p.Type.WriteValue(w, p.Value);
        }
    }
}
