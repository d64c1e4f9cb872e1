// A stand-in for Microsoft SQL Server, which cannot run on this machine. This file is its wire side:
// enough of the TDS protocol (7.4) for Mono's System.Data.SqlClient - packet framing, PRELOGIN,
// LOGIN7, SQL batches, RPC calls with named and OUTPUT parameters, transaction requests, result
// sets, row counts and errors. The stored procedures' work is done over the stand-in's own tables
// (Procedures.cs, Store.cs).
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>An error the client receives as an ERROR token and throws as SqlException.</summary>
sealed class SqlError(int number, string message, byte state = 1, byte severity = 16) : Exception(message)
{
    public int Number { get; } = number;
    public byte State { get; } = state;
    public byte Severity { get; } = severity;
}

/// <summary>One parameter of an RPC call, as the client sent it.</summary>
sealed class Param(string name, int ordinal, bool output, byte wireType, object? value)
{
    public string Name { get; } = name;
    public int Ordinal { get; } = ordinal;
    public bool Output { get; } = output;
    public byte WireType { get; } = wireType;
    public object? Value { get; } = value;

    /// <summary>The type its RETURNVALUE goes back as, following the type it came in as.</summary>
    public ColType ReplyType => WireType switch
    {
        0x26 or 0x30 or 0x34 or 0x38 => ColType.Int,
        0x7F => ColType.BigInt,
        0x68 or 0x32 => ColType.Bit,
        0x24 => ColType.Guid,
        0x6F or 0x3D or 0x3A => ColType.DateTime,
        _ => ColType.NVarChar,
    };
}

/// <summary>Reads whole messages (one or more packets) from the client and writes replies.</summary>
sealed class PacketStream(Stream stream, ushort spid)
{
    public int PacketSize { get; set; } = 4096;

    public (byte Type, byte Status, byte[] Payload)? Read()
    {
        var header = new byte[8];
        var payload = new MemoryStream();
        byte type = 0, status = 0;
        for (bool first = true; ; first = false)
        {
            if (!Fill(header)) return null;
            int length = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2));
            if (length < 8) throw new InvalidDataException("packet length " + length);
            var body = new byte[length - 8];
            if (!Fill(body)) return null;
            if (first) (type, status) = (header[0], header[1]);
            payload.Write(body);
            if ((header[1] & 0x01) != 0) return (type, status, payload.ToArray());
        }
    }

    bool Fill(byte[] buffer)
    {
        for (int done = 0; done < buffer.Length;)
        {
            int n = stream.Read(buffer, done, buffer.Length - done);
            if (n == 0) return false;
            done += n;
        }
        return true;
    }

    /// <summary>Non-final packets are filled exactly to the packet size.</summary>
    public void Write(byte type, byte[] payload)
    {
        int room = PacketSize - 8, offset = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(room, payload.Length - offset);
            bool last = offset + n == payload.Length;
            var packet = new byte[8 + n];
            packet[0] = type;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(4), spid);
            packet[6] = id++;
            Array.Copy(payload, offset, packet, 8, n);
            stream.Write(packet);
            offset += n;
        } while (offset < payload.Length);
        stream.Flush();
    }
}

/// <summary>Little-endian reader over one request message.</summary>
sealed class PayloadReader(byte[] data)
{
    int pos;
    public int Remaining => data.Length - pos;

    ReadOnlySpan<byte> Take(int n)
    {
        if (n < 0 || n > Remaining) throw new SqlError(8009, "The incoming tabular data stream (TDS) protocol stream is incorrect: the message ends too early.");
        pos += n;
        return data.AsSpan(pos - n, n);
    }

