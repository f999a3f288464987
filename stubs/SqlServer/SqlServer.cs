// Stand-in for Microsoft SQL Server, which cannot be had here. It speaks the part of TDS 7.4 that Mono's SqlClient sends
// for the SQL Server injector (injector.sqlwrapper.SQLWrapper): pre-login (no encryption), login with the one SQL login
// it is given, SQL batches, sp_executesql calls with nvarchar and int parameters, attention; it answers with results
// (column metadata and rows), DONE tokens, and ERROR tokens for a refused login or statement.
// The SQL itself is run by SQLite: each database is a file <name>.db in the data folder (an empty file is an empty
// database), a table [schema].[name] is the SQLite table "schema.name", other [names] become "names", and the catalog
// views sys.databases, sys.schemas, sys.tables and sys.partitions are filled from SQLite's own catalog before a
// statement that reads them.
// Start: mono SqlServer.exe <port> <data folder> <login> <password>   (it listens on 127.0.0.1:<port>)

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("Usage: SqlServer.exe <port> <data folder> <login> <password>");
                return 2;
            }
            Directory.CreateDirectory(args[1]);
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0], CultureInfo.InvariantCulture));
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                var session = new Session(client.GetStream(), args[1], args[2], args[3]);
                new Thread(() =>
                {
                    using (client)
                    {
                        session.Run();
                    }
                }) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>
    /// One client connection: reads its request messages and answers each with one tabular result message.
    /// </summary>
    internal class Session
    {
        private const byte SqlBatch = 0x01, Rpc = 0x03, Attention = 0x06, Login = 0x10, PreLogin = 0x12;
        private const byte DoneToken = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        private const int MaxPacket = 4096;

        private readonly Stream _stream;
        private readonly string _folder;
        private readonly string _login;
        private readonly string _password;
        private Database _database;
        private byte _packetId;

        public Session(Stream stream, string folder, string login, string password)
        {
            _stream = stream;
            _folder = folder;
            _login = login;
            _password = password;
        }

        public void Run()
        {
            try
            {
                byte type;
                for (byte[] message = Read(out type); message != null; message = Read(out type))
                {
                    var answer = new Tokens();
                    bool keep = true;
                    switch (type)
                    {
                        case PreLogin:
                            answer.PreLogin();
                            break;
                        case Login:
                            keep = LogIn(message, answer);
                            break;
                        case SqlBatch:
                            Execute(Encoding.Unicode.GetString(message, Headers(message), message.Length - Headers(message)), null, answer, false);
                            break;
                        case Rpc:
                            Call(message, answer);
                            break;
                        case Attention:
                            answer.Done(DoneToken, DoneAttention, 0);
                            break;
                        default:
                            answer.Error(50000, 16, "Request type " + type + " is not supported");
                            answer.Done(DoneToken, DoneError, 0);
                            break;
                    }
                    Send(answer.ToArray());
                    if (!keep)
                    {
                        return;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
            finally
            {
                if (_database != null)
                {
                    _database.Dispose();
                }
            }
        }

        /// <summary>
        /// LOGIN7: accepts only the server's login and an existing database (none: master); false closes the connection.
        /// </summary>
        private bool LogIn(byte[] message, Tokens answer)
        {
            string user = Text(message, 40);
            byte[] password = new byte[BitConverter.ToUInt16(message, 46) * 2];
            for (int i = 0; i < password.Length; i++)
            {
                int b = message[BitConverter.ToUInt16(message, 44) + i] ^ 0xA5;
                password[i] = (byte)((b << 4 | b >> 4) & 0xFF);
            }
            string database = Text(message, 68);
            if (database.Length == 0)
            {
                database = "master";
            }
            if (user != _login || Encoding.Unicode.GetString(password) != _password)
            {
                answer.Error(18456, 14, "Login failed for user '" + user + "'.");
            }
            else if (!Database.Exists(_folder, database))
            {
                answer.Error(4060, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
            }
            else
            {
                _database = new Database(_folder, database);
                answer.LoginAck(database);
                answer.Done(DoneToken, 0, 0);
                return true;
            }
            answer.Done(DoneToken, DoneError, 0);
            return false;
        }

        /// <summary>
        /// An RPC request: only sp_executesql (procedure id 10 or its name), whose first parameter is the statement and
        /// whose second declares the others.
        /// </summary>
        private void Call(byte[] message, Tokens answer)
        {
            int p = Headers(message);
            int nameLength = BitConverter.ToUInt16(message, p);
            string procedure = nameLength == 0xFFFF ? "#" + BitConverter.ToUInt16(message, p + 2) : Encoding.Unicode.GetString(message, p + 2, nameLength * 2);
            p += nameLength == 0xFFFF ? 6 : 4 + nameLength * 2;
            var parameters = new List<KeyValuePair<string, object>>();
            try
            {
                while (p < message.Length)
                {
                    int length = message[p];
                    string name = Encoding.Unicode.GetString(message, p + 1, length * 2);
                    p += 1 + length * 2;
                    parameters.Add(new KeyValuePair<string, object>(name, Value(message, ref p)));
                }
            }
            catch (NotSupportedException ex)
            {
                answer.Error(8016, 16, ex.Message);
                answer.Done(DoneProc, DoneError, 0);
                return;
            }
            if ((procedure != "#10" && procedure != "sp_executesql") || parameters.Count == 0)
            {
                answer.Error(2812, 16, "Could not find stored procedure '" + procedure + "'.");
                answer.Done(DoneProc, DoneError, 0);
                return;
            }
            Execute((string)parameters[0].Value, parameters.GetRange(Math.Min(2, parameters.Count), Math.Max(0, parameters.Count - 2)), answer, true);
        }

        /// <summary>
        /// Runs the SQL: its results, then DONE (batch) or DONEINPROC and DONEPROC (RPC); a refused statement gives ERROR.
        /// </summary>
        private void Execute(string sql, List<KeyValuePair<string, object>> parameters, Tokens answer, bool rpc)
        {
            try
            {
                int affected = _database.Execute(sql, parameters, answer, rpc ? DoneInProc : DoneToken);
                answer.Done(rpc ? DoneInProc : DoneToken, (ushort)(affected >= 0 ? DoneCount : 0), Math.Max(affected, 0));
                if (rpc)
                {
                    answer.Done(DoneProc, 0, 0);
                }
            }
            catch (Exception ex) when (!(ex is IOException))
            {
                answer.Error(50000, 16, ex.Message);
                answer.Done(rpc ? DoneProc : DoneToken, DoneError, 0);
            }
        }

        /// <summary>
        /// A parameter value: status byte, TYPE_INFO and value of an int (INTN) or nvarchar/nchar (also max) parameter.
        /// </summary>
        private static object Value(byte[] m, ref int p)
        {
            byte type = m[p + 1];
            p += 2;
            if (type == 0x26)
            {
                int length = m[p + 1];
                p += 2 + length;
                return length == 0 ? null : length == 1 ? m[p - 1] : length == 2 ? BitConverter.ToInt16(m, p - 2)
                    : length == 4 ? BitConverter.ToInt32(m, p - 4) : (object)BitConverter.ToInt64(m, p - 8);
            }
            if (type != 0xE7 && type != 0xEF)
            {
                throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported.");
            }
            bool max = BitConverter.ToUInt16(m, p) == 0xFFFF;
            p += 7;
            if (!max)
            {
                int length = BitConverter.ToUInt16(m, p);
                p += 2 + (length == 0xFFFF ? 0 : length);
                return length == 0xFFFF ? null : Encoding.Unicode.GetString(m, p - length, length);
            }
            ulong total = BitConverter.ToUInt64(m, p);
            p += 8;
            if (total == ulong.MaxValue)
            {
                return null;
            }
            var text = new MemoryStream();
            for (int chunk = BitConverter.ToInt32(m, p); chunk != 0; chunk = BitConverter.ToInt32(m, p))
            {
                text.Write(m, p + 4, chunk);
                p += 4 + chunk;
            }
            p += 4;
            return Encoding.Unicode.GetString(text.ToArray());
        }

        /// <summary>
        /// Start of the request after ALL_HEADERS.
        /// </summary>
        private static int Headers(byte[] message)
        {
            return BitConverter.ToInt32(message, 0);
        }

        /// <summary>
        /// A LOGIN7 string given by its offset and length at position.
        /// </summary>
        private static string Text(byte[] message, int position)
        {
            return Encoding.Unicode.GetString(message, BitConverter.ToUInt16(message, position), BitConverter.ToUInt16(message, position + 2) * 2);
        }

        /// <summary>
        /// Reads the packets of one message; null when the client has gone.
        /// </summary>
        private byte[] Read(out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            do
            {
                if (!Fill(header))
                {
                    return null;
                }
                type = header[0];
                var data = new byte[(header[2] << 8 | header[3]) - 8];
                if (!Fill(data))
                {
                    return null;
                }
                message.Write(data, 0, data.Length);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private bool Fill(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                n = _stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends a tabular result message in packets of at most MaxPacket bytes.
        /// </summary>
        private void Send(byte[] data)
        {
            int offset = 0;
            do
            {
                int length = Math.Min(MaxPacket - 8, data.Length - offset);
                bool last = offset + length == data.Length;
                var packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[6] = ++_packetId;
                Buffer.BlockCopy(data, offset, packet, 8, length);
                _stream.Write(packet, 0, packet.Length);
                offset += length;
            }
            while (offset < data.Length);
            _stream.Flush();
        }
    }
}
