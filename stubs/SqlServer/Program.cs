// Stands in for SQL Server: a small TDS (7.2-7.4) front end on 127.0.0.1 that lets System.Data.SqlClient
// (Mono's included) call stored procedures which PostgreSQL carries out, through Npgsql.
//
// Mapping:
//   RPC "[API].[iD_API_X]", "[dbo].[x]", "dbo.x" or "x"  ->  PostgreSQL function "api"."id_api_x" / "dbo"."x"
//     (brackets dropped, schema dbo when none is given, schema and name lower-cased)
//   parameter @Folder  ->  named argument "folder" (the '@' dropped, lower-cased): SELECT * FROM "api"."f"("folder" => $1)
//   values: nvarchar/varchar -> text, int -> integer, bigint -> bigint, bit -> boolean, varbinary -> bytea,
//           datetime -> timestamp, uniqueidentifier -> uuid, float -> double precision; NULLs go untyped.
//   results: text -> nvarchar(max), int2/int4/int8 -> smallint/int/bigint, bool -> bit, bytea -> varbinary(max),
//           timestamp/timestamptz/date -> datetime (local time), uuid -> uniqueidentifier, float4/8 -> real/float,
//           anything else -> nvarchar(max) text. A void function gives no result set.
//   PostgreSQL errors -> ERROR token (number 50000, class 16), so the client raises SqlException.
//   A text batch starting with SET or USE is acknowledged; any other text batch runs on PostgreSQL as it is.
// Usage: SqlServerStandIn --pg "Host=127.0.0.1;Port=54329;..." [--port 14330]   (or env MELTETRO_PG)
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Npgsql;

static class Program
{
    public static string PgConnectionString = Environment.GetEnvironmentVariable("MELTETRO_PG") ?? "";

    static void Main(string[] args)
    {
        int port = 14330;
        for (int i = 0; i + 1 < args.Length; i += 2)
            if (args[i] == "--pg") PgConnectionString = args[i + 1];
            else if (args[i] == "--port") port = int.Parse(args[i + 1]);
        // Listens on the loopback address only, where SQL Server can also be reached from other
        // machines.
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
        }
    }
}