    public byte U8() => Take(1)[0];
    public byte Peek() => Remaining > 0 ? data[pos] : (byte)0;
    public ushort U16() => BinaryPrimitives.ReadUInt16LittleEndian(Take(2));
    public int I32() => BinaryPrimitives.ReadInt32LittleEndian(Take(4));
    public uint U32() => BinaryPrimitives.ReadUInt32LittleEndian(Take(4));
    public long I64() => BinaryPrimitives.ReadInt64LittleEndian(Take(8));
    public ulong U64() => BinaryPrimitives.ReadUInt64LittleEndian(Take(8));
    public byte[] Bytes(int n) => Take(n).ToArray();
    public string Unicode(int chars) => Encoding.Unicode.GetString(Take(chars * 2));
    public void Skip(int n) => Take(n);

    /// <summary>ALL_HEADERS (transaction descriptor, request count) precede batches, RPCs and transaction requests.</summary>
    public void SkipAllHeaders()
    {
        if (Remaining < 4) return;
        int total = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(pos));
        if (total >= 4 && total <= Remaining) Skip(total);
    }

    /// <summary>Reads TYPE_INFO and the value of an RPC parameter.</summary>
    public object? TypedValue(out byte type)
    {
        type = U8();
        switch (type)
        {
            case 0x1F: return null;                                        // null type
            case 0x30: return U8();                                        // tinyint
            case 0x32: return U8() != 0;                                   // bit
            case 0x34: return (short)U16();                                // smallint
            case 0x38: return I32();                                       // int
            case 0x7F: return I64();                                       // bigint
            case 0x3B: return BitConverter.Int32BitsToSingle(I32());       // real
            case 0x3E: return BitConverter.Int64BitsToDouble(I64());       // float
            case 0x3A: case 0x3D: case 0x3C: case 0x7A:                    // smalldatetime, datetime, money, smallmoney
                return Fixed(type, type is 0x3A or 0x7A ? 4 : 8);
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:   // intn, bitn, floatn, moneyn, datetimen, uniqueidentifier
                U8();
                return Fixed(type, U8());
            case 0x6A: case 0x6C:                                          // decimal, numeric
            {
                U8(); U8();
                byte scale = U8();
                int length = U8();
                if (length == 0) return null;
                bool positive = U8() == 1;
                var magnitude = new BigInteger(Take(length - 1), isUnsigned: true);
                decimal value = (decimal)magnitude / (decimal)Math.Pow(10, scale);
                return positive ? value : -value;
            }
            case 0x28:                                                     // date
            {
                int length = U8();
                return length == 0 ? null : DateTime.MinValue.AddDays(Int24(Take(3)));
            }
            case 0x29: case 0x2A: case 0x2B:                               // time, datetime2, datetimeoffset
            {
                byte scale = U8();
                int length = U8();
                if (length == 0) return null;
                var bytes = Take(length);
                int timeLength = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                ulong units = 0;
                for (int i = timeLength - 1; i >= 0; i--) units = units << 8 | bytes[i];
                var time = TimeSpan.FromTicks((long)(units * (ulong)Math.Pow(10, 7 - scale)));
                if (type == 0x29) return time;
                var when = DateTime.MinValue.AddDays(Int24(bytes.Slice(timeLength, 3))).Add(time);
                if (type == 0x2A) return when;
                var offset = TimeSpan.FromMinutes(BinaryPrimitives.ReadInt16LittleEndian(bytes.Slice(timeLength + 3)));
                return new DateTimeOffset(when.Add(offset), offset);
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF:                    // nvarchar, nchar, varchar, char
            {
                int max = U16();
                Skip(5);                                                   // collation
                var raw = max == 0xFFFF ? Plp() : ShortLength();
                return raw == null ? null : (type is 0xE7 or 0xEF ? Encoding.Unicode : Encoding.Latin1).GetString(raw);
            }
            case 0xA5: case 0xAD:                                          // varbinary, binary
                return U16() == 0xFFFF ? Plp() : ShortLength();
            case 0x23: case 0x63: case 0x22:                               // text, ntext, image
            {
                U32();
                if (type != 0x22) Skip(5);
                int length = I32();
                if (length < 0) return null;
                var raw = Bytes(length);
                return type == 0x22 ? raw : (type == 0x63 ? Encoding.Unicode : Encoding.Latin1).GetString(raw);
            }
            case 0xF1:                                                     // xml
            {
                if (U8() != 0) { Skip(U8() * 2); Skip(U8() * 2); Skip(U16() * 2); }
                var raw = Plp();
                return raw == null ? null : Encoding.Unicode.GetString(raw);
            }
            default:
                throw new SqlError(8009, $"The stand-in does not read parameters of TDS type 0x{type:X2}.");
        }
    }

    object? Fixed(byte type, int length)
    {
        if (length == 0) return null;
        var b = Take(length);
        return (type, length) switch
        {
            (0x26, 1) => b[0],
            (0x26, 2) => BinaryPrimitives.ReadInt16LittleEndian(b),
            (0x26, 4) => BinaryPrimitives.ReadInt32LittleEndian(b),
            (0x26, 8) => BinaryPrimitives.ReadInt64LittleEndian(b),
            (0x68, _) => b[0] != 0,
            (0x6D, 4) => BinaryPrimitives.ReadSingleLittleEndian(b),
            (0x6D, 8) => BinaryPrimitives.ReadDoubleLittleEndian(b),
            (0x6E or 0x3C, 8) => ((long)BinaryPrimitives.ReadInt32LittleEndian(b) << 32 | BinaryPrimitives.ReadUInt32LittleEndian(b[4..])) / 10000m,
            (0x6E or 0x7A, 4) => BinaryPrimitives.ReadInt32LittleEndian(b) / 10000m,
            (0x6F or 0x3D, 8) => SqlDate.Read(BinaryPrimitives.ReadInt32LittleEndian(b), BinaryPrimitives.ReadInt32LittleEndian(b[4..])),
            (0x6F or 0x3A, 4) => SqlDate.Base.AddDays(BinaryPrimitives.ReadUInt16LittleEndian(b)).AddMinutes(BinaryPrimitives.ReadUInt16LittleEndian(b[2..])),
            (0x24, 16) => new Guid(b),
            _ => throw new SqlError(8009, $"TDS type 0x{type:X2} cannot have length {length}."),
        };
    }

    static int Int24(ReadOnlySpan<byte> b) => b[0] | b[1] << 8 | b[2] << 16;

    byte[]? ShortLength()
    {
        int length = U16();
        return length == 0xFFFF ? null : Bytes(length);
    }

    /// <summary>Partially length-prefixed value: total length, chunks, zero terminator.</summary>
    byte[]? Plp()
    {
        if (U64() == ulong.MaxValue) return null;
        var all = new MemoryStream();
        for (uint n = U32(); n != 0; n = U32()) all.Write(Take(checked((int)n)));
        return all.ToArray();
    }
}

