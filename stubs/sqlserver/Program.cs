// Stand-in for Microsoft SQL Server: a TDS 7.4 front on PostgreSQL, written for this site, which
// can't have SQL Server here. It listens on 127.0.0.1 at the port on its command line, accepts any
// login and hands every statement on to PostgreSQL (its connection string is the second argument).
//
// Usage: sqlserver PORT "Host=...;Username=...;Password=...;Database=..."
//
// Conventions, which db/schema.sql follows:
// - A SQL batch runs on PostgreSQL as it is; sp_executesql text runs with each @name made $n.
// - A procedure call runs as: select * from name("param" => $1, ...): the name without [brackets]
//   in lower case, each parameter by its name without '@' in lower case, its value sent as untyped
//   text so that PostgreSQL takes the function's parameter type. An output parameter without a
//   value, and a parameter left to its default, is not passed.
// - A result column of type refcursor gives a result set for each cursor, in order; otherwise the
//   rows are one result set. A column of type void gives none.
// - An output parameter takes the value of the first row's column of its name.
// - The rows a procedure affected are the number it leaves in the setting sqlserver.rowcount
//   (perform set_config('sqlserver.rowcount', n::text, true)); a plain statement's are PostgreSQL's.
// - Each request runs in one transaction; an error rolls it back and reaches the client as a
//   SQL Server error carrying PostgreSQL's message. So no session state outlives a request, and
//   the reset-connection flag of a pooled connection needs nothing more.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

/// <summary>
/// Main runs a Session on a background thread for each accepted connection. The session reads one
/// whole TDS message at a time and dispatches on its type. It builds the full reply in a memory
/// stream and only then splits it into packets. SQL batches and RPCs run through Execute, which on
/// failure rolls back, drops the partial reply and writes an error token instead. Results and
/// ResultSet turn PostgreSQL readers into column, row and done tokens, and ReadParameter decodes
/// each RPC parameter to text.
/// </summary>
static class Program
{
    static void Main(string[] args)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new Session(client, args[1]).Run()) { IsBackground = true }.Start();
        }
    }
}

// The type of a TDS value, as a parameter or a column carries it.
class TypeInfo
{
    public byte Type;
    public int MaxLength;
    public byte Precision, Scale;

    public bool Plp => Type == 0xE7 && MaxLength == 0xFFFF;
}

class Parameter
{
    public string Name;
    public byte Status;
    public TypeInfo Info;
    public string Text;   // the value as text, null for NULL
}