sealed class Session(TcpClient client)
{
    const byte ColInt = 0x26, ColBit = 0x68, ColFloat = 0x6D, ColDateTime = 0x6F, ColGuid = 0x24,
        ColNVarChar = 0xE7, ColVarBinary = 0xA5;
    static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34]; // Latin1_General_CI_AS
    static readonly DateTime Epoch1900 = new(1900, 1, 1);

    readonly NetworkStream net = client.GetStream();
    readonly MemoryStream outBuf = new();
    BinaryWriter W => new(outBuf, Encoding.Unicode, true);
    int packetSize = 4096, agreedPacketSize = 4096;
    NpgsqlConnection? pg;
    byte[] msg = [];
    int pos;

    public void Run()
    {
        try
        {
            using (client)
                while (ReadMessage() is int type and >= 0)
                {
                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: Login(); break;
                        case 0x01: Batch(); break;
                        case 0x03: Rpc(); break;
                        // Attention cancels nothing here: each request has already been answered
                        // before the next message is read, so only a DONE with the attention bit
                        // goes back, whereas SQL Server stops the request that is running.
                        case 0x06: Done(0xFD, 0x0020, 0, 0); break; // attention: acknowledge
                        default: Error($"TDS packet type 0x{type:X2} is not supported by the SQL Server stand-in"); Done(0xFD, 0x0002, 0, 0); break;
                    }
                    Send();
                    packetSize = agreedPacketSize;
                }
        }
        catch (Exception e) when (e is IOException or SocketException or EndOfStreamException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally { pg?.Dispose(); }
    }

    // ---- packets ----

    int ReadMessage()
    {
        var all = new MemoryStream();
        var head = new byte[8];
        int type;
        while (true)
        {
            if (!Fill(head)) return -1;
            type = head[0];
            var body = new byte[(head[2] << 8 | head[3]) - 8];
            if (!Fill(body)) return -1;
            all.Write(body);
            if ((head[1] & 0x01) != 0) break; // end of message
        }
        msg = all.ToArray();
        pos = 0;
        return type;
    }

    bool Fill(byte[] b)
    {
        for (int n = 0, r; n < b.Length; n += r)
            if ((r = net.Read(b, n, b.Length - n)) == 0) return false;
        return true;
    }

    void Send()
    {
        var data = outBuf.ToArray();
        outBuf.SetLength(0);
        int off = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(packetSize - 8, data.Length - off), len = n + 8;
            var p = new byte[len];
            p[0] = 0x04; p[1] = (byte)(off + n >= data.Length ? 1 : 0); // end of message
            p[2] = (byte)(len >> 8); p[3] = (byte)len; p[6] = id++;
            Array.Copy(data, off, p, 8, n);
            net.Write(p);
            off += n;
        } while (off < data.Length);
    }

    // ---- reading the client's message ----

    byte U8() => msg[pos++];
    ushort U16() { pos += 2; return BitConverter.ToUInt16(msg, pos - 2); }
    int I32() { pos += 4; return BitConverter.ToInt32(msg, pos - 4); }
    byte[] Bytes(int n) { pos += n; return msg[(pos - n)..pos]; }
    string Ucs2(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
    string LoginString(int at) => Encoding.Unicode.GetString(msg, BitConverter.ToUInt16(msg, at), BitConverter.ToUInt16(msg, at + 2) * 2);

    void SkipAllHeaders() => pos = BitConverter.ToInt32(msg, 0);

    // One parameter value: TYPE_INFO then the value, as SqlClient writes them in an RPC.
    object? ReadValue()
    {
        byte t = U8();
        switch (t)
        {
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                bool max = U16() == 0xFFFF, chars = t is 0xE7 or 0xEF or 0xA7 or 0xAF;
                if (chars) pos += 5; // collation
                byte[]? b;
                if (max)
                {
                    ulong total = BitConverter.ToUInt64(msg, pos); pos += 8;
                    if (total == ulong.MaxValue) b = null;
                    else
                    {
                        var ms = new MemoryStream();
                        for (int chunk; (chunk = I32()) != 0; ) ms.Write(Bytes(chunk));
                        b = ms.ToArray();
                    }
                }
                else { int n = U16(); b = n == 0xFFFF ? null : Bytes(n); }
                if (b == null) return null;
                return t is 0xE7 or 0xEF ? Encoding.Unicode.GetString(b) : t is 0xA7 or 0xAF ? Encoding.Latin1.GetString(b) : b;
            case 0x2A: // datetime2(n)
                int scale = U8(), len2 = U8();
                if (len2 == 0) return null;
                var v = Bytes(len2);
                long units = 0;
                for (int i = len2 - 4; i >= 0; i--) units = units << 8 | v[i];
                int days2 = v[len2 - 3] | v[len2 - 2] << 8 | v[len2 - 1] << 16;
                return DateTime.MinValue.AddDays(days2).AddTicks(units * (long)Math.Pow(10, 7 - scale));
            case ColInt: case ColBit: case ColFloat: case ColDateTime: case ColGuid:
                pos++;
                int len = U8();
                if (len == 0) return null;
                var d = Bytes(len);
                return t switch
                {
                    ColInt => len switch { 1 => (object)(short)d[0], 2 => BitConverter.ToInt16(d), 4 => BitConverter.ToInt32(d), _ => BitConverter.ToInt64(d) },
                    ColBit => d[0] != 0,
                    ColFloat => len == 4 ? (object)BitConverter.ToSingle(d) : BitConverter.ToDouble(d),
                    ColGuid => new Guid(d),
                    _ => len == 4 ? (object)Epoch1900.AddDays(BitConverter.ToUInt16(d)).AddMinutes(BitConverter.ToUInt16(d, 2))
                                  : Epoch1900.AddDays(BitConverter.ToInt32(d)).AddTicks((long)Math.Round(BitConverter.ToUInt32(d, 4) * (TimeSpan.TicksPerSecond / 300.0))),
                };
            default: throw new NotSupportedException($"parameter type 0x{t:X2} is not supported by the SQL Server stand-in");
        }
    }

    // ---- writing tokens ----

    static void BVarChar(BinaryWriter w, string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

    void Token(byte type, Action<BinaryWriter> body)
    {
        var ms = new MemoryStream();
        using (var t = new BinaryWriter(ms, Encoding.Unicode, true)) body(t);
        using var w = W;
        w.Write(type); w.Write((ushort)ms.Length); w.Write(ms.ToArray());
    }

    void EnvChange(byte type, string now, string before) => Token(0xE3, w => { w.Write(type); BVarChar(w, now); BVarChar(w, before); });

    void Done(byte token, ushort status, ushort cmd, long rows)
    {
        using var w = W;
        w.Write(token); w.Write(status); w.Write(cmd); w.Write(rows);
    }

    void Error(string text, int number = 50000, byte cls = 16) => Token(0xAA, w =>
    {
        if (text.Length > 4000) text = text[..4000];
        w.Write(number); w.Write((byte)1); w.Write(cls);
        w.Write((ushort)text.Length); w.Write(Encoding.Unicode.GetBytes(text));
        BVarChar(w, "SqlServerStandIn"); BVarChar(w, ""); w.Write(1);
    });

    // ---- login ----

    void PreLogin()
    {
        // VERSION 16.0, ENCRYPTION = ENCRYPT_NOT_SUP, INSTOPT 0, THREADID (empty), MARS off
        (byte token, byte[] data)[] options = [(0, [16, 0, 0, 0, 0, 0]), (1, [2]), (2, [0]), (3, []), (4, [0])];
        // The PRELOGIN answer offers no encryption, so a client that insists on TLS cannot
        // connect, unlike SQL Server, which can encrypt the connection.
        using var w = W;
        int offset = options.Length * 5 + 1;
        foreach (var (token, data) in options)
        {
            w.Write(token); w.Write((byte)(offset >> 8)); w.Write((byte)offset); w.Write((byte)(data.Length >> 8)); w.Write((byte)data.Length);
            offset += data.Length;
        }
        w.Write((byte)0xFF);
        foreach (var (_, data) in options) w.Write(data);
    }

    void Login()
    {
        uint version = BitConverter.ToUInt32(msg, 4);
        int requested = BitConverter.ToInt32(msg, 8);
        string database = LoginString(68), user = LoginString(40), app = LoginString(48);
        Console.WriteLine($"login: TDS version 0x{version:X8}, packet size {requested}, user '{user}', database '{database}', app '{app}'");
        // The user name is only logged and the password is never read, so any login succeeds once
        // PostgreSQL opens; SQL Server checks the credentials and refuses a bad login with error
        // 18456.
        try { OpenPg(); }
        catch (Exception e)
        {
            Error($"Login failed: PostgreSQL is not reachable ({e.Message})", 18456, 14);
            Done(0xFD, 0x0002, 0, 0);
            return;
        }
        // The requested database is echoed back as the current one without any check that it
        // exists.
        if (database != "") EnvChange(1, database, "master");
        Token(0xE3, w => { w.Write((byte)7); w.Write((byte)5); w.Write(Collation); w.Write((byte)0); });
        Token(0xAD, w =>
        {
            w.Write((byte)1); // SQL_TSQL
            w.Write((byte)(version >> 24)); w.Write((byte)(version >> 16)); w.Write((byte)(version >> 8)); w.Write((byte)version);
            BVarChar(w, "SQL Server stand-in"); w.Write(new byte[] { 16, 0, 0, 0 });
        });
        int size = requested is >= 512 and <= 32767 ? requested : 4096;
        EnvChange(4, size.ToString(CultureInfo.InvariantCulture), "4096");
        Done(0xFD, 0, 0, 0);
        agreedPacketSize = size; // from the next message on
    }

    void OpenPg()
    {
        if (pg?.State == System.Data.ConnectionState.Open) return;
        pg?.Dispose();
        pg = new NpgsqlConnection(Program.PgConnectionString);
        pg.Open();
    }

    // ---- requests ----

    void Batch()
    {
        SkipAllHeaders();
        string text = Encoding.Unicode.GetString(msg, pos, msg.Length - pos).Trim();
        string first = text.Split((char[]?)null, 2, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault()?.ToUpperInvariant() ?? "";
        // SET and USE get only a DONE: no option or database actually changes, unlike on SQL
        // Server.
        if (first is "" or "SET" or "USE") Done(0xFD, 0, 0, 0);
        else Execute(text, [], 0xFD, false);
    }

    void Rpc()
    {
        SkipAllHeaders();
        while (pos < msg.Length)
        {
            int nameLen = U16();
            string proc = nameLen == 0xFFFF ? $"#{U16()}" : Ucs2(nameLen);
            U16(); // option flags
            var args = new List<(string name, object? value)>();
            string? bad = null;
            try
            {
                while (pos < msg.Length && msg[pos] is not (0x80 or 0xFF or 0xFE))
                {
                    string name = Ucs2(U8()).TrimStart('@');
                    pos++; // status flags (output parameters are not sent back)
                    args.Add((name, ReadValue()));
                }
            }
            catch (NotSupportedException e) { bad = e.Message; pos = msg.Length; }
            bool more = pos < msg.Length;
            if (more) pos++; // batch separator
            ushort final = (ushort)(more ? 0x0001 : 0);
            // sp_reset_connection is acknowledged without resetting any session state as SQL
            // Server would, and procedures sent by number, which SqlClient uses for sp_executesql
            // when a text command has parameters, are refused instead of run.
            if (bad != null) { Error(bad); Done(0xFE, (ushort)(final | 0x0002), 0, 0); }
            else if (proc.Equals("sp_reset_connection", StringComparison.OrdinalIgnoreCase)) Done(0xFE, final, 0, 0);
            else if (proc.StartsWith('#')) { Error($"Only stored procedure calls are supported by the SQL Server stand-in (special procedure {proc})"); Done(0xFE, (ushort)(final | 0x0002), 0, 0); }
            else
            {
                var parts = proc.Split('.').Select(p => p.Trim().TrimStart('[').TrimEnd(']')).ToArray();
                string schema = parts.Length > 1 && parts[^2] != "" ? parts[^2] : "dbo";
                var named = args.Select((a, i) => a.name == "" ? $"${i + 1}" : $"{Quote(a.name)} => ${i + 1}");
                Execute($"SELECT * FROM {Quote(schema)}.{Quote(parts[^1])}({string.Join(", ", named)})", args.Select(a => a.value).ToList(), 0xFE, more);
            }
        }
    }

    static string Quote(string name) => "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";

    // Runs one PostgreSQL command, writes its result sets and the closing DONE (token 0xFD batch / 0xFE procedure).
    void Execute(string sql, List<object?> values, byte doneToken, bool more)
    {
        bool proc = doneToken == 0xFE;
        ushort final = (ushort)(more ? 0x0001 : 0);
        try
        {
            OpenPg();
            using var cmd = new NpgsqlCommand(sql, pg);
            foreach (var v in values) cmd.Parameters.Add(new NpgsqlParameter { Value = v ?? DBNull.Value });
            using var r = cmd.ExecuteReader();
            var sets = new List<(Type[] types, string[] names, List<object?[]> rows)>();
            do
            {
                if (r.FieldCount == 0 || (r.FieldCount == 1 && r.GetDataTypeName(0) == "void")) { while (r.Read()) { } continue; }
                var types = Enumerable.Range(0, r.FieldCount).Select(r.GetFieldType).ToArray();
                var names = Enumerable.Range(0, r.FieldCount).Select(r.GetName).ToArray();
                var rows = new List<object?[]>();
                while (r.Read())
                    rows.Add(Enumerable.Range(0, r.FieldCount).Select(i => r.IsDBNull(i) ? null : r.GetValue(i)).ToArray());
                sets.Add((types, names, rows));
            } while (r.NextResult());
            long affected = r.RecordsAffected;
            foreach (var (types, names, rows) in sets)
            {
                ColMetadata(types, names);
                foreach (var row in rows) Row(types, row);
                Done(proc ? (byte)0xFF : (byte)0xFD, 0x0011, 0xC1, rows.Count);
            }
            // The RETURNSTATUS token always carries 0, whatever the PostgreSQL function did, while
            // SQL Server sends the procedure's RETURN value.
            if (proc) { using var w = W; w.Write((byte)0x79); w.Write(0); }
            else if (sets.Count == 0) Done(0xFD, (ushort)(0x0010 | final), 0xC3, Math.Max(affected, 0));
            if (proc) Done(0xFE, final, 0, 0);
            else if (sets.Count > 0) Done(0xFD, final, 0, 0);
        }
        catch (Exception e) when (e is NpgsqlException or InvalidOperationException or NotSupportedException or InvalidCastException)
        {
            Error(e is PostgresException p ? p.MessageText : e.Message);
            Done(doneToken, (ushort)(final | 0x0002), 0, 0);
        }
    }

    static byte TdsType(Type t) =>
        t == typeof(int) || t == typeof(long) || t == typeof(short) ? ColInt
        : t == typeof(bool) ? ColBit
        : t == typeof(double) || t == typeof(float) ? ColFloat
        : t == typeof(DateTime) ? ColDateTime
        : t == typeof(Guid) ? ColGuid
        : t == typeof(byte[]) ? ColVarBinary
        : ColNVarChar;

    static byte FixedLength(Type t) =>
        t == typeof(long) || t == typeof(double) || t == typeof(DateTime) ? (byte)8
        : t == typeof(short) ? (byte)2 : t == typeof(bool) ? (byte)1 : t == typeof(Guid) ? (byte)16 : (byte)4;

    void ColMetadata(Type[] types, string[] names)
    {
        using var w = W;
        w.Write((byte)0x81); w.Write((ushort)types.Length);
        for (int i = 0; i < types.Length; i++)
        {
            byte t = TdsType(types[i]);
            w.Write(0); w.Write((ushort)0x0001); w.Write(t); // user type, flags (nullable), type
            if (t is ColNVarChar or ColVarBinary) w.Write((ushort)0xFFFF); // (max): values go as PLP
            else w.Write(FixedLength(types[i]));
            if (t == ColNVarChar) w.Write(Collation);
            BVarChar(w, names[i]);
        }
    }

    void Row(Type[] types, object?[] row)
    {
        using var w = W;
        w.Write((byte)0xD1);
        for (int i = 0; i < types.Length; i++)
        {
            object? v = row[i];
            byte t = TdsType(types[i]);
            if (t is ColNVarChar or ColVarBinary)
            {
                if (v == null) { w.Write(ulong.MaxValue); continue; }
                var b = v as byte[] ?? Encoding.Unicode.GetBytes(v as string ?? Convert.ToString(v, CultureInfo.InvariantCulture) ?? "");
                w.Write((ulong)b.Length);
                if (b.Length > 0) { w.Write(b.Length); w.Write(b); }
                w.Write(0); // PLP terminator
                continue;
            }
            if (v == null) { w.Write((byte)0); continue; }
            w.Write(FixedLength(types[i]));
            switch (v)
            {
                case int x: w.Write(x); break;
                case long x: w.Write(x); break;
                case short x: w.Write(x); break;
                case bool x: w.Write((byte)(x ? 1 : 0)); break;
                case double x: w.Write(x); break;
                case float x: w.Write(x); break;
                case Guid x: w.Write(x.ToByteArray()); break;
                case DateTime x:
                    if (x.Kind == DateTimeKind.Utc) x = x.ToLocalTime();
                    long ticks = (long)Math.Round(x.TimeOfDay.Ticks / (TimeSpan.TicksPerSecond / 300.0));
                    int days = (x.Date - Epoch1900).Days;
                    if (ticks >= 300L * 86400) { ticks = 0; days++; }
                    w.Write(days); w.Write((uint)ticks);
                    break;
            }
        }
    }
}