/// <summary>SQL Server's datetime: days since 1900-01-01 and 1/300 s since midnight.</summary>
static class SqlDate
{
    public static readonly DateTime Base = new(1900, 1, 1), Min = new(1753, 1, 1);

    public static DateTime Read(int days, int ticks300) => Base.AddDays(days).AddTicks((long)Math.Round(ticks300 * (TimeSpan.TicksPerSecond / 300.0)));

    public static (int Days, int Ticks300) Write(DateTime value)
    {
        int days = (value.Date - Base).Days;
        long ticks300 = (long)Math.Round(value.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
        if (ticks300 >= 300L * 86400) { days++; ticks300 -= 300L * 86400; }
        return (days, (int)ticks300);
    }
}

/// <summary>Builds the token stream of one reply message.</summary>
sealed class TokenWriter
{
    public const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    public const int StatusMore = 0x01, StatusError = 0x02, StatusCount = 0x10, StatusAttention = 0x20;
    static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    readonly MemoryStream ms = new();

    public byte[] ToArray() => ms.ToArray();
    public void Clear() => ms.SetLength(0);
    public void U8(int v) => ms.WriteByte((byte)v);
    public void Bytes(ReadOnlySpan<byte> b) => ms.Write(b);
    public void U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); ms.Write(b); }
    public void I32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); ms.Write(b); }
    public void I64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); ms.Write(b); }
    public void BVarChar(string s) { U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    public void DoneToken(byte token, int status, int command = 0, long count = 0)
    {
        U8(token); U16(status); U16(command); I64(count);
    }

    public void EnvChange(int type, string newValue, string oldValue)
    {
        U8(0xE3); U16(3 + 2 * (newValue.Length + oldValue.Length)); U8(type);
        BVarChar(newValue); BVarChar(oldValue);
    }

    public void EnvChange(int type, byte[] newValue, byte[] oldValue)
    {
        U8(0xE3); U16(3 + newValue.Length + oldValue.Length); U8(type);
        U8(newValue.Length); Bytes(newValue); U8(oldValue.Length); Bytes(oldValue);
    }

    public void LoginAck(string program)
    {
        U8(0xAD); U16(1 + 4 + 1 + 2 * program.Length + 4);
        U8(0x01);                                  // SQL_TSQL interface
        Bytes([0x74, 0x00, 0x00, 0x04]);           // TDS 7.4, in this order
        BVarChar(program);
        Bytes([15, 0, 0x07, 0xD0]);                // server version 15.0.2000
    }

    public void Error(SqlError e, string server, string procedure)
    {
        U8(0xAA);
        U16(4 + 1 + 1 + 2 + 2 * e.Message.Length + 1 + 2 * server.Length + 1 + 2 * procedure.Length + 4);
        I32(e.Number); U8(e.State); U8(e.Severity);
        UsVarChar(e.Message); BVarChar(server); BVarChar(procedure);
        // The line number is always 1, where SQL Server reports the line of the batch or procedure
        // that raised the error.
        I32(1);
    }

    public void ResultSet(ResultSet rs)
    {
        var wide = new bool[rs.Columns.Length];
        for (int i = 0; i < wide.Length; i++)
            wide[i] = rs.Columns[i].Type == ColType.NVarChar && rs.Rows.Any(r => r[i] is string s && s.Length > 4000);
        U8(0x81); U16(rs.Columns.Length);
        for (int i = 0; i < wide.Length; i++)
        {
            // Every column is sent as nullable with user type 0, where SQL Server reports each
            // column's declared nullability and type.
            I32(0); U16(0x0001);                   // user type, flags (nullable)
            TypeInfo(rs.Columns[i].Type, wide[i]);
            BVarChar(rs.Columns[i].Name);
        }
        foreach (var row in rs.Rows)
        {
            U8(0xD1);
            for (int i = 0; i < wide.Length; i++) Value(rs.Columns[i].Type, wide[i], row[i]);
        }
    }

    public void ReturnValue(Param p, object? value)
    {
        bool wide = value is string s && s.Length > 4000;
        U8(0xAC); U16(p.Ordinal); BVarChar(p.Name);
        U8(0x01); I32(0); U16(0x0001);             // status output, user type, flags
        TypeInfo(p.ReplyType, wide);
        Value(p.ReplyType, wide, value);
    }

    void TypeInfo(ColType type, bool wide)
    {
        switch (type)
        {
            case ColType.Int: U8(0x26); U8(4); break;
            case ColType.BigInt: U8(0x26); U8(8); break;
            case ColType.Bit: U8(0x68); U8(1); break;
            case ColType.DateTime: U8(0x6F); U8(8); break;
            case ColType.Guid: U8(0x24); U8(16); break;
            default: U8(0xE7); U16(wide ? 0xFFFF : 8000); Bytes(Collation); break;
        }
    }

    void Value(ColType type, bool wide, object? v)
    {
        if (v == null)
        {
            if (type != ColType.NVarChar) U8(0);
            else if (wide) I64(-1);
            else U16(0xFFFF);
            return;
        }
        switch (type)
        {
            case ColType.Int: U8(4); I32(Convert.ToInt32(v)); break;
            case ColType.BigInt: U8(8); I64(Convert.ToInt64(v)); break;
            case ColType.Bit: U8(1); U8(Convert.ToBoolean(v) ? 1 : 0); break;
            case ColType.DateTime:
                var (days, ticks) = SqlDate.Write(Convert.ToDateTime(v) is var d && d < SqlDate.Min ? SqlDate.Min : d);
                U8(8); I32(days); I32(ticks);
                break;
            case ColType.Guid: U8(16); Bytes((v is Guid g ? g : Guid.Parse(v.ToString()!)).ToByteArray()); break;
            default:
                var bytes = Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) ?? "");
                if (!wide) { U16(bytes.Length); Bytes(bytes); break; }
                I64(bytes.Length);
                if (bytes.Length > 0) { I32(bytes.Length); Bytes(bytes); }
                I32(0);
                break;
        }
    }
}

