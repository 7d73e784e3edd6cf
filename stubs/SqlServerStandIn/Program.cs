// A stand-in for Microsoft SQL Server, for this project (DbView, the table explorer) only.
// SQL Server can't be had on these machines, so DbView's SQL Server code is exercised against this.
// It speaks only the part of TDS that Mono's System.Data.SqlClient uses here (PRELOGIN without
// encryption, LOGIN7, SQL batches, ATTENTION) and runs each batch as it is on a SQLite file
// DIR/<database>.db through Mono.Data.Sqlite. Nothing else of SQL Server is imitated, except the
// two catalog tables sys.tables and sys.dm_db_partition_stats, refreshed before every batch.
//
// Usage: SqlServerStandIn.exe --port N --user U --password P --data DIR
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

static class Program
{
    internal static string User, Password, DataDir;

    static int Main(string[] args)
    {
        int port = 0;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[i + 1], CultureInfo.InvariantCulture); break;
                case "--user": User = args[i + 1]; break;
                case "--password": Password = args[i + 1]; break;
                case "--data": DataDir = args[i + 1]; break;
                default: port = -1; break;
            }
        }
        if (port <= 0 || User == null || Password == null || DataDir == null || args.Length % 2 != 0)
        {
            Console.Error.WriteLine("usage: SqlServerStandIn.exe --port N --user U --password P --data DIR");
            return 2;
        }

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("listening on 127.0.0.1:" + port);
        Console.Out.Flush();
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
        }
    }
}

/// <summary>One client connection: its socket and its SQLite connection.</summary>
class Session
{
    const ushort DoneMore = 0x0001, DoneError = 0x0002, DoneCount = 0x0010, DoneAttention = 0x0020;
    const int MaxPacket = 4096;
    const int MaxStringChars = 32767; // 65534 bytes of UTF-16, the most the client accepts
    enum Kind { BigInt, Float, NVarChar }

    readonly TcpClient client;
    readonly NetworkStream stream;
    SqliteConnection db;
    byte packetId;