class Session
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // Latin1_General_CI_AS
    const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
    const ushort CmdSelect = 0xC1, CmdUpdate = 0xC5;

    readonly TcpClient client;
    readonly Stream stream;
    readonly string connectionString;
    NpgsqlConnection db;
    int packetSize = 4096;
    MemoryStream reply = new MemoryStream();

    public Session(TcpClient client, string connectionString)
    {
        this.client = client;
        stream = client.GetStream();
        this.connectionString = connectionString;
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                byte[] message = ReadMessage(out byte type);
                if (message == null)
                {
                    break;
                }
                switch (type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: Login(message); break;
                    case 0x01: Execute(() => Batch(Encoding.Unicode.GetString(message, AllHeadersLength(message), message.Length - AllHeadersLength(message)))); break;
                    case 0x03: Execute(() => Rpc(message)); break;
                    // An attention is acknowledged without cancelling anything. Messages are read
                    // only after the previous reply has been sent, so the request it targets has
                    // already finished. SQL Server, by contrast, stops the running request first.
                    case 0x06: Done(0xFD, DoneAttention, 0, 0); break;
                    default: throw new InvalidDataException("TDS message type " + type);
                }
                Flush();
            }
        }
        catch (Exception e) when (e is IOException || e is SocketException)
        {
        }
        finally
        {
            db?.Dispose();
            client.Dispose();
        }
    }

    // ---- packets ----

    byte[] ReadMessage(out byte type)
    {
        var message = new MemoryStream();
        byte[] header = new byte[8];
        type = 0;
        while (true)
        {
            if (!ReadFully(header))
            {
                return null;
            }
            type = header[0];
            byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
            if (!ReadFully(body))
            {
                return null;
            }
            message.Write(body);
            if ((header[1] & 0x01) != 0)
            {
                return message.ToArray();
            }
        }
    }

    bool ReadFully(byte[] buffer)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int n = stream.Read(buffer, read, buffer.Length - read);
            if (n == 0)
            {
                return false;
            }
            read += n;
        }
        return true;
    }

    void Flush()
    {
        byte[] data = reply.ToArray();
        reply = new MemoryStream();
        int offset = 0;
        byte packet = 1;
        do
        {
            int length = Math.Min(packetSize - 8, data.Length - offset);
            bool last = offset + length == data.Length;
            byte[] header = { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packet++, 0 };
            stream.Write(header);
            stream.Write(data, offset, length);
            offset += length;
        }
        while (offset < data.Length);
        stream.Flush();
    }

    // ---- writing tokens ----

    void U8(int v) => reply.WriteByte((byte)v);
    void U16(int v) => reply.Write(BitConverter.GetBytes((ushort)v));
    void U32(long v) => reply.Write(BitConverter.GetBytes((uint)v));
    void U64(long v) => reply.Write(BitConverter.GetBytes(v));
    void Bytes(byte[] b) => reply.Write(b);

    void BVarchar(string s)
    {
        U8(s.Length);
        Bytes(Encoding.Unicode.GetBytes(s));
    }

    void UsVarchar(string s)
    {
        U16(s.Length);
        Bytes(Encoding.Unicode.GetBytes(s));
    }

    // A token with a 2-byte length in front of its body.
    void Token(byte token, Action body)
    {
        MemoryStream outer = reply;
        reply = new MemoryStream();
        body();
        byte[] data = reply.ToArray();
        reply = outer;
        U8(token);
        U16(data.Length);
        Bytes(data);
    }

    void Done(byte token, ushort status, ushort command, long count)
    {
        U8(token);
        U16(status);
        U16(command);
        U64(count);
    }

    void Error(string message)
    {
        Token(0xAA, () =>
        {
            U32(50000);
            U8(1);
            U8(16);
            UsVarchar(message);
            BVarchar("sqlserver");
            BVarchar("");
            U32(1);
        });
    }

    // ---- login ----

    void PreLogin()
    {
        // VERSION, ENCRYPTION (NOT_SUP: nothing is encrypted), INSTOPT, THREADID, MARS.
        byte[][] values = { new byte[] { 12, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
        int offset = values.Length * 5 + 1;
        for (int i = 0; i < values.Length; i++)
        {
            U8(i);
            U8(offset >> 8); U8(offset);
            U8(values[i].Length >> 8); U8(values[i].Length);
            offset += values[i].Length;
        }
        U8(0xFF);
        foreach (byte[] v in values)
        {
            Bytes(v);
        }
    }

    void Login(byte[] message)
    {
        packetSize = BitConverter.ToInt32(message, 8);
        db = new NpgsqlConnection(connectionString);
        db.Open();
        Token(0xE3, () => { U8(1); BVarchar(db.Database); BVarchar("master"); });
        Token(0xE3, () => { U8(7); U8(Collation.Length); Bytes(Collation); U8(0); });
        Token(0xE3, () => { U8(4); BVarchar(packetSize.ToString()); BVarchar("4096"); });
        Token(0xAD, () =>
        {
            U8(1);
            Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarchar("Microsoft SQL Server");
            Bytes(new byte[] { 12, 0, 0, 0 });
        });
        Done(0xFD, 0, 0, 0);
    }

    // ---- requests ----

    static int AllHeadersLength(byte[] message) => BitConverter.ToInt32(message, 0);

    // Runs one request in a transaction; an error rolls it back and is reported to the client.
    void Execute(Action request)
    {
        using NpgsqlTransaction transaction = db.BeginTransaction();
        long start = reply.Length;
        try
        {
            request();
            transaction.Commit();
        }
        catch (Exception e) when (e is not IOException)
        {
            transaction.Rollback();
            reply.SetLength(start);
            Error(e is PostgresException pe ? pe.MessageText : e.Message);
            Done(0xFD, DoneError, 0, 0);
        }
    }

    void Batch(string sql)
    {
        using var command = new NpgsqlCommand(sql, db);
        Results(command, out long affected);
        Done(0xFD, (ushort)(affected >= 0 ? DoneCount : 0), CmdUpdate, Math.Max(affected, 0));
    }

    void Rpc(byte[] message)
    {
        int p = AllHeadersLength(message);
        int nameLength = BitConverter.ToUInt16(message, p);
        p += 2;
        string name = null;
        int procId = 0;
        if (nameLength == 0xFFFF)
        {
            procId = BitConverter.ToUInt16(message, p);
            p += 2;
        }
        else
        {
            name = Encoding.Unicode.GetString(message, p, nameLength * 2);
            p += nameLength * 2;
        }
        p += 2;   // option flags
        var parameters = new List<Parameter>();
        while (p < message.Length)
        {
            parameters.Add(ReadParameter(message, ref p));
        }

        long affected;
        if (procId == 10)
        {
            // sp_executesql: the statement, its declarations, then the parameters.
            var byName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            using var command = new NpgsqlCommand { Connection = db };
            for (int i = 2; i < parameters.Count; i++)
            {
                byName[parameters[i].Name.TrimStart('@')] = i - 1;
                command.Parameters.Add(Untyped(parameters[i].Text));
            }
            command.CommandText = Regex.Replace(parameters[0].Text, @"@(\w+)", m => byName.TryGetValue(m.Groups[1].Value, out int n) ? "$" + n : m.Value);
            Results(command, out affected);
        }
        else if (procId == 0)
        {
            var passed = parameters.Where(x => (x.Status & 0x02) == 0 && !((x.Status & 0x01) != 0 && x.Text == null)).ToList();
            string call = "select * from " + name.Replace("[", "").Replace("]", "").ToLowerInvariant() + "("
                + string.Join(", ", passed.Select((x, i) => "\"" + x.Name.TrimStart('@').ToLowerInvariant() + "\" => $" + (i + 1))) + ")";
            using var command = new NpgsqlCommand(call, db);
            foreach (Parameter x in passed)
            {
                command.Parameters.Add(Untyped(x.Text));
            }
            Dictionary<string, object> firstRow = Results(command, out affected);
            using (var rowcount = new NpgsqlCommand("select current_setting('sqlserver.rowcount', true)", db))
            {
                string count = rowcount.ExecuteScalar() as string;
                affected = string.IsNullOrEmpty(count) ? -1 : long.Parse(count);
            }
            if (affected >= 0)
            {
                Done(0xFF, DoneMore | DoneCount, CmdUpdate, affected);
                affected = -1;
            }
            U8(0x79);
            // The return status is always 0, unlike SQL Server, which returns the procedure's
            // RETURN value.
            U32(0);
            for (int i = 0; i < parameters.Count; i++)
            {
                Parameter x = parameters[i];
                if ((x.Status & 0x01) == 0)
                {
                    continue;
                }
                object value = firstRow != null && firstRow.TryGetValue(x.Name.TrimStart('@'), out object v) ? v : x.Text;
                U8(0xAC);
                U16(i);
                BVarchar(x.Name);
                U8(1);
                U32(0);
                U16(1);
                WriteTypeInfo(x.Info);
                WriteValue(x.Info, value);
            }
        }
        else
        {
            // Only sp_executesql is served among the numbered system procedures; SQL Server also
            // accepts the other ids, such as sp_prepare and sp_execute.
            throw new InvalidDataException("procedure id " + procId);
        }
        Done(0xFE, (ushort)(affected >= 0 ? DoneCount : 0), CmdUpdate, Math.Max(affected, 0));
    }

    static NpgsqlParameter Untyped(string text) => new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Unknown, Value = (object)text ?? DBNull.Value };

    // Writes the result sets of a command (and of the cursors it returns) as TDS results, and
    // gives the first row of the command's own result by column name.
    Dictionary<string, object> Results(NpgsqlCommand command, out long affected)
    {
        Dictionary<string, object> firstRow = null;
        var cursors = new List<string>();
        using (NpgsqlDataReader reader = command.ExecuteReader())
        {
            do
            {
                if (reader.FieldCount == 0 || Enumerable.Range(0, reader.FieldCount).All(i => reader.GetDataTypeName(i) == "void"))
                {
                    continue;
                }
                if (reader.GetDataTypeName(0) == "refcursor")
                {
                    while (reader.Read())
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            if (!reader.IsDBNull(i))
                            {
                                cursors.Add(reader.GetString(i));
                            }
                        }
                    }
                    continue;
                }
                List<object[]> rows = ResultSet(reader);
                if (firstRow == null && rows.Count > 0)
                {
                    firstRow = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        firstRow[reader.GetName(i)] = rows[0][i];
                    }
                }
            }
            while (reader.NextResult());
            affected = reader.RecordsAffected;
        }
        foreach (string cursor in cursors)
        {
            using var fetch = new NpgsqlCommand("fetch all from \"" + cursor.Replace("\"", "\"\"") + "\"", db);
            using NpgsqlDataReader reader = fetch.ExecuteReader();
            ResultSet(reader);
        }
        return firstRow;
    }

    List<object[]> ResultSet(NpgsqlDataReader reader)
    {
        int count = reader.FieldCount;
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[count];
            for (int i = 0; i < count; i++)
            {
                row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            }
            rows.Add(row);
        }
        var columns = new TypeInfo[count];
        for (int i = 0; i < count; i++)
        {
            Type type = reader.GetFieldType(i);
            if (type == typeof(short) || type == typeof(int) || type == typeof(long))
            {
                columns[i] = new TypeInfo { Type = 0x26, MaxLength = type == typeof(short) ? 2 : type == typeof(int) ? 4 : 8 };
            }
            else if (type == typeof(decimal))
            {
                byte scale = (byte)rows.Select(r => r[i] == null ? 0 : (decimal.GetBits((decimal)r[i])[3] >> 16) & 0xFF).DefaultIfEmpty(0).Max();
                // Decimal columns always report precision 38, with the largest scale among the
                // fetched rows. SQL Server reports each column's declared precision and scale.
                columns[i] = new TypeInfo { Type = 0x6A, MaxLength = 17, Precision = 38, Scale = scale };
            }
            else if (type == typeof(bool))
            {
                columns[i] = new TypeInfo { Type = 0x68, MaxLength = 1 };
            }
            else if (type == typeof(DateTime) || type == typeof(DateOnly))
            {
                columns[i] = new TypeInfo { Type = 0x6F, MaxLength = 8 };
            }
            else
            {
                bool max = rows.Any(r => r[i] != null && Text(r[i]).Length > 4000);
                // Text columns report nvarchar(max) only when some value passes 4000 characters,
                // and 8000 bytes otherwise. SQL Server reports the declared type whatever the
                // data.
                columns[i] = new TypeInfo { Type = 0xE7, MaxLength = max ? 0xFFFF : 8000 };
            }
        }
        U8(0x81);
        U16(count);
        for (int i = 0; i < count; i++)
        {
            U32(0);
            // Every column is reported this way whatever its source, while SQL Server reports each
            // column's own nullability.
            U16(0x0009);   // nullable, updateable
            WriteTypeInfo(columns[i]);
            BVarchar(reader.GetName(i));
        }
        foreach (object[] row in rows)
        {
            U8(0xD1);
            for (int i = 0; i < count; i++)
            {
                WriteValue(columns[i], row[i]);
            }
        }
        Done(0xFF, DoneMore | DoneCount, CmdSelect, rows.Count);
        return rows;
    }

    static string Text(object value) => value switch
    {
        null => null,
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff"),
        double f => f.ToString("R", CultureInfo.InvariantCulture),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString(),
    };

    void WriteTypeInfo(TypeInfo info)
    {
        U8(info.Type);
        switch (info.Type)
        {
            case 0xE7: case 0xA7: case 0xEF: case 0xAF:
                U16(info.MaxLength);
                Bytes(Collation);
                break;
            case 0x6A: case 0x6C:
                U8(info.MaxLength); U8(info.Precision); U8(info.Scale);
                break;
            default:
                U8(info.MaxLength);
                break;
        }
    }

    void WriteValue(TypeInfo info, object value)
    {
        switch (info.Type)
        {
            case 0x26:
                if (value == null) { U8(0); break; }
                long n = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                U8(info.MaxLength);
                Bytes(BitConverter.GetBytes(n).Take(info.MaxLength).ToArray());
                break;
            case 0x68:
                if (value == null) { U8(0); break; }
                U8(1);
                U8(value is bool b ? (b ? 1 : 0) : Convert.ToInt32(value, CultureInfo.InvariantCulture));
                break;
            case 0x6D:
                if (value == null) { U8(0); break; }
                double f = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                U8(info.MaxLength);
                Bytes(info.MaxLength == 4 ? BitConverter.GetBytes((float)f) : BitConverter.GetBytes(f));
                break;
            case 0x6A: case 0x6C:
                if (value == null) { U8(0); break; }
                decimal d = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                int[] bits = decimal.GetBits(d);
                var mantissa = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
                mantissa *= BigInteger.Pow(10, info.Scale - ((bits[3] >> 16) & 0xFF));
                byte[] magnitude = new byte[info.MaxLength - 1];
                mantissa.ToByteArray(true).CopyTo(magnitude, 0);
                U8(info.MaxLength);
                U8(d < 0 ? 0 : 1);
                Bytes(magnitude);
                break;
            case 0x6F:
                if (value == null) { U8(0); break; }
                DateTime t = value is DateOnly day ? day.ToDateTime(TimeOnly.MinValue) : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                U8(8);
                U32((t.Date - new DateTime(1900, 1, 1)).Days);
                U32((long)Math.Round(t.TimeOfDay.Ticks * 300m / TimeSpan.TicksPerSecond));
                break;
            default:
                string s = Text(value);
                if (info.Plp)
                {
                    if (s == null) { U64(-1); break; }
                    byte[] data = Encoding.Unicode.GetBytes(s);
                    U64(data.Length);
                    if (data.Length > 0) { U32(data.Length); Bytes(data); }
                    U32(0);
                }
                else
                {
                    if (s == null) { U16(0xFFFF); break; }
                    byte[] data = Encoding.Unicode.GetBytes(s);
                    U16(data.Length);
                    Bytes(data);
                }
                break;
        }
    }

    // ---- reading parameters ----

    static Parameter ReadParameter(byte[] m, ref int p)
    {
        var x = new Parameter { Info = new TypeInfo() };
        int nameLength = m[p++];
        x.Name = Encoding.Unicode.GetString(m, p, nameLength * 2);
        p += nameLength * 2;
        x.Status = m[p++];
        TypeInfo info = x.Info;
        info.Type = m[p++];
        switch (info.Type)
        {
            case 0xE7: case 0xA7: case 0xEF: case 0xAF:
                info.MaxLength = BitConverter.ToUInt16(m, p);
                p += 2 + 5;
                Encoding encoding = info.Type == 0xE7 || info.Type == 0xEF ? Encoding.Unicode : Encoding.Latin1;
                if (info.MaxLength == 0xFFFF)
                {
                    long total = BitConverter.ToInt64(m, p);
                    p += 8;
                    if (total == -1)
                    {
                        break;
                    }
                    var data = new MemoryStream();
                    for (int chunk; (chunk = BitConverter.ToInt32(m, p)) != 0; p += chunk)
                    {
                        p += 4;
                        data.Write(m, p, chunk);
                    }
                    p += 4;
                    x.Text = encoding.GetString(data.ToArray());
                }
                else
                {
                    int length = BitConverter.ToUInt16(m, p);
                    p += 2;
                    if (length != 0xFFFF)
                    {
                        x.Text = encoding.GetString(m, p, length);
                        p += length;
                    }
                }
                break;
            case 0x6A: case 0x6C:
                info.MaxLength = m[p++];
                info.Precision = m[p++];
                info.Scale = m[p++];
                x.Text = ReadFixed(m, ref p, (v, n) =>
                {
                    string digits = new BigInteger(v.AsSpan(1, n - 1), true).ToString().PadLeft(info.Scale + 1, '0');
                    return (v[0] == 0 ? "-" : "") + digits.Insert(digits.Length - info.Scale, ".").TrimEnd('.');
                });
                break;
            case 0x26: case 0x68: case 0x6D: case 0x6F:
                info.MaxLength = m[p++];
                byte type = info.Type;
                x.Text = ReadFixed(m, ref p, (v, n) => type switch
                {
                    0x26 => n switch { 1 => v[0].ToString(), 2 => BitConverter.ToInt16(v).ToString(), 4 => BitConverter.ToInt32(v).ToString(), _ => BitConverter.ToInt64(v).ToString() },
                    0x68 => v[0] != 0 ? "1" : "0",
                    0x6D => n == 4 ? BitConverter.ToSingle(v).ToString("R", CultureInfo.InvariantCulture) : BitConverter.ToDouble(v).ToString("R", CultureInfo.InvariantCulture),
                    _ => (n == 4
                        ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(v)).AddMinutes(BitConverter.ToUInt16(v, 2))
                        : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(v)).AddTicks((long)Math.Round(BitConverter.ToUInt32(v, 4) * (decimal)TimeSpan.TicksPerSecond / 300))).ToString("yyyy-MM-dd HH:mm:ss.fff"),
                });
                break;
            default:
                throw new InvalidDataException("parameter type " + info.Type);
        }
        return x;
    }

    // A value with a 1-byte length in front; length 0 is NULL.
    static string ReadFixed(byte[] m, ref int p, Func<byte[], int, string> convert)
    {
        int length = m[p++];
        if (length == 0)
        {
            return null;
        }
        byte[] value = m.AsSpan(p, length).ToArray();
        p += length;
        return convert(value, length);
    }
}