/// <summary>One client connection: answers its messages in order until it closes.</summary>
sealed class Session(TcpClient client, Store store, ushort spid)
{
    const string ServerName = "SQLSTANDIN";
    readonly PacketStream packets = new(client.GetStream(), spid);
    long transaction;

    public void Serve()
    {
        try
        {
            while (packets.Read() is { } message)
            {
                // A pooled connection being reused (reset flag) starts clean, unless told to keep its transaction.
                if ((message.Status & 0x08) != 0 && (message.Status & 0x10) == 0) store.Abandon(this);
                var reply = new TokenWriter();
                try
                {
                    Handle(message.Type, message.Payload, reply);
                }
                catch (Exception e)
                {
                    var error = e as SqlError ?? new SqlError(50000, "The stand-in failed: " + e.Message);
                    if (e is not SqlError) Console.Error.WriteLine(e);
                    reply.Clear();
                    reply.Error(error, ServerName, "");
                    reply.DoneToken(TokenWriter.Done, TokenWriter.StatusError);
                }
                packets.Write(0x04, reply.ToArray());
                if (message.Type == 0x10) packets.PacketSize = 8000;
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException or InvalidDataException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally
        {
            store.Abandon(this);
            client.Dispose();
        }
    }

    void Handle(byte type, byte[] payload, TokenWriter w)
    {
        switch (type)
        {
            case 0x12: PreLogin(w); break;
            case 0x10: Login(payload, w); break;
            case 0x01: Batch(payload, w); break;
            case 0x03: Rpc(payload, w); break;
            case 0x0E: TransactionRequest(payload, w); break;
            case 0x06: w.DoneToken(TokenWriter.Done, TokenWriter.StatusAttention); break;
            default: throw new SqlError(8009, $"The stand-in does not handle TDS messages of type 0x{type:X2}.");
        }
    }

    /// <summary>Options VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS.</summary>
    static void PreLogin(TokenWriter w)
    {
        (byte Token, byte[] Data)[] options = [(0, [15, 0, 0x07, 0xD0, 0, 0]), (1, [0x02]), (2, [0]), (3, []), (4, [0])];
        // The PRELOGIN reply is a fixed option list built without reading the client's options,
        // and it always declares encryption not supported (0x02), whereas SQL Server reads the
        // client's PRELOGIN and can negotiate TLS.
        int offset = options.Length * 5 + 1;
        foreach (var (token, data) in options)
        {
            w.U8(token);
            w.U8(offset >> 8); w.U8(offset);
            w.U8(data.Length >> 8); w.U8(data.Length);
            offset += data.Length;
        }
        w.U8(0xFF);
        foreach (var (_, data) in options) w.Bytes(data);
    }

    static void Login(byte[] payload, TokenWriter w)
    {
        // When LOGIN7 names no database, this fixed name is used, where SQL Server would use the
        // login's default database.
        string database = "Selvavex";
        // Only the database name is taken from LOGIN7, and the user name and password are never
        // checked, so every login succeeds, unlike SQL Server, which rejects a bad login with
        // error 18456.
        if (payload.Length >= 72)
        {
            int at = BinaryPrimitives.ReadUInt16LittleEndian(payload.AsSpan(68)), chars = BinaryPrimitives.ReadUInt16LittleEndian(payload.AsSpan(70));
            if (chars > 0 && at + 2 * chars <= payload.Length) database = Encoding.Unicode.GetString(payload, at, 2 * chars);
        }
        w.EnvChange(1, database, "master");
        w.EnvChange(7, [0x09, 0x04, 0xD0, 0x00, 0x34], []);
        w.EnvChange(2, "us_english", "");
        w.LoginAck("Microsoft SQL Server");
        // The packet size is always announced as 8000 whatever size the client requested in
        // LOGIN7, whereas SQL Server adopts the size the client asks for.
        w.EnvChange(4, "8000", "4096");
        w.DoneToken(TokenWriter.Done, 0);
    }

    /// <summary>Install scripts: CREATE PROCEDURE makes a procedure callable; the rest is accepted as is.</summary>
    void Batch(byte[] payload, TokenWriter w)
    {
        var r = new PayloadReader(payload);
        r.SkipAllHeaders();
        string sql = r.Unicode(r.Remaining / 2);
        store.Run(this, db => Procedures.RunBatch(db, sql));
        // The whole batch gets one DONE with no row count however many statements it held, where
        // SQL Server sends a DONE for each statement.
        w.DoneToken(TokenWriter.Done, 0);
    }

    void Rpc(byte[] payload, TokenWriter w)
    {
        string name = "";
        try
        {
            var r = new PayloadReader(payload);
            r.SkipAllHeaders();
            int nameLength = r.U16();
            // Only procedure id 10 is recognised, as sp_executesql; every other numbered id
            // becomes sp_prepared, while SQL Server tells ids such as 11 (sp_prepare), 12
            // (sp_execute) and 13 (sp_prepexec) apart.
            name = nameLength == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "sp_prepared") : r.Unicode(nameLength);
            r.U16();                                             // option flags
            var args = new List<Param>();
            while (r.Remaining > 0 && r.Peek() is not (0x80 or 0xFF))
            {
                string paramName = r.Unicode(r.U8());
                byte status = r.U8();
                object? value = r.TypedValue(out byte wireType);
                args.Add(new Param(paramName, args.Count, (status & 0x01) != 0, wireType, value));
            }
            var call = Procedures.Execute(store, this, name, args);
            foreach (var item in call.Results)
            {
                if (item is ResultSet rs) { w.ResultSet(rs); w.DoneToken(TokenWriter.DoneInProc, TokenWriter.StatusMore | TokenWriter.StatusCount, Command.Select, rs.Rows.Count); }
                else if (item is RowCount rc) w.DoneToken(TokenWriter.DoneInProc, TokenWriter.StatusMore | TokenWriter.StatusCount, rc.Command, rc.Count);
            }
            w.U8(0x79); w.I32(0);                               // RETURNSTATUS: the procedures return 0
            foreach (var p in args.Where(a => a.Output)) w.ReturnValue(p, call.Outputs.TryGetValue(p.Name, out var v) ? v : p.Value);
            w.DoneToken(TokenWriter.DoneProc, 0);
        }
        catch (SqlError e)
        {
            w.Clear();
            w.Error(e, ServerName, e.Number == 2812 ? "" : name);
            w.DoneToken(TokenWriter.DoneProc, TokenWriter.StatusError);
        }
    }

    void TransactionRequest(byte[] payload, TokenWriter w)
    {
        var r = new PayloadReader(payload);
        r.SkipAllHeaders();
        switch (r.U16())
        {
            case 5:
                // The isolation level and transaction name that follow a begin request are never
                // read, so the level the client asks for has no effect, unlike SQL Server, which
                // applies it.
                transaction = store.Begin(this);
                w.EnvChange(8, BitConverter.GetBytes(transaction), []);
                break;
            case 7:
                store.Commit(this);
                w.EnvChange(9, [], BitConverter.GetBytes(transaction));
                break;
            case 8:
                store.Rollback(this);
                w.EnvChange(10, [], BitConverter.GetBytes(transaction));
                break;
            default:
                throw new SqlError(8009, "The stand-in handles only begin, commit and rollback transaction requests.");
        }
        w.DoneToken(TokenWriter.Done, 0);
    }
}
