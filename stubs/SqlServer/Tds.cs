// Part of the stand-in for SQL Server (see Program.cs): the TDS 7.4 protocol side. Listens on
// 127.0.0.1, answers PRELOGIN (no encryption), any LOGIN7, SQL batches, RPC (sp_executesql and
// procedures by name), transaction manager requests and attention, as far as
// Microsoft.Data.SqlClient sends them. One Engine per client connection runs the T-SQL; what it
// gives back (Outcome.cs) goes out as COLMETADATA/ROW/DONE/RETURNSTATUS/ERROR tokens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public sealed class TdsServer
    {
        private readonly string dbFile;
        private readonly List<string> scriptFiles;
        private readonly int port;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private TcpListener listener;

        public TdsServer(string dbFile, IEnumerable<string> scriptFiles, int port = 1433)
        {
            this.dbFile = dbFile;
            this.scriptFiles = new List<string>(scriptFiles ?? new string[0]);
            this.port = port;
        }

        // Runs the scripts on the file, then listens on 127.0.0.1:port, a thread per client.
        public void Start()
        {
            using (Engine engine = new Engine(dbFile))
            {
                foreach (string file in scriptFiles)
                    engine.RunScript(File.ReadAllText(file));
            }
            // Only the loopback address is bound, so clients on other machines cannot connect.
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (clients)
            {
                foreach (TcpClient client in clients)
                    client.Close();
            }
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                client.NoDelay = true;
                lock (clients)
                    clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                new TdsSession(client.GetStream(), dbFile).Run();
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
                // the client went away
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("TDS session failed: " + e);
            }
            finally
            {
                lock (clients)
                    clients.Remove(client);
                client.Close();
            }
        }
    }

    // One client connection: reads TDS messages, answers each with one tabular-result message.
    internal sealed class TdsSession
    {
        // SQL_Latin1_General_CP1_CI_AS: LCID 0x0409, ignore case/kana/width, sort id 52.
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
        private const int TokDone = 0xFD, TokDoneProc = 0xFE, TokDoneInProc = 0xFF;
        private static int lastSpid = 50;

        private readonly Stream net;
        private readonly string dbFile;
        private readonly int spid = Interlocked.Increment(ref lastSpid);
        private readonly MemoryStream o = new MemoryStream(); // the answer being built
        private Engine engine;
        private int packetSize = 4096, loginPacketSize;
        private long transactionId, lastTransactionId;
        private int lastDone = -1; // where the last DONE token of the answer starts

        public TdsSession(Stream net, string dbFile)
        {
            this.net = net;
            this.dbFile = dbFile;
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte type, status;
                    byte[] message = ReadMessage(out type, out status);
                    if (message == null)
                        return;
                    o.SetLength(0);
                    lastDone = -1;
                    // A reset here only rolls back an open transaction, whereas SQL Server's
                    // connection reset also drops temporary tables and restores SET options.
                    if ((type == 1 || type == 3 || type == 14) && (status & 0x08) != 0)
                        ResetConnection();
                    switch (type)
                    {
                        case 0x12: PreLogin(message); break;
                        case 0x10: Login(message); break;
                        case 0x01: Batch(message); break;
                        case 0x03: Rpc(message); break;
                        case 0x0E: TransactionRequest(message); break;
                        // Attention is only acknowledged. Each request is answered in full before
                        // the next message is read, so nothing is left running to cancel.
                        case 0x06: Done(TokDone, DoneAttn, 0, 0); break;
                        default: throw new IOException("unsupported TDS message type " + type);
                    }
                    Send();
                    if (loginPacketSize > 0)
                    {
                        packetSize = loginPacketSize;
                        loginPacketSize = 0;
                    }
                }
            }
            finally
            {
                if (engine != null)
                    engine.Dispose();
            }
        }

        // ---- packets ----

        private byte[] ReadMessage(out byte type, out byte status)
        {
            MemoryStream body = new MemoryStream();
            byte[] header = new byte[8];
            type = status = 0;
            for (bool first = true; ; first = false)
            {
                if (net.ReadAtLeast(header, 8, false) < 8)
                    return null;
                if (first)
                {
                    type = header[0];
                    status = header[1];
                }
                int length = (header[2] << 8 | header[3]) - 8;
                byte[] data = new byte[length];
                if (net.ReadAtLeast(data, length, false) < length)
                    return null;
                body.Write(data, 0, length);
                if ((header[1] & 0x01) != 0) // end of message
                    return body.ToArray();
            }
        }

        private void Send()
        {
            byte[] data = o.ToArray();
            int offset = 0, id = 1;
            do
            {
                int n = Math.Min(packetSize - 8, data.Length - offset);
                byte[] packet = new byte[n + 8];
                packet[0] = 0x04; // tabular result
                packet[1] = (byte)(offset + n == data.Length ? 0x01 : 0x00);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                packet[4] = (byte)(spid >> 8);
                packet[5] = (byte)spid;
                packet[6] = (byte)id++;
                Buffer.BlockCopy(data, offset, packet, 8, n);
                net.Write(packet, 0, packet.Length);
                offset += n;
            } while (offset < data.Length);
        }

        // ---- writing the answer ----

        private void B(int v) { o.WriteByte((byte)v); }
        private void U16(int v) { B(v); B(v >> 8); }
        private void I32(int v) { U16(v); U16(v >> 16); }
        private void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
        private void Bytes(byte[] b) { o.Write(b, 0, b.Length); }
        private void BVarChar(string s) { B(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        private void UsVarChar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        // A token with a USHORT length: Begin writes the token and room for the length, End fills it in.
        private int Begin(int token)
        {
            B(token);
            U16(0);
            return (int)o.Length;
        }

        private void End(int start)
        {
            int length = (int)o.Length - start;
            byte[] buffer = o.GetBuffer();
            buffer[start - 2] = (byte)length;
            buffer[start - 1] = (byte)(length >> 8);
        }

        private void Done(int token, int status, int curCmd, long count)
        {
            lastDone = (int)o.Length;
            B(token);
            U16(status);
            U16(curCmd);
            I64(count);
        }

        private void EnvChange(int type, string newValue, string oldValue)
        {
            int start = Begin(0xE3);
            B(type);
            BVarChar(newValue);
            BVarChar(oldValue);
            End(start);
        }

        // ENVCHANGE begin (8), commit (9) or rollback (10) transaction: 8-byte descriptors, 0 = none.
        private void TransactionChange(int type, long newId, long oldId)
        {
            int start = Begin(0xE3);
            B(type);
            foreach (long id in new[] { newId, oldId })
            {
                if (id == 0)
                    B(0);
                else
                {
                    B(8);
                    I64(id);
                }
            }
            End(start);
        }

        private void Error(Exception e)
        {
            SqlError error = e as SqlError;
            if (error == null)
                Console.Error.WriteLine("TDS: " + e);
            string message = e.Message.Length > 4000 ? e.Message.Substring(0, 4000) : e.Message;
            int start = Begin(0xAA);
            I32(error != null ? error.Number : 50000);
            B(1);  // state
            B(16); // class: a user error, the client raises SqlException
            UsVarChar(message);
            BVarChar(""); // server name
            BVarChar(""); // procedure name
            I32(1);       // line
            End(start);
        }

        // ---- PRELOGIN and LOGIN7 ----

        private void PreLogin(byte[] m)
        {
            bool fedAuthAsked = false;
            for (int i = 0; i < m.Length && m[i] != 0xFF; i += 5)
                fedAuthAsked |= m[i] == 0x06;
            // VERSION, ENCRYPTION = ENCRYPT_NOT_SUP, INSTOPT = instance matches, THREADID, MARS off,
            // and FEDAUTHREQUIRED = no when the client sent that option.
            int[] ids = { 0x00, 0x01, 0x02, 0x03, 0x04, 0x06 };
            byte[][] values = { new byte[] { 16, 0, 0x0F, 0xA0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 },
                new byte[0], new byte[] { 0x00 }, new byte[] { 0x00 } };
            int count = fedAuthAsked ? 6 : 5, offset = count * 5 + 1;
            for (int i = 0; i < count; i++)
            {
                B(ids[i]);
                B(offset >> 8); B(offset);
                B(values[i].Length >> 8); B(values[i].Length);
                offset += values[i].Length;
            }
            B(0xFF);
            for (int i = 0; i < count; i++)
                Bytes(values[i]);
        }

        private void Login(byte[] m)
        {
            int size = BitConverter.ToInt32(m, 8);
            if (size < 512 || size > 32767)
                size = 4096;
            bool featuresAsked = (m[27] & 0x10) != 0; // OptionFlags3.fExtension
            if (engine == null)
                engine = new Engine(dbFile);
            // The login's user name, password and database are not read. Every login succeeds and
            // the same database is always reported, whatever the connection string asks for.
            EnvChange(1, "garravik_wms", "master");
            int start = Begin(0xE3); // SQL collation
            B(7);
            B(5);
            Bytes(Collation);
            B(0);
            End(start);
            start = Begin(0xAD); // LOGINACK
            B(1);                // SQL_TSQL
            Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
            BVarChar("SqlServerStandIn");
            Bytes(new byte[] { 16, 0, 0x0F, 0xA0 });
            End(start);
            EnvChange(4, size.ToString(CultureInfo.InvariantCulture), "4096");
            if (featuresAsked)
            {
                B(0xAE); // FEATUREEXTACK acknowledging nothing
                B(0xFF);
            }
            Done(TokDone, 0, 0, 0);
            loginPacketSize = size;
        }

        // ---- requests ----

        private void ResetConnection()
        {
            if (engine != null && engine.InTransaction)
                engine.Rollback();
            transactionId = 0;
        }

        private void Batch(byte[] m)
        {
            int headers = BitConverter.ToInt32(m, 0); // ALL_HEADERS
            string sql = Encoding.Unicode.GetString(m, headers, m.Length - headers);
            Answer(() => engine.Execute(sql, new List<KeyValuePair<string, object>>()), false);
        }

        private void Rpc(byte[] m)
        {
            Reader r = new Reader(m, BitConverter.ToInt32(m, 0));
            int nameLength = r.U16();
            int procId = 0;
            string name = null;
            if (nameLength == 0xFFFF)
                procId = r.U16();
            else
                name = r.Text(nameLength * 2);
            r.U16(); // option flags
            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            try
            {
                while (r.Position < m.Length)
                {
                    string parameterName = r.Text(r.U8() * 2);
                    // The status flags are skipped and no RETURNVALUE token is written anywhere,
                    // so output parameters get no value back as they would from SQL Server.
                    r.U8(); // status flags
                    parameters.Add(new KeyValuePair<string, object>(parameterName, ReadValue(r)));
                }
            }
            catch (SqlError e) // a parameter type not handled here
            {
                Answer(() => { throw e; }, true);
                return;
            }
            if (procId == 10 || string.Equals(name, "sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                string sql = parameters.Count > 0 ? parameters[0].Value as string : null;
                parameters.RemoveRange(0, Math.Min(2, parameters.Count)); // @stmt, @params
                Answer(() => engine.Execute(sql ?? "", parameters), true);
            }
            else if (name != null)
                Answer(() => engine.ExecuteProcedure(name, parameters), true);
            else
                Answer(() => { throw new SqlError(2812, "Could not find stored procedure id " + procId + "."); }, true);
        }

        private void TransactionRequest(byte[] m)
        {
            // Only begin, commit and rollback are handled. The isolation level and name a begin
            // request carries are not read, nor is the begin-new flag of commit and rollback, and
            // savepoints end in error 3900.
            int request = BitConverter.ToUInt16(m, BitConverter.ToInt32(m, 0));
            try
            {
                switch (request)
                {
                    case 5: // begin
                        engine.BeginTransaction();
                        transactionId = ++lastTransactionId;
                        TransactionChange(8, transactionId, 0);
                        break;
                    case 7: // commit
                        engine.Commit();
                        TransactionChange(9, 0, transactionId);
                        transactionId = 0;
                        break;
                    case 8: // rollback
                        engine.Rollback();
                        TransactionChange(10, 0, transactionId);
                        transactionId = 0;
                        break;
                    default:
                        throw new SqlError(3900, "Transaction manager request " + request + " is not supported.");
                }
                Done(TokDone, 0, 0, 0);
            }
            catch (Exception e)
            {
                Error(e);
                Done(TokDone, DoneError, 0, 0);
            }
        }

        // Runs T-SQL and writes what it gave: DONE tokens for a batch, DONEINPROC then a final
        // DONEPROC for an RPC. A failure ends the request with ERROR and DONE_ERROR.
        private void Answer(Func<List<Outcome>> run, bool rpc)
        {
            List<Outcome> outcomes;
            try
            {
                outcomes = run();
            }
            catch (Exception e)
            {
                Error(e);
                Done(rpc ? TokDoneProc : TokDone, DoneError, rpc ? 0xE0 : 0, 0);
                return;
            }
            int done = rpc ? TokDoneInProc : TokDone;
            foreach (Outcome outcome in outcomes)
            {
                RowSet rows = outcome as RowSet;
                RowCount count = outcome as RowCount;
                ReturnStatus returnStatus = outcome as ReturnStatus;
                if (rows != null)
                {
                    WriteRowSet(rows);
                    Done(done, DoneMore | DoneCount, 0xC1, rows.Rows.Count);
                }
                else if (count != null)
                    Done(done, DoneMore | DoneCount, count.CurCmd, count.Count);
                else if (returnStatus != null)
                {
                    B(0x79); // RETURNSTATUS
                    I32(returnStatus.Status);
                    if (!rpc)
                        Done(TokDoneProc, DoneMore, 0xE0, 0);
                }
            }
            if (rpc)
                Done(TokDoneProc, 0, 0xE0, 0);
            else if (lastDone >= 0 && lastDone == o.Length - 13)
                o.GetBuffer()[lastDone + 1] &= unchecked((byte)~DoneMore); // the last DONE ends the batch
            else
                Done(TokDone, 0, 0, 0);
        }

        // ---- result sets ----

        private void WriteRowSet(RowSet set)
        {
            int n = set.Columns.Count;
            bool[] max = new bool[n]; // nvarchar(max) / varbinary(max) when a value needs it
            foreach (object[] row in set.Rows)
            {
                for (int i = 0; i < n; i++)
                {
                    if (set.Columns[i].Kind == ColumnKind.Text && row[i] != null)
                        max[i] |= AsText(row[i]).Length > 4000;
                    else if (set.Columns[i].Kind == ColumnKind.Binary && row[i] != null)
                        max[i] |= AsBinary(row[i]).Length > 8000;
                }
            }
            B(0x81); // COLMETADATA
            U16(n);
            for (int i = 0; i < n; i++)
            {
                I32(0);  // user type
                // Every column is announced as nullable and typed by its kind alone, so a decimal
                // or date column reaches the client as a double or a string, where SQL Server
                // sends decimal or datetime.
                U16(1);  // flags: nullable
                switch (set.Columns[i].Kind)
                {
                    case ColumnKind.Int: B(0x26); B(4); break;    // INTN(4)
                    case ColumnKind.BigInt: B(0x26); B(8); break; // INTN(8)
                    case ColumnKind.Float: B(0x6D); B(8); break;  // FLTN(8)
                    case ColumnKind.Binary: B(0xA5); U16(max[i] ? 0xFFFF : 8000); break; // BIGVARBINARY
                    // Text columns are announced with a maximum of 8000 bytes, or as nvarchar(max)
                    // once a value exceeds 4000 characters, not with their declared length.
                    default: B(0xE7); U16(max[i] ? 0xFFFF : 8000); Bytes(Collation); break; // NVARCHAR
                }
                string name = set.Columns[i].Name ?? "";
                BVarChar(name.Length > 128 ? name.Substring(0, 128) : name);
            }
            foreach (object[] row in set.Rows)
            {
                B(0xD1); // ROW
                for (int i = 0; i < n; i++)
                    WriteValue(set.Columns[i].Kind, max[i], row[i]);
            }
        }

        private void WriteValue(ColumnKind kind, bool max, object v)
        {
            if (v == DBNull.Value)
                v = null;
            switch (kind)
            {
                case ColumnKind.Int:
                    if (v == null) B(0); else { B(4); I32(Convert.ToInt32(v, CultureInfo.InvariantCulture)); }
                    return;
                case ColumnKind.BigInt:
                    if (v == null) B(0); else { B(8); I64(Convert.ToInt64(v, CultureInfo.InvariantCulture)); }
                    return;
                case ColumnKind.Float:
                    if (v == null) B(0); else { B(8); I64(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v, CultureInfo.InvariantCulture))); }
                    return;
            }
            byte[] data = v == null ? null : kind == ColumnKind.Binary ? AsBinary(v) : Encoding.Unicode.GetBytes(AsText(v));
            if (!max)
            {
                U16(data == null ? 0xFFFF : data.Length);
                if (data != null)
                    Bytes(data);
                return;
            }
            I64(data == null ? -1 : data.Length); // PLP: total length (-1 = NULL), one chunk, terminator
            if (data == null)
                return;
            if (data.Length > 0)
            {
                I32(data.Length);
                Bytes(data);
            }
            I32(0);
        }

        private static string AsText(object v)
        {
            return v as string ?? Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        private static byte[] AsBinary(object v)
        {
            return v as byte[] ?? Encoding.UTF8.GetBytes(AsText(v));
        }

        // ---- RPC parameter values: TYPE_INFO then the value, as SqlClient writes them ----

        private static object ReadValue(Reader r)
        {
            int type = r.U8();
            switch (type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: // INTN BITN FLTN MONEYN DATETIMN GUID
                    {
                        r.U8();
                        int n = r.U8();
                        return n == 0 ? null : FixedValue(type, r.Take(n));
                    }
                case 0x6A: case 0x6C: // DECIMALN, NUMERICN
                    {
                        r.U8();
                        r.U8(); // precision
                        int scale = r.U8();
                        int n = r.U8();
                        if (n == 0)
                            return null;
                        bool negative = r.U8() == 0;
                        byte[] magnitude = new byte[16];
                        Buffer.BlockCopy(r.Take(n - 1), 0, magnitude, 0, n - 1);
                        return new decimal(BitConverter.ToInt32(magnitude, 0), BitConverter.ToInt32(magnitude, 4),
                            BitConverter.ToInt32(magnitude, 8), negative, (byte)scale);
                    }
                case 0x28: case 0x29: case 0x2A: case 0x2B: // DATE, TIME, DATETIME2, DATETIMEOFFSET
                    {
                        int scale = type == 0x28 ? 0 : r.U8();
                        int n = r.U8();
                        return n == 0 ? null : DateValue(type, scale, r.Take(n));
                    }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD: // (N)VARCHAR (N)CHAR VARBINARY BINARY
                    {
                        int maxLength = r.U16();
                        if (type != 0xA5 && type != 0xAD)
                            r.Take(5); // collation
                        if (maxLength == 0xFFFF)
                            return Bytes(type, r.Plp());
                        int n = r.U16();
                        return Bytes(type, n == 0xFFFF ? null : r.Take(n));
                    }
                case 0x63: case 0x23: case 0x22: // NTEXT TEXT IMAGE
                    {
                        r.I32();
                        if (type != 0x22)
                            r.Take(5);
                        int n = r.I32();
                        return Bytes(type, n == -1 ? null : r.Take(n));
                    }
                default:
                    // Other parameter types, such as table-valued, XML and sql_variant parameters,
                    // end the request with this error.
                    throw new SqlError(8016, "Parameter type 0x" + type.ToString("X2") + " is not supported.");
            }
        }

        private static object Bytes(int type, byte[] b)
        {
            if (b == null)
                return null;
            if (type == 0xE7 || type == 0xEF || type == 0x63)
                return Encoding.Unicode.GetString(b);
            if (type == 0xA7 || type == 0xAF || type == 0x23)
                return Encoding.Latin1.GetString(b);
            return b;
        }

        private static object FixedValue(int type, byte[] b)
        {
            switch (type)
            {
                case 0x26:
                    if (b.Length == 1) return b[0];
                    if (b.Length == 2) return BitConverter.ToInt16(b, 0);
                    if (b.Length == 4) return BitConverter.ToInt32(b, 0);
                    return BitConverter.ToInt64(b, 0);
                case 0x68:
                    return b[0] != 0;
                case 0x6D:
                    return b.Length == 4 ? (object)BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                case 0x6E: // money: high 4 bytes first; smallmoney: 4 bytes
                    long units = b.Length == 4 ? BitConverter.ToInt32(b, 0)
                        : (long)BitConverter.ToInt32(b, 0) << 32 | BitConverter.ToUInt32(b, 4);
                    return units / 10000m;
                case 0x6F:
                    if (b.Length == 4)
                        return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
                    return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0))
                        .AddTicks((long)Math.Round(BitConverter.ToUInt32(b, 4) * (TimeSpan.TicksPerSecond / 300.0)));
                default:
                    return new Guid(b);
            }
        }

        private static object DateValue(int type, int scale, byte[] b)
        {
            int timeLength = type == 0x28 ? 0 : type == 0x2B ? b.Length - 5 : b.Length - 3;
            long time = 0;
            for (int i = timeLength - 1; i >= 0; i--)
                time = time << 8 | b[i];
            for (int i = scale; i < 7; i++)
                time *= 10; // to 100 ns ticks
            if (type == 0x29)
                return new TimeSpan(time);
            int days = b[timeLength] | b[timeLength + 1] << 8 | b[timeLength + 2] << 16;
            DateTime value = new DateTime(1, 1, 1).AddDays(days).AddTicks(time);
            // For DATETIMEOFFSET a plain DateTime comes back and the offset is dropped, where SQL
            // Server keeps a datetimeoffset value.
            return type == 0x2B ? value.AddMinutes(BitConverter.ToInt16(b, timeLength + 3)) : value; // offset: local clock
        }

        private sealed class Reader
        {
            private readonly byte[] data;
            public int Position;

            public Reader(byte[] data, int position)
            {
                this.data = data;
                Position = position;
            }

            public int U8() { return data[Position++]; }
            public int U16() { Position += 2; return BitConverter.ToUInt16(data, Position - 2); }
            public int I32() { Position += 4; return BitConverter.ToInt32(data, Position - 4); }
            public long I64() { Position += 8; return BitConverter.ToInt64(data, Position - 8); }
            public string Text(int bytes) { return Encoding.Unicode.GetString(Take(bytes)); }

            public byte[] Take(int n)
            {
                byte[] b = new byte[n];
                Buffer.BlockCopy(data, Position, b, 0, n);
                Position += n;
                return b;
            }

            public byte[] Plp()
            {
                if (I64() == -1)
                    return null;
                MemoryStream value = new MemoryStream();
                for (int n = I32(); n != 0; n = I32())
                    value.Write(Take(n), 0, n);
                return value.ToArray();
            }
        }
    }
}
