// Stand-in for SQL Server, which can't be had here. It speaks the TDS messages that Mono's SqlClient
// sends for this project: PRELOGIN (answered with encryption not supported), LOGIN7, SQL batches and
// RPC calls of sp_executesql or of a procedure by name. Each statement runs in PostgreSQL through
// Npgsql; only [bracketed] names and the T-SQL types in DDL are translated. CREATE PROCEDURE keeps its
// body in the table sqlserver_procedures, and a call by name runs that body with its parameters.
// Usage: SqlServer <port> <PostgreSQL connection string> <schema file, loaded when no table exists>
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

// When the public schema holds no table besides sqlserver_procedures, the schema file is split at
// lines holding only GO, and each batch runs with no client to answer. The listener then accepts
// loopback connections, one thread per client, and each thread uses its own PostgreSQL connection.
// Every message is read whole and answered into a memory buffer, which goes back split into
// packets. Failures close only that client's connection.
var dataSource = NpgsqlDataSource.Create(args[1]);
using (var db = dataSource.OpenConnection())
{
    var empty = (long)new NpgsqlCommand("SELECT count(*) FROM information_schema.tables WHERE table_schema = 'public' AND table_name <> 'sqlserver_procedures'", db).ExecuteScalar()! == 0;
    new NpgsqlCommand("CREATE TABLE IF NOT EXISTS sqlserver_procedures (name text PRIMARY KEY, body text)", db).ExecuteNonQuery();
    if (empty)
        foreach (var batch in Regex.Split(File.ReadAllText(args[2]), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            if (batch.Trim().Length > 0)
                Tds.Run(db, batch, new(), null, 0xFD);
}
var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{args[0]}");
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => new Tds(client).Serve(dataSource)).Start();
}

class Tds(TcpClient client)
{
    static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    readonly NetworkStream net = client.GetStream();

    public void Serve(NpgsqlDataSource dataSource)
    {
        using var db = dataSource.OpenConnection();
        using (client)
        {
            try
            {
                while (true)
                {
                    var (type, message) = Receive();
                    var r = new BinaryReader(new MemoryStream(message));
                    var w = new BinaryWriter(new MemoryStream());
                    switch (type)
                    {
                        case 0x12: Prelogin(w); break;
                        case 0x10: LoginAck(w); break;
                        case 0x01:
                            r.ReadBytes(r.ReadInt32() - 4);
                            Answer(db, w, Encoding.Unicode.GetString(r.ReadBytes(message.Length)), new(), 0xFD);
                            break;
                        case 0x03: Rpc(db, r, w); break;
                    }
                    Send(((MemoryStream)w.BaseStream).ToArray());
                }
            }
            catch (Exception e)
            {
                // The client closed the connection, or this one closes it on what it can't answer.
                if (e is not EndOfStreamException)
                    Console.Error.WriteLine(e.Message);
            }
        }
    }

    (byte, byte[]) Receive()
    {
        var message = new MemoryStream();
        byte type, status;
        do
        {
            var header = new byte[8];
            net.ReadExactly(header);
            type = header[0];
            status = header[1];
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            net.ReadExactly(body);
            message.Write(body);
        } while ((status & 1) == 0);
        return (type, message.ToArray());
    }

    void Send(byte[] payload)
    {
        for (int offset = 0; offset < payload.Length || offset == 0; offset += 4088)
        {
            int size = Math.Min(4088, payload.Length - offset);
            bool last = offset + size >= payload.Length;
            net.Write([0x04, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, 1, 0]);
            net.Write(payload, offset, size);
            if (last) break;
        }
    }

