// Stand-in for SQL Server: a small TDS server on loopback that takes the site's SqlClient
// connections (pre-login without encryption, login, SQL batch, RPC and sp_executesql, attention)
// and runs each request on the local PostgreSQL, schema dbo. Stored procedures follow the
// convention of ../../db: INOUT refcursors come back as result sets, other INOUT values as
// output parameters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Threading;
using Npgsql;
using NpgsqlTypes;

static class Program
{
    public static string Pg;

    static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
        Pg = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("PG_CONNECTION");
        Pg += ";Search Path=dbo";
        using (var db = new NpgsqlConnection(Pg))
        {
            db.Open();
            // The T-SQL built-ins that the site's SQL uses.
            new NpgsqlCommand(@"create schema if not exists dbo;
create or replace function dbo.isnull(anycompatible, anycompatible) returns anycompatible language sql immutable as 'select coalesce($1, $2)';
create or replace function dbo.getdate() returns timestamp language sql stable as 'select localtimestamp(3)';
create or replace function dbo.tsql_concat(text, text) returns text language sql immutable as 'select $1 || $2';
do $$ begin create operator dbo.+ (leftarg = text, rightarg = text, function = dbo.tsql_concat);
exception when duplicate_function then null; end $$;", db).ExecuteNonQuery();
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
        }
    }
}

class Param
{
    public string Name;
    public bool Output;
    public object Value;
    public int Ordinal;
}