    public Session(TcpClient client)
    {
        this.client = client;
        stream = client.GetStream();
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                byte type;
                byte[] message = ReadMessage(out type);
                if (message == null) return; // the client closed the socket
                switch (type)
                {
                    case 0x12: // PRELOGIN: version 16.0, encryption not supported
                        Send(new byte[] { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF,
                                          0x10, 0x00, 0x10, 0x00, 0x00, 0x00, 0x02 });
                        break;
                    case 0x10: Login(message); break;
                    case 0x01:
                        if (db == null) return; // a batch before a successful login
                        Send(RunBatch(BatchText(message)));
                        break;
                    case 0x06: Send(Tokens(w => Done(w, DoneAttention, 0))); break;
                    default:
                        string text = type == 0x03
                            ? "RPC requests (stored procedure calls, commands with parameters) are not supported by this SQL Server stand-in."
                            : "TDS message type 0x" + type.ToString("X2") + " is not supported by this SQL Server stand-in.";
                        Send(Tokens(w => { Error(w, 50000, 1, 16, text); Done(w, DoneError, 0); }));
                        break;
                }
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("client ended: " + e.GetType().Name + ": " + e.Message);
        }
        finally
        {
            if (db != null) db.Dispose();
            client.Close();
        }
    }

    // ---- packets ----

    /// <summary>Reads packets up to the one with the EOM bit; null when the socket is closed.</summary>
    byte[] ReadMessage(out byte type)
    {
        type = 0;
        var message = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            if (!ReadExactly(header, 8)) return null;
            type = header[0];
            int length = (header[2] << 8) | header[3];
            if (length < 8) throw new InvalidDataException("bad packet length " + length);
            var body = new byte[length - 8];
            if (!ReadExactly(body, body.Length)) return null;
            message.Write(body, 0, body.Length);
            if ((header[1] & 0x01) != 0) return message.ToArray();
        }
    }

    bool ReadExactly(byte[] buffer, int count)
    {
        int done = 0;
        while (done < count)
        {
            int n = stream.Read(buffer, done, count - done);
            if (n <= 0) return false;
            done += n;
        }
        return true;
    }

    /// <summary>Sends one server message (type 0x04) in packets of at most 4096 bytes.</summary>
    void Send(byte[] payload)
    {
        int offset = 0;
        do
        {
            int chunk = Math.Min(MaxPacket - 8, payload.Length - offset);
            bool last = offset + chunk == payload.Length;
            int length = chunk + 8;
            var packet = new byte[length]; // type, status (EOM on the last), length BE, spid 0, packet id, window
            packet[0] = 0x04; packet[1] = (byte)(last ? 0x01 : 0x00); packet[2] = (byte)(length >> 8); packet[3] = (byte)length;
            packet[6] = ++packetId;
            Buffer.BlockCopy(payload, offset, packet, 8, chunk);
            stream.Write(packet, 0, length);
            offset += chunk;
        } while (offset < payload.Length);
    }

    // ---- login ----

    void Login(byte[] p)
    {
        string user = LoginField(p, 40), database = LoginField(p, 68);
        int ib = U16(p, 44), cch = U16(p, 46);
        var pw = new byte[cch * 2];
        for (int i = 0; i < pw.Length; i++)
        {
            int b = p[ib + i] ^ 0xA5;
            pw[i] = (byte)(((b << 4) | (b >> 4)) & 0xFF);
        }
        string password = Encoding.Unicode.GetString(pw);

        if (user != Program.User || password != Program.Password)
        {
            Send(Tokens(w => { Error(w, 18456, 1, 14, "Login failed for user '" + user + "'."); Done(w, DoneError, 0); }));
            return; // the client closes the socket
        }
        if (!OpenDatabase(database))
        {
            Send(Tokens(w =>
            {
                Error(w, 4060, 1, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
                Done(w, DoneError, 0);
            }));
            return;
        }
        Send(Tokens(w =>
        {
            const string program = "SqlServerStandIn";
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + program.Length * 2 + 4));
            w.Write((byte)0x01);                                  // interface: SQL
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });       // TDS 7.4
            BVarChar(w, program);
            w.Write(new byte[] { 0x10, 0x00, 0x10, 0x00 });       // program version
            // ENVCHANGE collation: without it Mono's client fails with a NullReferenceException before sending an RPC.
            w.Write(new byte[] { 0xE3, 0x08, 0x00, 0x07, 0x05, 0x09, 0x04, 0xD0, 0x00, 0x34, 0x00 });
            Done(w, 0, 0);
        }));
    }

    static string LoginField(byte[] p, int at)
    {
        return Encoding.Unicode.GetString(p, U16(p, at), U16(p, at + 2) * 2);
    }

    static int U16(byte[] p, int at) { return p[at] | (p[at + 1] << 8); }

    /// <summary>Opens DIR/NAME.db (never creating it) and attaches the in-memory sys schema.</summary>
    bool OpenDatabase(string name)
    {
        if (name.Length == 0 || name.IndexOfAny(new[] { '/', '\\' }) >= 0) return false;
        string path = Path.Combine(Program.DataDir, name + ".db");
        if (!File.Exists(path)) return false;
        var builder = new SqliteConnectionStringBuilder { DataSource = path, FailIfMissing = true };
        var connection = new SqliteConnection(builder.ConnectionString);
        try
        {
            connection.Open();
            Execute(connection, "ATTACH DATABASE ':memory:' AS sys; " +
                "CREATE TABLE sys.tables(object_id INTEGER, name TEXT); " +
                "CREATE TABLE sys.dm_db_partition_stats(object_id INTEGER, index_id INTEGER, row_count INTEGER)");
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("cannot open " + path + ": " + e.Message);
            connection.Dispose();
            return false;
        }
        if (db != null) db.Dispose();
        db = connection;
        return true;
    }

    static object Execute(SqliteConnection connection, string sql, params object[] values)
    {
        using (var command = connection.CreateCommand())
        {
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
                command.Parameters.Add(new SqliteParameter("@p" + i, values[i]));
            return command.ExecuteScalar();
        }
    }

    // ---- batches ----

    static string BatchText(byte[] p)
    {
        int headers = p.Length >= 4 ? BitConverter.ToInt32(p, 0) : 0; // ALL_HEADERS total length
        if (headers < 4 || headers > p.Length) headers = 0;
        return Encoding.Unicode.GetString(p, headers, (p.Length - headers) & ~1);
    }

    /// <summary>Fills sys.tables and sys.dm_db_partition_stats from the SQLite catalog and real counts.</summary>
    void RefreshSys()
    {
        Execute(db, "DELETE FROM sys.tables; DELETE FROM sys.dm_db_partition_stats");
        var names = new List<string>();
        using (var command = db.CreateCommand())
        {
            command.CommandText = "SELECT name FROM main.sqlite_master WHERE type = 'table'";
            using (var r = command.ExecuteReader())
                while (r.Read())
                    if (!r.GetString(0).StartsWith("sqlite_", StringComparison.OrdinalIgnoreCase)) names.Add(r.GetString(0));
        }
        for (int id = 1; id <= names.Count; id++)
        {
            long rows = 0;
            try { rows = Convert.ToInt64(Execute(db, "SELECT COUNT(*) FROM main.\"" + names[id - 1].Replace("\"", "\"\"") + "\"")); }
            catch (SqliteException) { } // e.g. a virtual table whose module is missing
            Execute(db, "INSERT INTO sys.tables(object_id, name) VALUES (@p0, @p1)", id, names[id - 1]);
            Execute(db, "INSERT INTO sys.dm_db_partition_stats(object_id, index_id, row_count) VALUES (@p0, 0, @p1)", id, rows);
        }
    }

    /// <summary>Runs one batch and returns the tokens answering it.</summary>
    byte[] RunBatch(string sql)
    {
        var results = new List<KeyValuePair<byte[], long>>(); // COLMETADATA + ROWs, row count
        Exception error = null;
        long changed = 0;
        try
        {
            RefreshSys();
            long before = Convert.ToInt64(Execute(db, "SELECT total_changes()"));
            if (sql.Trim().Length > 0) // Mono.Data.Sqlite throws on an empty command text
            {
                using (var command = db.CreateCommand())
                {
                    command.CommandText = sql;
                    using (var r = command.ExecuteReader())
                    {
                        do
                        {
                            if (r.FieldCount > 0) results.Add(ReadResult(r));
                        } while (r.NextResult());
                    }
                }
            }
            // total_changes counts only INSERT/UPDATE/DELETE; RecordsAffected repeats an earlier count after DDL.
            changed = Convert.ToInt64(Execute(db, "SELECT total_changes()")) - before;
        }
        catch (Exception e)
        {
            error = e;
        }
        bool tail = error != null || results.Count == 0 || changed > 0;
        return Tokens(w =>
        {
            for (int k = 0; k < results.Count; k++)
            {
                w.Write(results[k].Key);
                Done(w, (ushort)(DoneCount | (k < results.Count - 1 || tail ? DoneMore : 0)), results[k].Value);
            }
            if (error != null)
            {
                Error(w, 50000, 1, 16, error.Message);
                Done(w, DoneError, 0);
            }
            else if (tail)
            {
                Done(w, DoneCount, changed);
            }
        });
    }

    /// <summary>Buffers the current result's rows, picks the column types and writes COLMETADATA + ROWs.</summary>
    static KeyValuePair<byte[], long> ReadResult(SqliteDataReader r)
    {
        int n = r.FieldCount;
        var declared = new string[n];
        var kinds = new Kind?[n];
        for (int i = 0; i < n; i++)
        {
            // GetDataTypeName gives the declared type (also for WHERE 1=0), "" for expressions.
            declared[i] = (r.GetDataTypeName(i) ?? "").ToUpperInvariant();
            if (declared[i].Length > 0)
                kinds[i] = declared[i].Contains("INT") ? Kind.BigInt
                    : declared[i].Contains("REAL") || declared[i].Contains("FLOA") || declared[i].Contains("DOUB") ? Kind.Float
                    : Kind.NVarChar;
        }
        var rows = new List<object[]>();
        while (r.Read())
        {
            var row = new object[n];
            for (int i = 0; i < n; i++) row[i] = Value(r, i, kinds[i]);
            rows.Add(row);
        }
        var wire = new Kind[n];
        for (int i = 0; i < n; i++)
        {
            bool allLong = true, allNumbers = true, any = false;
            foreach (var row in rows)
                if (row[i] != null)
                {
                    any = true;
                    allLong &= row[i] is long;
                    allNumbers &= row[i] is long || row[i] is double;
                }
            Kind fromValues = !any ? Kind.NVarChar : allLong ? Kind.BigInt : allNumbers ? Kind.Float : Kind.NVarChar;
            if (kinds[i] == null) wire[i] = fromValues;
            else if (kinds[i] == Kind.BigInt) wire[i] = allLong ? Kind.BigInt : Kind.NVarChar;
            else if (kinds[i] == Kind.Float) wire[i] = allNumbers ? Kind.Float : Kind.NVarChar;
            else wire[i] = Kind.NVarChar;
        }
        byte[] tokens = Tokens(w =>
        {
            w.Write((byte)0x81);
            w.Write((ushort)n);
            for (int i = 0; i < n; i++)
            {
                w.Write(0u);              // user type
                w.Write((ushort)0x0001);  // flags: nullable
                if (wire[i] == Kind.BigInt) w.Write(new byte[] { 0x26, 0x08 });
                else if (wire[i] == Kind.Float) w.Write(new byte[] { 0x6D, 0x08 });
                else w.Write(new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 }); // nvarchar(4000)
                BVarChar(w, r.GetName(i));
            }
            foreach (var row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < n; i++) WriteValue(w, wire[i], row[i]);
            }
        });
        return new KeyValuePair<byte[], long>(tokens, rows.Count);
    }

    /// <summary>
    /// The stored value as null, long, double or string. With a declared type, Mono.Data.Sqlite's GetValue
    /// converts to that type ('abc' in a REAL column reads as 0), so the stored class is asked for directly:
    /// GetInt64, GetDouble and GetString throw InvalidCastException for a value stored as another class.
    /// </summary>
    static object Value(SqliteDataReader r, int i, Kind? declared)
    {
        if (r.IsDBNull(i)) return null;
        if (declared == null)
        {
            object v = r.GetValue(i); // no declared type: the value as stored
            if (v is long || v is double || v is string) return v;
            return v is byte[] ? Encoding.UTF8.GetString((byte[])v) : Convert.ToString(v, CultureInfo.InvariantCulture);
        }
        if (declared == Kind.NVarChar)
            try { return r.GetString(i); } catch (InvalidCastException) { }
        if (declared != Kind.Float)
            try { return r.GetInt64(i); } catch (InvalidCastException) { }
        try { return r.GetDouble(i); } catch (InvalidCastException) { }
        return r.GetString(i);
    }

    static void WriteValue(BinaryWriter w, Kind kind, object value)
    {
        if (kind == Kind.NVarChar)
        {
            if (value == null) { w.Write((ushort)0xFFFF); return; }
            string s = value is double ? ((double)value).ToString("R", CultureInfo.InvariantCulture)
                : Convert.ToString(value, CultureInfo.InvariantCulture);
            if (s.Length > MaxStringChars)
                s = s.Substring(0, char.IsHighSurrogate(s[MaxStringChars - 1]) ? MaxStringChars - 1 : MaxStringChars);
            w.Write((ushort)(s.Length * 2));
            w.Write(Encoding.Unicode.GetBytes(s));
        }
        else if (value == null) w.Write((byte)0);
        else
        {
            w.Write((byte)8);
            if (kind == Kind.BigInt) w.Write((long)value);
            else w.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture));
        }
    }

    // ---- tokens ----

    static byte[] Tokens(Action<BinaryWriter> write)
    {
        var buffer = new MemoryStream();
        using (var w = new BinaryWriter(buffer)) write(w); // little-endian
        return buffer.ToArray();
    }

    static void Done(BinaryWriter w, ushort status, long rowCount)
    {
        w.Write((byte)0xFD);
        w.Write(status);
        w.Write((ushort)0);     // current command
        w.Write(rowCount);      // u64
    }

    static void Error(BinaryWriter w, int number, byte state, byte severity, string message)
    {
        const string server = "SqlServerStandIn";
        if (message.Length > 4000) message = message.Substring(0, 4000);
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
        w.Write(number);
        w.Write(state);
        w.Write(severity);
        w.Write((ushort)message.Length);
        w.Write(Encoding.Unicode.GetBytes(message));
        BVarChar(w, server);
        BVarChar(w, "");         // procedure
        w.Write(0);              // line number
    }

    static void BVarChar(BinaryWriter w, string s)
    {
        if (s.Length > 255) s = s.Substring(0, 255);
        w.Write((byte)s.Length);
        w.Write(Encoding.Unicode.GetBytes(s));
    }
}