    static void Prelogin(BinaryWriter w)
    {
        // VERSION, ENCRYPTION (2 = not supported), INSTOPT, MARS, terminator; then their data.
        w.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF });
        w.Write(new byte[] { 16, 0, 0, 0, 0, 0, 2, 0, 0 });
    }

    static void LoginAck(BinaryWriter w)
    {
        const string name = "SQL Server stand-in";
        w.Write((byte)0xAD);
        w.Write((short)(10 + 2 * name.Length));
        w.Write(new byte[] { 1, 0x74, 0, 0, 4 });
        BVarChar(w, name);
        w.Write(new byte[] { 16, 0, 0, 0 });
        // ENVCHANGE of the SQL collation, which SqlClient writes with each nvarchar parameter.
        w.Write(new byte[] { 0xE3, 8, 0, 7, 5 });
        w.Write(Collation);
        w.Write((byte)0);
        Done(w, 0xFD, 0, 0, 0);
    }

    void Rpc(NpgsqlConnection db, BinaryReader r, BinaryWriter w)
    {
        r.ReadBytes(r.ReadInt32() - 4);
        int nameLength = r.ReadUInt16();
        string? procedure = nameLength == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(2 * nameLength));
        if (procedure == null)
            r.ReadUInt16(); // procedure id: 10, sp_executesql
        r.ReadUInt16();
        var parameters = new List<NpgsqlParameter>();
        string? sql = null;
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            string name = Encoding.Unicode.GetString(r.ReadBytes(2 * r.ReadByte()));
            r.ReadByte();
            object value = Value(r);
            if (procedure == null && sql == null)
                sql = (string)value;
            else if (name.Length > 0)
                parameters.Add(new NpgsqlParameter(name.TrimStart('@'), value));
        }
        if (procedure != null)
        {
            var cmd = new NpgsqlCommand("SELECT body FROM sqlserver_procedures WHERE name = @name", db);
            cmd.Parameters.AddWithValue("name", Regex.Replace(procedure, @"[\[\]]", "").ToLowerInvariant());
            sql = cmd.ExecuteScalar() as string ?? throw new InvalidDataException("No procedure " + procedure);
        }
        Answer(db, w, sql!, parameters, 0xFE);
    }

    static object Value(BinaryReader r)
    {
        byte type = r.ReadByte();
        if (type == 0xE7)
        {
            r.ReadBytes(7);
            int length = r.ReadUInt16();
            return length == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(r.ReadBytes(length));
        }
        r.ReadByte();
        int size = r.ReadByte();
        if (size == 0)
            return DBNull.Value;
        if (type == 0x6E)
            return (decimal)((long)r.ReadInt32() << 32 | r.ReadUInt32()) / 10000m;
        return size switch { 2 => r.ReadInt16(), 4 => r.ReadInt32(), _ => (object)r.ReadInt64() };
    }

    static void Answer(NpgsqlConnection db, BinaryWriter w, string sql, List<NpgsqlParameter> parameters, byte doneToken)
    {
        try
        {
            Run(db, sql, parameters, w, doneToken);
        }
        catch (NpgsqlException e)
        {
            w.BaseStream.SetLength(0);
            var text = Encoding.Unicode.GetBytes(e.Message);
            w.Write((byte)0xAA);
            w.Write((short)(4 + 1 + 1 + 2 + text.Length + 1 + 1 + 4));
            // Every PostgreSQL error is reported as number 50000, state 1, class 16, carrying the
            // PostgreSQL message, where SQL Server would give its own error number. Any result
            // rows already written are dropped first.
            w.Write(50000);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((short)e.Message.Length);
            w.Write(text);
            w.Write((short)0);
            w.Write(0);
            Done(w, doneToken, 0x02, 0, 0);
        }
    }

    public static void Run(NpgsqlConnection db, string sql, List<NpgsqlParameter> parameters, BinaryWriter? w, byte doneToken)
    {
        var procedure = Regex.Match(sql, @"\bCREATE\s+PROC(EDURE)?\s+\[?(\w+)\]?.*?\bAS\b(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        if (procedure.Success)
        {
            sql = "INSERT INTO sqlserver_procedures VALUES (@name, @body) ON CONFLICT (name) DO UPDATE SET body = excluded.body";
            parameters = [new("name", procedure.Groups[2].Value.ToLowerInvariant()), new("body", procedure.Groups[3].Value)];
        }
        else
        {
            sql = Regex.Replace(sql, @"\[([^\]]*)\]", m => "\"" + m.Groups[1].Value.ToLowerInvariant() + "\"");
            if (Regex.IsMatch(sql, @"\bCREATE\s+TABLE\b", RegexOptions.IgnoreCase))
                foreach (var (type, pg) in new[] { (@"\bint\s+identity(\s*\(\s*\d+\s*,\s*\d+\s*\))?", "serial"),
                    (@"\bnvarchar\s*\(\s*max\s*\)", "text"), (@"\bnvarchar\b", "varchar"), (@"\bmoney\b", "numeric(19,4)"), (@"\bbit\b", "smallint") })
                    sql = Regex.Replace(sql, type, pg, RegexOptions.IgnoreCase);
        }
        using var cmd = new NpgsqlCommand(sql, db);
        cmd.Parameters.AddRange(parameters.ToArray());
        using var reader = cmd.ExecuteReader();
        do
        {
            if (reader.FieldCount == 0 || w == null)
                continue;
            w.Write((byte)0x81);
            w.Write((short)reader.FieldCount);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                w.Write(0);
                w.Write((short)1);
                var size = Size(reader.GetFieldType(i));
                if (size == 0)
                {
                    w.Write((byte)0xE7);
                    w.Write((short)8000);
                    w.Write(Collation);
                }
                else
                    w.Write(new byte[] { reader.GetFieldType(i) == typeof(decimal) ? (byte)0x6E : (byte)0x26, size });
                BVarChar(w, reader.GetName(i));
            }
            long rows = 0;
            for (; reader.Read(); rows++)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    var value = reader.GetValue(i);
                    var size = Size(reader.GetFieldType(i));
                    if (value is DBNull)
                        w.Write(size == 0 ? new byte[] { 0xFF, 0xFF } : new byte[] { 0 });
                    else if (size == 0)
                    {
                        var text = Encoding.Unicode.GetBytes(value.ToString()!);
                        w.Write((ushort)text.Length);
                        w.Write(text);
                    }
                    else
                    {
                        w.Write(size);
                        // Every decimal column goes out as money whatever its PostgreSQL
                        // precision, unlike SQL Server, which would send numeric as decimal.
                        // Values are scaled by 10000 and rounded, so 12.5 becomes 125000, written
                        // as the high then the low 32 bits. Places past the fourth are lost.
                        long number = value is decimal money ? (long)Math.Round(money * 10000m) : Convert.ToInt64(value);
                        if (value is decimal)
                            w.Write((int)(number >> 32));
                        w.Write(BitConverter.GetBytes(number), 0, value is decimal ? 4 : size);
                    }
                }
            }
            Done(w, doneToken, 0x11, 0xC1, rows);
        } while (reader.NextResult());
        if (w != null)
            Done(w, doneToken, reader.RecordsAffected >= 0 ? 0x10 : 0, 0, Math.Max(0, reader.RecordsAffected));
    }

    static byte Size(Type type) =>
        type == typeof(short) ? (byte)2 : type == typeof(int) ? (byte)4 : type == typeof(long) || type == typeof(decimal) ? (byte)8 : (byte)0;

    static void Done(BinaryWriter w, byte token, int status, int command, long rows)
    {
        w.Write(token);
        w.Write((short)status);
        w.Write((short)command);
        w.Write(rows);
    }

    static void BVarChar(BinaryWriter w, string text)
    {
        w.Write((byte)text.Length);
        w.Write(Encoding.Unicode.GetBytes(text));
    }
}