class Session
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    readonly TcpClient client;
    readonly Stream net;
    NpgsqlConnection db;
    MemoryStream buf = new MemoryStream();
    BinaryWriter w;
    int packetSize = 4096;

    public Session(TcpClient c)
    {
        client = c;
        net = c.GetStream();
        w = new BinaryWriter(buf, Encoding.Unicode);
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                byte type;
                byte[] data = Read(out type);
                if (data == null) break;
                if (type == 0x12) PreLogin();
                else if (type == 0x10) Login(data);
                else if (type == 0x06) Done(0xFD, 0x0020, 0, 0);
                else
                {
                    try
                    {
                        if (type == 0x01) Batch(data);
                        else if (type == 0x03) Rpc(data);
                    }
                    catch (Exception e)
                    {
                        Error(e is PostgresException pe ? pe.MessageText : e.Message);
                        Done(type == 0x03 ? (byte)0xFE : (byte)0xFD, 0x0002, 0, 0);
                        // Npgsql drops its connection on some errors (a file the server cannot read,
                        // say); the session goes on with a new one, as a SQL Server session does.
                        if (db != null && db.FullState.HasFlag(System.Data.ConnectionState.Broken))
                        {
                            db.Dispose();
                            db = new NpgsqlConnection(Program.Pg);
                            db.Open();
                        }
                    }
                }
                Send();
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally
        {
            if (db != null) db.Dispose();
            client.Close();
        }
    }

    byte[] Read(out byte type)
    {
        var msg = new MemoryStream();
        type = 0;
        var head = new byte[8];
        while (true)
        {
            if (!Fill(head)) return null;
            type = head[0];
            var body = new byte[(head[2] << 8 | head[3]) - 8];
            if (!Fill(body)) return null;
            msg.Write(body, 0, body.Length);
            if ((head[1] & 1) != 0) return msg.ToArray();
        }
    }

    bool Fill(byte[] b)
    {
        int n = 0;
        while (n < b.Length)
        {
            int r = net.Read(b, n, b.Length - n);
            if (r == 0) return false;
            n += r;
        }
        return true;
    }

    void Send()
    {
        var all = buf.ToArray();
        buf.SetLength(0);
        int max = packetSize - 8, id = 1;
        for (int at = 0; at == 0 || at < all.Length; at += max)
        {
            int n = Math.Min(max, all.Length - at);
            bool last = at + n >= all.Length;
            net.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id++, 0 }, 0, 8);
            net.Write(all, at, n);
        }
        net.Flush();
    }

    void PreLogin()
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS.
        byte[] tokens = { 0, 1, 2, 3, 4 }, lengths = { 6, 1, 1, 4, 1 };
        int offset = tokens.Length * 5 + 1;
        for (int i = 0; i < tokens.Length; i++)
        {
            w.Write(tokens[i]);
            w.Write((byte)(offset >> 8)); w.Write((byte)offset);
            w.Write((byte)0); w.Write(lengths[i]);
            offset += lengths[i];
        }
        w.Write((byte)0xFF);
        w.Write(new byte[] { 11, 0, 0, 0, 0, 0 });
        w.Write((byte)2);
        w.Write((byte)0);
        w.Write(0);
        w.Write((byte)0);
    }

    void Login(byte[] data)
    {
        // The login's user name and password are never read, unlike SQL Server, which refuses a
        // failed login. Every session opens the same PostgreSQL connection string.
        int size = BitConverter.ToInt32(data, 8);
        db = new NpgsqlConnection(Program.Pg);
        db.Open();
        Token(0xE3, b => { b.Write((byte)1); BVarChar(b, "master"); BVarChar(b, "master"); });
        Token(0xE3, b => { b.Write((byte)7); b.Write((byte)5); b.Write(Collation); b.Write((byte)0); });
        packetSize = size >= 512 && size <= 32767 ? size : 4096;
        Token(0xE3, b => { b.Write((byte)4); BVarChar(b, packetSize.ToString()); BVarChar(b, "4096"); });
        Token(0xAD, b =>
        {
            b.Write((byte)1);
            b.Write(new byte[] { 0x74, 0, 0, 4 });
            BVarChar(b, "TDS on PostgreSQL");
            b.Write(new byte[] { 11, 0, 0, 0 });
        });
        Done(0xFD, 0, 0, 0);
    }

    void Token(byte token, Action<BinaryWriter> body)
    {
        var ms = new MemoryStream();
        body(new BinaryWriter(ms, Encoding.Unicode));
        w.Write(token);
        w.Write((ushort)ms.Length);
        w.Write(ms.ToArray());
    }

    static void BVarChar(BinaryWriter b, string s)
    {
        b.Write((byte)s.Length);
        b.Write(Encoding.Unicode.GetBytes(s));
    }

    void Done(byte token, ushort status, ushort cmd, long count)
    {
        w.Write(token);
        w.Write(status);
        w.Write(cmd);
        w.Write(count);
    }

    void Error(string message)
    {
        Token(0xAA, b =>
        {
            b.Write(50000);
            b.Write((byte)1);
            b.Write((byte)16);
            b.Write((ushort)message.Length);
            b.Write(Encoding.Unicode.GetBytes(message));
            BVarChar(b, "pgtds");
            BVarChar(b, "");
            b.Write(1);
        });
    }

    static BinaryReader Body(byte[] data)
    {
        var r = new BinaryReader(new MemoryStream(data), Encoding.Unicode);
        int headers = r.ReadInt32();
        r.BaseStream.Position = headers;
        return r;
    }

    void Batch(byte[] data)
    {
        var r = Body(data);
        string sql = Encoding.Unicode.GetString(r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position)));
        using (var cmd = new NpgsqlCommand(sql, db))
            RunText(cmd, 0xFD);
        Done(0xFD, 0, 0, 0);
    }

    // Sends every result set of cmd, then the affected row count.
    void RunText(NpgsqlCommand cmd, byte done)
    {
        using (var r = cmd.ExecuteReader())
        {
            do
            {
                if (r.FieldCount > 0) Table(r, done);
            }
            while (r.NextResult());
            if (r.RecordsAffected >= 0) Done(done, 0x0011, 0xC3, r.RecordsAffected);
        }
    }

    void Rpc(byte[] data)
    {
        var r = Body(data);
        int nameLength = r.ReadUInt16();
        // A procedure given by number is recognised only as 10, sp_executesql. Any other number
        // gives the name "?", which then fails as an unknown procedure, whereas SQL Server accepts
        // its other numbered system procedures.
        string name = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?")
            : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
        r.ReadUInt16();
        var ps = new List<Param>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            var p = new Param { Name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2)).TrimStart('@'), Ordinal = ps.Count };
            p.Output = (r.ReadByte() & 1) != 0;
            p.Value = ReadValue(r);
            ps.Add(p);
        }
        name = name.Replace("[", "").Replace("]", "");
        if (name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase)) name = name.Substring(4);
        if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            using (var cmd = new NpgsqlCommand((string)ps[0].Value, db))
            {
                // Arguments after the statement and its parameter list are bound by name as
                // untyped text, and their OUTPUT flags are not acted on. No output values come
                // back, whereas SQL Server returns them.
                foreach (var p in ps.Skip(2)) cmd.Parameters.Add(new NpgsqlParameter(p.Name, NpgsqlDbType.Unknown) { Value = Text(p.Value) });
                RunText(cmd, 0xFF);
            }
            ReturnStatus();
        }
        else Procedure(name, ps);
        Done(0xFE, 0, 0xE0, 0);
    }

    /// <summary>
    /// The return status is always 0, whereas SQL Server sends the value the procedure returns.
    /// </summary>
    void ReturnStatus()
    {
        w.Write((byte)0x79);
        w.Write(0);
    }

    void Procedure(string name, List<Param> ps)
    {
        var args = new List<string[]>();
        using (var cmd = new NpgsqlCommand(@"select coalesce(p.proargnames[a.i], ''), format_type(a.t, null), coalesce(p.proargmodes[a.i]::text, 'i')
from pg_proc p join pg_namespace s on s.oid = p.pronamespace,
unnest(coalesce(p.proallargtypes, p.proargtypes::oid[])) with ordinality a(t, i)
where s.nspname = 'dbo' and p.prokind = 'p' and lower(p.proname) = lower($1) order by a.i", db))
        {
            cmd.Parameters.Add(new NpgsqlParameter { Value = name });
            using (var r = cmd.ExecuteReader())
                while (r.Read()) args.Add(new[] { r.GetString(0), r.GetString(1), r.GetString(2) });
        }
        if (args.Count == 0) throw new Exception("Could not find stored procedure '" + name + "'.");
        using (var tx = db.BeginTransaction())
        {
            var call = new NpgsqlCommand("", db, tx);
            var sql = new StringBuilder("call dbo." + name + "(");
            for (int i = 0; i < args.Count; i++)
            {
                var p = ps.FirstOrDefault(x => x.Name.Equals(args[i][0], StringComparison.OrdinalIgnoreCase));
                object v = args[i][1] == "refcursor" ? "c" + i : p == null ? null : Text(p.Value);
                if (v is string s && s == "" && args[i][1] != "text" && !args[i][1].StartsWith("char")) v = null;
                call.Parameters.Add(new NpgsqlParameter { Value = v ?? DBNull.Value, NpgsqlDbType = NpgsqlDbType.Text });
                sql.Append(i == 0 ? "" : ", ").Append("$" + (i + 1) + "::" + args[i][1]);
            }
            call.CommandText = sql.Append(")").ToString();
            var outputs = new List<object>();
            using (var r = call.ExecuteReader())
                if (r.Read())
                    for (int i = 0; i < r.FieldCount; i++) outputs.Add(r.GetValue(i));
            var cursors = new List<string>();
            var values = new List<KeyValuePair<string, object>>();
            int k = 0;
            foreach (var a in args.Where(a => a[2] == "b" || a[2] == "o"))
            {
                object v = k < outputs.Count ? outputs[k] : DBNull.Value;
                k++;
                if (a[1] == "refcursor") { if (v is string c) cursors.Add(c); }
                else values.Add(new KeyValuePair<string, object>(a[0], v));
            }
            foreach (var c in cursors)
                using (var fetch = new NpgsqlCommand("fetch all from \"" + c.Replace("\"", "\"\"") + "\"", db, tx))
                    RunText(fetch, 0xFF);
            tx.Commit();
            ReturnStatus();
            foreach (var p in ps.Where(p => p.Output))
            {
                var v = values.FirstOrDefault(x => x.Key.Equals(p.Name, StringComparison.OrdinalIgnoreCase)).Value ?? DBNull.Value;
                // An output parameter's type is taken from the value PostgreSQL gives back, or
                // from the value the client sent when that is null. Decimals always carry scale 4,
                // whereas SQL Server reports the parameter's declared type.
                var kind = Kind(v == DBNull.Value ? (p.Value ?? "").GetType() : v.GetType(), 4);
                w.Write((byte)0xAC);
                w.Write((ushort)p.Ordinal);
                BVarChar(w, "@" + p.Name);
                w.Write((byte)1);
                w.Write(0);
                w.Write((ushort)0);
                TypeInfo(kind);
                Value(kind, v);
            }
        }
    }

    static string Text(object v)
    {
        if (v == null || v == DBNull.Value) return null;
        if (v is DateTime d) return d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        if (v is bool b) return b ? "true" : "false";
        return Convert.ToString(v, CultureInfo.InvariantCulture);
    }

    static object ReadValue(BinaryReader r)
    {
        byte type = r.ReadByte();
        switch (type)
        {
            case 0x30: return r.ReadByte();
            case 0x32: return r.ReadByte() != 0;
            case 0x34: return r.ReadInt16();
            case 0x38: return r.ReadInt32();
            case 0x7F: return r.ReadInt64();
            case 0x3E: return r.ReadDouble();
            case 0x3D: return DateTimeOf(r.ReadInt32(), r.ReadUInt32());
            case 0x26:
            case 0x68:
            case 0x6D:
            case 0x6F:
            {
                r.ReadByte();
                int n = r.ReadByte();
                if (n == 0) return null;
                if (type == 0x68) return r.ReadByte() != 0;
                if (type == 0x6D) return n == 4 ? r.ReadSingle() : r.ReadDouble();
                if (type == 0x6F) return n == 4 ? new DateTime(1900, 1, 1).AddDays(r.ReadUInt16()).AddMinutes(r.ReadUInt16()) : DateTimeOf(r.ReadInt32(), r.ReadUInt32());
                return n == 1 ? r.ReadByte() : n == 2 ? r.ReadInt16() : n == 4 ? r.ReadInt32() : (object)r.ReadInt64();
            }
            case 0x6A:
            case 0x6C:
            {
                r.ReadByte(); r.ReadByte();
                int scale = r.ReadByte(), n = r.ReadByte();
                if (n == 0) return null;
                bool positive = r.ReadByte() == 1;
                var m = new BigInteger(r.ReadBytes(n - 1).Concat(new byte[] { 0 }).ToArray());
                decimal d = (decimal)m / (decimal)BigInteger.Pow(10, scale);
                return positive ? d : -d;
            }
            case 0xE7:
            case 0xA7:
            case 0xEF:
            case 0xAF:
            {
                int max = r.ReadUInt16();
                r.ReadBytes(5);
                byte[] bytes;
                if (max == 0xFFFF)
                {
                    if (r.ReadUInt64() == ulong.MaxValue) return null;
                    var ms = new MemoryStream();
                    for (int n; (n = r.ReadInt32()) != 0;) ms.Write(r.ReadBytes(n), 0, n);
                    bytes = ms.ToArray();
                }
                else
                {
                    int n = r.ReadUInt16();
                    if (n == 0xFFFF) return null;
                    bytes = r.ReadBytes(n);
                }
                return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
            }
            case 0x24:
            {
                r.ReadByte();
                int n = r.ReadByte();
                return n == 0 ? null : (object)new Guid(r.ReadBytes(n));
            }
        }
        // Parameter types not listed above throw NotSupportedException, whereas SQL Server accepts
        // every type SqlClient sends, such as varbinary or datetime2.
        throw new NotSupportedException("TDS type 0x" + type.ToString("X2"));
    }

    static DateTime DateTimeOf(int days, uint ticks)
    {
        return new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks / 0.3));
    }

    // A column's kind: the SQL Server type it is sent as, and for decimal its scale.
    struct ColKind { public byte Type; public byte Length; public byte Scale; }

    static ColKind Kind(Type t, int scale)
    {
        if (t == typeof(int)) return new ColKind { Type = 0x26, Length = 4 };
        if (t == typeof(long)) return new ColKind { Type = 0x26, Length = 8 };
        if (t == typeof(short)) return new ColKind { Type = 0x26, Length = 2 };
        if (t == typeof(bool)) return new ColKind { Type = 0x68, Length = 1 };
        if (t == typeof(double) || t == typeof(float)) return new ColKind { Type = 0x6D, Length = 8 };
        if (t == typeof(DateTime)) return new ColKind { Type = 0x6F, Length = 8 };
        if (t == typeof(decimal)) return new ColKind { Type = 0x6A, Length = 17, Scale = (byte)scale };
        return new ColKind { Type = 0xE7 };
    }

    void TypeInfo(ColKind k)
    {
        w.Write(k.Type);
        if (k.Type == 0xE7) { w.Write((ushort)0xFFFF); w.Write(Collation); return; }
        w.Write(k.Length);
        if (k.Type == 0x6A) { w.Write((byte)38); w.Write(k.Scale); }
    }

    void Value(ColKind k, object v)
    {
        if (v == null || v == DBNull.Value)
        {
            if (k.Type == 0xE7) w.Write(ulong.MaxValue);
            else w.Write((byte)0);
            return;
        }
        switch (k.Type)
        {
            case 0x26:
                w.Write(k.Length);
                if (k.Length == 2) w.Write(Convert.ToInt16(v));
                else if (k.Length == 4) w.Write(Convert.ToInt32(v));
                else w.Write(Convert.ToInt64(v));
                return;
            case 0x68: w.Write((byte)1); w.Write((byte)((bool)v ? 1 : 0)); return;
            case 0x6D: w.Write((byte)8); w.Write(Convert.ToDouble(v)); return;
            case 0x6F:
            {
                var d = (DateTime)v;
                w.Write((byte)8);
                w.Write((d.Date - new DateTime(1900, 1, 1)).Days);
                w.Write((uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3));
                return;
            }
            case 0x6A:
            {
                decimal d = Math.Round((decimal)v, k.Scale);
                var m = BigInteger.Abs(new BigInteger(d * (decimal)BigInteger.Pow(10, k.Scale)));
                var bytes = new byte[16];
                m.ToByteArray().Take(16).ToArray().CopyTo(bytes, 0);
                w.Write((byte)17);
                w.Write((byte)(d < 0 ? 0 : 1));
                w.Write(bytes);
                return;
            }
        }
        var s = Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
        w.Write((ulong)s.Length);
        if (s.Length > 0) { w.Write(s.Length); w.Write(s); }
        w.Write(0);
    }

    void Table(NpgsqlDataReader r, byte done)
    {
        var schema = r.GetColumnSchema();
        var kinds = new ColKind[r.FieldCount];
        w.Write((byte)0x81);
        w.Write((ushort)kinds.Length);
        for (int i = 0; i < kinds.Length; i++)
        {
            kinds[i] = Kind(r.GetFieldType(i), schema[i].NumericScale ?? 6);
            w.Write(0);
            w.Write((ushort)1);
            TypeInfo(kinds[i]);
            BVarChar(w, r.GetName(i));
        }
        long rows = 0;
        while (r.Read())
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < kinds.Length; i++) Value(kinds[i], r.IsDBNull(i) ? null : r.GetValue(i));
            rows++;
        }
        Done(done, 0x0011, 0xC1, rows);
    }
}
