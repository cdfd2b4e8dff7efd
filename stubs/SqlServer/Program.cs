// Stand-in for SQL Server, for machines that have none: answers the TDS protocol on 127.0.0.1
// and keeps the DorteLix database in a SQLite file (Microsoft.Data.Sqlite). It runs the T-SQL
// that DataAccessLayer and PushNotification send and the schema's stored procedures, translating
// only what they use, and delivers SqlDependency query notifications.
// Usage: SqlServer <port> <database file> <schema .sql, run when the file is new>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            bool isNew = !File.Exists(args[1]);
            var engine = new Engine(args[1]);
            if (isNew)
                engine.RunScript(File.ReadAllText(args[2]));
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(() => new Session(client, engine).Run()) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>One client connection: reads TDS messages and answers them.</summary>
    public class Session
    {
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly Engine _engine;

        public Session(TcpClient client, Engine engine)
        {
            _client = client;
            _stream = client.GetStream();
            _engine = engine;
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] payload;
                while (ReadMessage(out type, out payload))
                {
                    var reply = new TdsWriter();
                    switch (type)
                    {
                        case 0x12: // PRELOGIN: encryption not supported
                            reply.Bytes(0x01, 0x00, 0x06, 0x00, 0x01, 0xFF, 0x02);
                            break;
                        case 0x10: // LOGIN7
                            // Any LOGIN7 is accepted: the user name and password are never read,
                            // unlike SQL Server, which checks them.
                            reply.Bytes(0xE3, 0x08, 0x00, 0x07, 0x05, 0x09, 0x04, 0xD0, 0x00, 0x34, 0x00);
                            var ack = new TdsWriter();
                            ack.Bytes(0x01, 0x74, 0x00, 0x00, 0x04);
                            ack.BVarChar("Microsoft SQL Server");
                            ack.Bytes(0x0F, 0x00, 0x00, 0x00);
                            reply.Byte(0xAD);
                            reply.UShort(ack.Length);
                            reply.Bytes(ack.ToArray());
                            reply.Done(0xFD, 0, 0, 0);
                            break;
                        case 0x01:
                            Batch(new TdsReader(payload), reply);
                            break;
                        case 0x03:
                            Rpc(new TdsReader(payload), reply);
                            break;
                        case 0x06: // ATTENTION
                            reply.Done(0xFD, 0x20, 0, 0);
                            break;
                        // Transaction manager requests are not carried out: they only get a DONE,
                        // so no transaction begins or ends as it would in SQL Server.
                        default: // transaction manager requests and the rest
                            reply.Done(0xFD, 0, 0, 0);
                            break;
                    }
                    if (reply.Length > 0) // nothing for a WAITFOR cut short: the ATTENTION is answered
                        Send(reply.ToArray());
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                _client.Close();
            }
        }

        private bool ReadMessage(out byte type, out byte[] payload)
        {
            var all = new MemoryStream();
            var header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadFull(header, 8))
                {
                    payload = null;
                    return false;
                }
                type = header[0];
                int length = (header[2] << 8) | header[3];
                var body = new byte[length - 8];
                if (!ReadFull(body, body.Length))
                {
                    payload = null;
                    return false;
                }
                all.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                    break;
            }
            payload = all.ToArray();
            return true;
        }

        private bool ReadFull(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = _stream.Read(buffer, read, count - read);
                if (n == 0)
                    return false;
                read += n;
            }
            return true;
        }

        private void Send(byte[] data)
        {
            // Replies are cut into packets of at most 4096 bytes; the packet size the client asks
            // for in LOGIN7 is never read.
            const int max = 4096 - 8;
            int offset = 0;
            byte packetId = 1;
            do
            {
                int size = Math.Min(max, data.Length - offset);
                var packet = new byte[size + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + size >= data.Length ? 0x01 : 0x00);
                packet[2] = (byte)((size + 8) >> 8);
                packet[3] = (byte)(size + 8);
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, size);
                _stream.Write(packet, 0, packet.Length);
                offset += size;
            } while (offset < data.Length);
        }

        /// <summary>ALL_HEADERS: returns the query notification header (notifyId, service) if any.</summary>
        private static string[] ReadHeaders(TdsReader rd)
        {
            string[] notification = null;
            int end = rd.Position + rd.Int();
            while (rd.Position < end)
            {
                int next = rd.Position + rd.Int();
                if (rd.UShort() == 1)
                {
                    string id = rd.UnicodeBytes(rd.UShort());
                    string options = rd.UnicodeBytes(rd.UShort());
                    int at = options.IndexOf("service=", StringComparison.OrdinalIgnoreCase);
                    string service = options.Substring(at + 8).Split(';')[0].Trim('"');
                    notification = new[] { id, service };
                }
                rd.Position = next;
            }
            return notification;
        }

        private void Batch(TdsReader rd, TdsWriter reply)
        {
            string[] notification = ReadHeaders(rd);
            string sql = rd.UnicodeBytes(rd.Remaining);
            var results = new List<Result>();
            Exception error = _engine.Execute(sql, new Dictionary<string, object>(), notification, results);
            for (int i = 0; i < results.Count; i++)
            {
                Result r = results[i];
                ushort more = (ushort)(i < results.Count - 1 || error != null ? 0x01 : 0x00);
                if (r.Columns != null)
                    WriteRows(reply, r);
                reply.Done(0xFD, (ushort)(more | (r.Columns != null || r.IsDml ? 0x10 : 0)), r.Columns != null ? 0xC1 : 0xC5, r.Count);
            }
            if (error != null)
            {
                WriteError(reply, error);
                reply.Done(0xFD, 0x02, 0, 0);
            }
            else if (results.Count == 0)
                reply.Done(0xFD, 0, 0, 0);
        }

        private void Rpc(TdsReader rd, TdsWriter reply)
        {
            string[] notification = ReadHeaders(rd);
            int nameLength = rd.UShort();
            // Procedure IDs other than sp_executesql become names such as sp_11 and are looked up
            // among stored procedures, so requests like sp_prepare fail here, unlike SQL Server.
            string procedure = nameLength == 0xFFFF ? "sp_" + rd.UShort() : rd.Unicode(nameLength);
            rd.UShort(); // option flags
            var parameters = new Dictionary<string, object>();
            var outputs = new List<string>();
            var unnamed = new List<object>();
            while (rd.Remaining > 0)
            {
                string name = rd.Unicode(rd.Byte());
                byte status = rd.Byte();
                object value = rd.Value();
                // Of the unnamed parameters only the first, the statement, is used, and parameter
                // declarations are never parsed: values bind by name with the types they were sent
                // in.
                if (name.Length == 0)
                    unnamed.Add(value);
                else if ((status & 0x02) == 0) // a parameter sent as DEFAULT is not supplied
                    parameters[name] = value;
                if ((status & 0x01) != 0)
                    outputs.Add(name);
            }

            var results = new List<Result>();
            Exception error;
            if (procedure == "sp_10") // sp_executesql
                error = _engine.Execute((string)unnamed[0], parameters, notification, results, this);
            else
                error = _engine.ExecuteProcedure(procedure, parameters, notification, results);

            if (results.Exists(r => r.Attention))
                return;
            foreach (Result r in results)
            {
                if (r.Columns != null)
                    WriteRows(reply, r);
                if (r.Columns != null || r.IsDml)
                    reply.Done(0xFF, 0x11, r.Columns != null ? 0xC1 : 0xC5, r.Count);
            }
            if (error != null)
            {
                WriteError(reply, error);
                reply.Done(0xFF, 0x03, 0, 0);
                reply.Done(0xFE, 0x02, 0, 0);
                return;
            }
            // Outputs are typed uniqueidentifier or nvarchar by their value, not by their declared
            // type as SQL Server does; apart from the BEGIN DIALOG handle nothing assigns them, so
            // each returns the value sent, or null.
            for (int i = 0; i < outputs.Count; i++)
            {
                object value;
                parameters.TryGetValue(outputs[i], out value);
                reply.Byte(0xAC);
                reply.UShort(i);
                reply.BVarChar(outputs[i]);
                reply.Bytes(0x01, 0, 0, 0, 0, 0x01, 0x00);
                reply.TypeInfo(value is Guid ? "uniqueidentifier" : "nvarchar");
                reply.Value(value is Guid ? "uniqueidentifier" : "nvarchar", value);
            }
            reply.Done(0xFE, 0, 0, 0);
        }

        /// <summary>True when the client has sent something (an ATTENTION) while a WAITFOR runs.</summary>
        public bool HasIncoming
        {
            get { return _client.Available > 0; }
        }

        private static void WriteRows(TdsWriter reply, Result r)
        {
            reply.Byte(0x81);
            reply.UShort(r.Columns.Length);
            for (int i = 0; i < r.Columns.Length; i++)
            {
                reply.Bytes(0, 0, 0, 0, 0x01, 0x00);
                reply.TypeInfo(r.Types[i]);
                reply.BVarChar(r.Columns[i]);
            }
            foreach (object[] row in r.Rows)
            {
                reply.Byte(0xD1);
                for (int i = 0; i < row.Length; i++)
                    reply.Value(r.Types[i], row[i]);
            }
        }

        private static void WriteError(TdsWriter reply, Exception error)
        {
            string message = error.Message;
            // Error numbers are guessed from SQLite's message text: a missing table gives 208,
            // "Must add values" gives 8178 and every other error 50000, while SQL Server reports
            // each error's own number.
            int number = message.Contains("no such table") ? 208 : message.Contains("Must add values") ? 8178 : 50000;
            var token = new TdsWriter();
            token.Int(number);
            token.Bytes(0x01, 0x10);
            token.UShort(message.Length);
            token.Bytes(Encoding.Unicode.GetBytes(message));
            token.BVarChar("DorteLix");
            token.BVarChar("");
            token.Int(1);
            reply.Byte(0xAA);
            reply.UShort(token.Length);
            reply.Bytes(token.ToArray());
        }
    }

    /// <summary>What one statement gave: rows with their column names and types, or a count.</summary>
    public class Result
    {
        public string[] Columns;
        public string[] Types;
        public List<object[]> Rows = new List<object[]>();
        public long Count;
        public bool IsDml;
        public bool Attention;
    }

    public class TdsReader
    {
        private readonly byte[] _data;
        public int Position;

        public TdsReader(byte[] data)
        {
            _data = data;
        }

        public int Remaining
        {
            get { return _data.Length - Position; }
        }

        public byte Byte()
        {
            return _data[Position++];
        }

        public int UShort()
        {
            Position += 2;
            return BitConverter.ToUInt16(_data, Position - 2);
        }

        public int Int()
        {
            Position += 4;
            return BitConverter.ToInt32(_data, Position - 4);
        }

        public byte[] Take(int count)
        {
            var bytes = new byte[count];
            Buffer.BlockCopy(_data, Position, bytes, 0, count);
            Position += count;
            return bytes;
        }

        public string Unicode(int chars)
        {
            return UnicodeBytes(chars * 2);
        }

        public string UnicodeBytes(int bytes)
        {
            return Encoding.Unicode.GetString(Take(bytes));
        }

        /// <summary>Reads an RPC parameter's TYPE_INFO and value.</summary>
        public object Value()
        {
            // Only integer, bit, float, datetime, uniqueidentifier, nvarchar, varchar and binary
            // parameters are read; any other type is not supported, where SQL Server accepts it.
            byte type = Byte();
            switch (type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24:
                    Byte();
                    int length = Byte();
                    if (length == 0)
                        return null;
                    byte[] b = Take(length);
                    if (type == 0x26)
                        return length == 8 ? BitConverter.ToInt64(b, 0) : length == 4 ? BitConverter.ToInt32(b, 0) : length == 2 ? BitConverter.ToInt16(b, 0) : (long)b[0];
                    if (type == 0x68)
                        return b[0] != 0;
                    if (type == 0x6D)
                        return length == 8 ? BitConverter.ToDouble(b, 0) : BitConverter.ToSingle(b, 0);
                    if (type == 0x24)
                        return new Guid(b);
                    if (length == 4)
                        return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
                    return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(BitConverter.ToUInt32(b, 4) * 10 / 3.0);
                case 0xE7: case 0xA7:
                    int max = UShort();
                    Take(5);
                    byte[] text = max == 0xFFFF ? Plp() : Bytes16();
                    if (text == null)
                        return null;
                    // varchar is decoded as Latin-1, ignoring the collation sent with it, where
                    // SQL Server uses that collation's code page.
                    return type == 0xE7 ? Encoding.Unicode.GetString(text) : Encoding.Latin1.GetString(text);
                case 0xA5: case 0xAD:
                    return UShort() == 0xFFFF ? Plp() : Bytes16();
                default:
                    throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
            }
        }

        private byte[] Bytes16()
        {
            int length = UShort();
            return length == 0xFFFF ? null : Take(length);
        }

        private byte[] Plp()
        {
            Position += 8;
            if (BitConverter.ToInt64(_data, Position - 8) == -1)
                return null;
            var all = new MemoryStream();
            for (int chunk = Int(); chunk != 0; chunk = Int())
                all.Write(Take(chunk), 0, chunk);
            return all.ToArray();
        }
    }

    public class TdsWriter
    {
        private readonly MemoryStream _out = new MemoryStream();

        public int Length
        {
            get { return (int)_out.Length; }
        }

        public byte[] ToArray()
        {
            return _out.ToArray();
        }

        public void Byte(byte b)
        {
            _out.WriteByte(b);
        }

        public void Bytes(params byte[] bytes)
        {
            _out.Write(bytes, 0, bytes.Length);
        }

        public void UShort(int value)
        {
            Bytes(BitConverter.GetBytes((ushort)value));
        }

        public void Int(int value)
        {
            Bytes(BitConverter.GetBytes(value));
        }

        public void BVarChar(string text)
        {
            Byte((byte)text.Length);
            Bytes(Encoding.Unicode.GetBytes(text));
        }

        public void Done(byte token, ushort status, int command, long count)
        {
            Byte(token);
            UShort(status);
            UShort(command);
            Bytes(BitConverter.GetBytes(count));
        }

        /// <summary>TYPE_INFO for a column type as the engine names it.</summary>
        public void TypeInfo(string type)
        {
            switch (type)
            {
                case "int": Bytes(0x26, 0x04); break;
                case "bigint": Bytes(0x26, 0x08); break;
                case "float": Bytes(0x6D, 0x08); break;
                case "bit": Bytes(0x68, 0x01); break;
                case "datetime": Bytes(0x6F, 0x08); break;
                case "uniqueidentifier": Bytes(0x24, 0x10); break;
                case "xml": Bytes(0xF1, 0x00); break;
                default: Bytes(0xE7, 0xFF, 0xFF, 0x09, 0x04, 0xD0, 0x00, 0x34); break;
            }
        }

        public void Value(string type, object value)
        {
            if (value == null || value is DBNull)
            {
                if (type == "nvarchar" || type == "xml")
                    Bytes(0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF);
                else
                    Byte(0);
                return;
            }
            switch (type)
            {
                case "int": Byte(4); Int(Convert.ToInt32(value)); break;
                case "bigint": Byte(8); Bytes(BitConverter.GetBytes(Convert.ToInt64(value))); break;
                case "float": Byte(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(value))); break;
                case "bit": Byte(1); Byte((byte)(Convert.ToInt64(value) != 0 ? 1 : 0)); break;
                case "uniqueidentifier": Byte(16); Bytes(((Guid)value).ToByteArray()); break;
                case "datetime":
                    DateTime date = value as DateTime? ?? DateTime.Parse(value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    TimeSpan since = date - new DateTime(1900, 1, 1);
                    Byte(8);
                    Int(since.Days);
                    Bytes(BitConverter.GetBytes((uint)Math.Round((since - TimeSpan.FromDays(since.Days)).TotalMilliseconds * 3 / 10)));
                    break;
                default:
                    byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                    Bytes(BitConverter.GetBytes((long)text.Length));
                    if (text.Length > 0)
                    {
                        Int(text.Length);
                        Bytes(text);
                    }
                    Int(0);
                    break;
            }
        }
    }
}
