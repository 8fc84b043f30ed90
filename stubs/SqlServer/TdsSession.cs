// Stand-in for SQL Server: one client connection, speaking TDS 7.4 as System.Data.SqlClient uses
// it (PRELOGIN without encryption, LOGIN7, SQL batches, sp_executesql RPCs, transaction-manager
// requests, the pool's reset flag), each on a SQLite connection of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace LorlaVel.Stubs.SqlServer
{
    internal sealed class TdsSession
    {
        private const byte DoneToken = 0xFD, DoneProcToken = 0xFE, DoneInProcToken = 0xFF;
        private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;

        private readonly TdsServer _server;
        private readonly TcpClient _client;
        private Stream _stream;
        private SqliteConnection _db;
        private MemoryStream _buffer = new MemoryStream();
        private BinaryWriter _out;
        private int _packetSize = 4096;
        private long _transactionId;
        private long _nextTransactionId;
        private bool _fmtOnly;
        private long _rowCount;
        private long? _scopeIdentity;

        public TdsSession(TdsServer server, TcpClient client, SqliteConnection db)
        {
            _server = server;
            _client = client;
            _db = db;
            _out = new BinaryWriter(_buffer, Encoding.Unicode);
        }

        public void Close()
        {
            _client.Close();
        }

        /// <summary>
        /// Runs a script at start; a failing statement throws.
        /// </summary>
        public void RunScript(string script)
        {
            foreach (string statement in SqlTranslator.Split(script))
            {
                Execute(statement, new List<SqliteParameter>());
            }
            _buffer.SetLength(0);
        }

        public void Run()
        {
            try
            {
                _stream = _client.GetStream();
                byte type, status;
                byte[] message;
                while ((message = ReadMessage(out type, out status)) != null)
                {
                    if ((status & 0x08) != 0)
                    {
                        ResetConnection();
                    }
                    BinaryReader reader = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: if (!Login(message)) { return; } break;
                        case 0x01: SkipHeaders(reader); Batch(Encoding.Unicode.GetString(message, (int)reader.BaseStream.Position, message.Length - (int)reader.BaseStream.Position), new List<SqliteParameter>(), false); break;
                        case 0x03: SkipHeaders(reader); Rpc(reader); break;
                        case 0x0E: SkipHeaders(reader); TransactionManager(reader); break;
                        // An attention is only answered with a DONE carrying the attention flag;
                        // messages run one at a time here, so nothing is cancelled, as SQL Server
                        // does with a running request.
                        case 0x06: WriteDone(DoneToken, DoneAttention, 0); break;
                        default: throw new InvalidDataException("Unknown TDS message type " + type);
                    }
                    Send();
                }
            }
            catch (Exception ex)
            {
                _server.WriteLog("session ended: {0}", ex.Message);
            }
            finally
            {
                _client.Close();
                if (_db != null)
                {
                    _db.Dispose();
                }
            }
        }

        private byte[] ReadMessage(out byte type, out byte status)
        {
            MemoryStream message = new MemoryStream();
            type = status = 0;
            for (bool first = true; ; first = false)
            {
                byte[] header = ReadExact(8);
                if (header == null)
                {
                    return null;
                }
                if (first)
                {
                    type = header[0];
                    status = header[1];
                }
                byte[] body = ReadExact(((header[2] << 8) | header[3]) - 8);
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                {
                    return message.ToArray();
                }
            }
        }

        private byte[] ReadExact(int count)
        {
            byte[] data = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = _stream.Read(data, read, count - read);
                if (n <= 0)
                {
                    return null;
                }
                read += n;
            }
            return data;
        }

        private void Send()
        {
            if (_buffer.Length == 0)
            {
                return;
            }
            byte[] data = _buffer.ToArray();
            _buffer.SetLength(0);
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(_packetSize - 8, data.Length - offset);
                bool last = offset + length >= data.Length;
                byte[] header = { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 51, packetId++, 0 };
                _stream.Write(header, 0, 8);
                _stream.Write(data, offset, length);
                offset += length;
            }
            while (offset < data.Length);
            _stream.Flush();
        }

        private static void SkipHeaders(BinaryReader reader)
        {
            reader.BaseStream.Position = reader.ReadInt32();
        }

        private void PreLogin()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off), terminator.
            byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                _out.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
                offset += options[i].Length;
            }
            _out.Write((byte)0xFF);
            foreach (byte[] option in options)
            {
                _out.Write(option);
            }
        }

        private static string LoginString(byte[] login, int position, bool password)
        {
            int offset = login[position] | login[position + 1] << 8;
            int length = (login[position + 2] | login[position + 3] << 8) * 2;
            byte[] text = new byte[length];
            Array.Copy(login, offset, text, 0, length);
            if (password)
            {
                for (int i = 0; i < length; i++)
                {
                    int b = text[i] ^ 0xA5;
                    text[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
                }
            }
            return Encoding.Unicode.GetString(text);
        }

        private bool Login(byte[] login)
        {
            string user = LoginString(login, 40, false);
            string password = LoginString(login, 44, true);
            string database = LoginString(login, 68, false);
            // Only a SQL login's user name and password are compared; the integrated (Windows)
            // authentication that SQL Server also accepts is not handled.
            if (user != _server.User || password != _server.Password)
            {
                _server.WriteLog("login failed for user '{0}'", user);
                WriteError(18456, 1, 14, string.Format("Login failed for user '{0}'.", user));
                WriteDone(DoneToken, DoneError, 0);
                Send();
                return false;
            }
            if (database.Length > 0 && !string.Equals(database, _server.Database, StringComparison.OrdinalIgnoreCase))
            {
                WriteError(4060, 1, 11, string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", database));
                WriteDone(DoneToken, DoneError, 0);
                Send();
                return false;
            }
            _db = _server.OpenDatabase();
            int packetSize = BitConverter.ToInt32(login, 8);
            WriteEnvChange(1, _server.Database, "master");
            _out.Write((byte)0xE3);
            _out.Write((ushort)(3 + TdsTypes.DefaultCollation.Length));
            _out.Write((byte)7);
            _out.Write((byte)TdsTypes.DefaultCollation.Length);
            _out.Write(TdsTypes.DefaultCollation);
            _out.Write((byte)0);
            const string program = "Microsoft SQL Server";
            _out.Write((byte)0xAD);
            _out.Write((ushort)(10 + program.Length * 2));
            _out.Write(new byte[] { 1, 0x74, 0, 0, 0x04 });
            TdsTypes.WriteBVarChar(_out, program);
            _out.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            if (packetSize >= 512 && packetSize <= 32767)
            {
                WriteEnvChange(4, packetSize.ToString(), _packetSize.ToString());
            }
            WriteDone(DoneToken, 0, 0);
            Send();
            if (packetSize >= 512 && packetSize <= 32767)
            {
                _packetSize = packetSize;
            }
            return true;
        }

        private void ResetConnection()
        {
            // On the pool's reset flag, this stub only rolls back an open transaction and turns
            // FMTONLY off, whereas SQL Server's reset also restores SET options and drops
            // temporary tables.
            if (_transactionId != 0)
            {
                TdsServer.Scalar(_db, "ROLLBACK");
                _transactionId = 0;
            }
            _fmtOnly = false;
        }

        private void TransactionManager(BinaryReader reader)
        {
            ushort request = reader.ReadUInt16();
            try
            {
                // Only begin (5), commit (7) and rollback (8) are handled, and a begin request's
                // isolation level is not read; other requests that SQL Server serves, such as save
                // points and promotion to a distributed transaction, get error 3902 here.
                if (request == 5)
                {
                    TdsServer.Scalar(_db, "BEGIN");
                    _transactionId = ++_nextTransactionId;
                    WriteTransactionChange(8, _transactionId, 0);
                }
                else if (request == 7 || request == 8)
                {
                    TdsServer.Scalar(_db, request == 7 ? "COMMIT" : "ROLLBACK");
                    WriteTransactionChange(request == 7 ? (byte)9 : (byte)10, 0, _transactionId);
                    _transactionId = 0;
                }
                else
                {
                    throw new NotSupportedException("Transaction manager request " + request + " is not supported.");
                }
                WriteDone(DoneToken, 0, 0);
            }
            catch (Exception ex)
            {
                WriteError(3902, 1, 16, ex.Message);
                WriteDone(DoneToken, DoneError, 0);
            }
        }

        private void WriteTransactionChange(byte type, long newId, long oldId)
        {
            _out.Write((byte)0xE3);
            _out.Write((ushort)(3 + (newId != 0 ? 8 : 0) + (oldId != 0 ? 8 : 0)));
            _out.Write(type);
            foreach (long id in new[] { newId, oldId })
            {
                _out.Write((byte)(id != 0 ? 8 : 0));
                if (id != 0)
                {
                    _out.Write(id);
                }
            }
        }

        private void Rpc(BinaryReader reader)
        {
            ushort nameLength = reader.ReadUInt16();
            // A procedure sent by ID is taken as sp_executesql only for ID 10; any other
            // procedure, such as sp_prepare or sp_execute, which SQL Server runs, ends in error
            // 2812 below.
            string procedure = nameLength == 0xFFFF ? (reader.ReadUInt16() == 10 ? "sp_executesql" : "?") : new string(reader.ReadChars(nameLength));
            reader.ReadUInt16();
            List<object> values = new List<object>();
            List<SqliteParameter> parameters = new List<SqliteParameter>();
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                string name = new string(reader.ReadChars(reader.ReadByte()));
                // The parameter's status flags are skipped, so output parameters get no value
                // back, whereas SQL Server returns theirs in RETURNVALUE tokens.
                reader.ReadByte();
                object value = TdsTypes.ReadValue(reader);
                values.Add(value);
                if (name.Length > 0)
                {
                    parameters.Add(new SqliteParameter(name, value ?? DBNull.Value));
                }
            }
            if (!string.Equals(procedure, "sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count == 0)
            {
                WriteError(2812, 62, 16, string.Format("Could not find stored procedure '{0}'.", procedure));
                WriteDone(DoneProcToken, DoneError, 0);
                return;
            }
            Batch((string)values[0], parameters, true);
        }

        private void Batch(string sql, List<SqliteParameter> parameters, bool rpc)
        {
            byte done = rpc ? DoneInProcToken : DoneToken;
            _scopeIdentity = null;
            List<string> statements = SqlTranslator.Split(sql);
            for (int i = 0; i < statements.Count; i++)
            {
                try
                {
                    ushort command = Execute(statements[i], parameters);
                    WriteDone(done, (ushort)((command != 0 ? DoneCount : 0) | (i < statements.Count - 1 || rpc ? DoneMore : 0)), command != 0 ? _rowCount : 0, command);
                }
                catch (Exception ex)
                {
                    // Every failing statement is reported as error 50000 with SQLite's message and
                    // ends the batch, whereas SQL Server gives each error its own number and,
                    // after many errors such as a constraint violation, goes on with the next
                    // statement.
                    _server.WriteLog("error: {0} in: {1}", ex.Message, statements[i]);
                    WriteError(50000, 1, 16, ex.Message);
                    WriteDone(rpc ? DoneProcToken : DoneToken, DoneError, 0);
                    return;
                }
            }
            if (rpc)
            {
                _out.Write((byte)0x79);
                _out.Write(0);
                WriteDone(DoneProcToken, 0, 0);
            }
            else if (statements.Count == 0)
            {
                WriteDone(DoneToken, 0, 0);
            }
        }

        /// <summary>
        /// Runs one statement, writing its result set if it has one. Gives the statement's command
        /// code when it has a row count (SELECT 0xC1, INSERT 0xC3, DELETE 0xC4, UPDATE 0xC5), else 0.
        /// </summary>
        private ushort Execute(string statement, List<SqliteParameter> parameters)
        {
            // SET options other than FMTONLY are accepted and ignored, so SET NOCOUNT ON still
            // leaves row counts in the DONE tokens, unlike SQL Server.
            Match set = Regex.Match(statement, @"^SET\s+(\w+)\s+(ON|OFF)$", RegexOptions.IgnoreCase);
            if (set.Success)
            {
                if (set.Groups[1].Value.Equals("FMTONLY", StringComparison.OrdinalIgnoreCase))
                {
                    _fmtOnly = set.Groups[2].Value.Equals("ON", StringComparison.OrdinalIgnoreCase);
                }
                return 0;
            }
            string sql = SqlTranslator.Translate(statement, _rowCount, _scopeIdentity);
            using (SqliteCommand command = new SqliteCommand(sql, _db))
            {
                foreach (SqliteParameter parameter in parameters)
                {
                    if (Regex.IsMatch(sql, Regex.Escape(parameter.ParameterName) + @"\b", RegexOptions.IgnoreCase))
                    {
                        command.Parameters.Add(new SqliteParameter(parameter.ParameterName, parameter.Value));
                    }
                }
                if (!Regex.IsMatch(sql, @"^\s*SELECT\b", RegexOptions.IgnoreCase))
                {
                    int changed = command.ExecuteNonQuery();
                    string table = SqlTranslator.InsertTable(sql);
                    if (table != null)
                    {
                        // An INSERT into a table without AUTOINCREMENT sets SCOPE_IDENTITY() to
                        // NULL here, whereas in SQL Server it keeps the last identity value
                        // inserted in the batch.
                        _scopeIdentity = HasIdentity(table) ? (long?)(long)TdsServer.Scalar(_db, "SELECT last_insert_rowid()") : null;
                    }
                    Match dml = Regex.Match(sql, @"^\s*(INSERT|DELETE|UPDATE)\b", RegexOptions.IgnoreCase);
                    _rowCount = dml.Success ? changed : 0;
                    return dml.Success ? (ushort)(0xC3 + Array.IndexOf(new[] { "INSERT", "DELETE", "UPDATE" }, dml.Groups[1].Value.ToUpperInvariant())) : (ushort)0;
                }
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    List<object[]> rows = new List<object[]>();
                    while (!_fmtOnly && reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                    _out.Write((byte)0x81);
                    _out.Write((ushort)reader.FieldCount);
                    Column[] columns = new Column[reader.FieldCount];
                    for (int i = 0; i < columns.Length; i++)
                    {
                        columns[i] = TdsTypes.ColumnFor(reader.GetName(i), reader.GetDataTypeName(i), rows, i);
                        TdsTypes.WriteColumn(_out, columns[i]);
                    }
                    foreach (object[] row in rows)
                    {
                        _out.Write((byte)0xD1);
                        for (int i = 0; i < columns.Length; i++)
                        {
                            TdsTypes.WriteValue(_out, columns[i], row[i]);
                        }
                    }
                    _rowCount = rows.Count;
                    return 0xC1;
                }
            }
        }

        private bool HasIdentity(string table)
        {
            string sql = TdsServer.Scalar(_db, "SELECT sql FROM sqlite_master WHERE type='table' AND name=@name COLLATE NOCASE", new SqliteParameter("@name", table)) as string;
            return sql != null && sql.IndexOf("AUTOINCREMENT", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private void WriteEnvChange(byte type, string newValue, string oldValue)
        {
            _out.Write((byte)0xE3);
            _out.Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
            _out.Write(type);
            TdsTypes.WriteBVarChar(_out, newValue);
            TdsTypes.WriteBVarChar(_out, oldValue);
        }

        private void WriteError(int number, byte state, byte severity, string message)
        {
            // The server name is fixed, and the procedure name and line number written below are
            // always empty and 1, where SQL Server names the procedure and line of the failing
            // statement.
            const string server = "LORLAVEL-STANDIN";
            _out.Write((byte)0xAA);
            _out.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            _out.Write(number);
            _out.Write(state);
            _out.Write(severity);
            _out.Write((ushort)message.Length);
            _out.Write(Encoding.Unicode.GetBytes(message));
            TdsTypes.WriteBVarChar(_out, server);
            _out.Write((byte)0);
            _out.Write(1);
        }

        private void WriteDone(byte token, ushort status, long rowCount, ushort command = 0)
        {
            _out.Write(token);
            _out.Write(status);
            _out.Write(command);
            _out.Write(rowCount);
        }
    }
}
