// Stand-in for SQL Server, so that the BlackBox sub-site runs where none is: it listens on 127.0.0.1 at the port
// given first on its command line, answers System.Data.SqlClient over as much TDS as that client needs, and runs
// each batch on an in-memory SQLite database through Mono.Data.Sqlite. The T-SQL script files named after the port
// run at start. Of T-SQL it carries statements with no ';' between them, IF condition statement ELSE statement,
// and 0x... binary literals; a statement that SQLite rejects comes back as an error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

class SqlServer
{
    static readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");
    static readonly string[] StatementStarts = { "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "DROP", "IF", "ELSE" };

    static void Main(string[] args)
    {
        db.Open();
        for (int i = 1; i < args.Length; i++)
        {
            string error = Run(File.ReadAllText(args[i]), new BinaryWriter(Stream.Null));
            if (error != null)
            {
                Console.Error.WriteLine(args[i] + ": " + error);
                Environment.Exit(1);
            }
        }
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)).Start();
        }
    }

    static void Serve(TcpClient client)
    {
        using (NetworkStream stream = client.GetStream())
        {
            try
            {
                while (true)
                {
                    int type;
                    byte[] message = Read(stream, out type);
                    var reply = new MemoryStream();
                    var w = new BinaryWriter(reply, Encoding.Unicode);
                    // Only prelogin, login and SQL batch messages are answered here. Any other
                    // type gets an empty reply, such as the RPC request that SqlClient sends for a
                    // command with parameters; SQL Server would run that request.
                    if (type == 0x12)
                        Prelogin(w);
                    else if (type == 0x10)
                        LoginAck(w);
                    else if (type == 0x01)
                        Batch(message, w);
                    Send(stream, reply.ToArray());
                }
            }
            catch (IOException)
            {
            }
        }
    }

    // A message: packets of an 8-byte header (type, status, length big-endian, ...) until status bit 0 is set.
    static byte[] Read(Stream stream, out int type)
    {
        var message = new MemoryStream();
        byte[] header;
        do
        {
            header = Fill(stream, 8);
            type = header[0];
            byte[] body = Fill(stream, (header[2] << 8 | header[3]) - 8);
            message.Write(body, 0, body.Length);
        } while ((header[1] & 1) == 0);
        return message.ToArray();
    }

    static byte[] Fill(Stream stream, int count)
    {
        var buffer = new byte[count];
        for (int got = 0, n; got < count; got += n)
            if ((n = stream.Read(buffer, got, count - got)) == 0)
                throw new EndOfStreamException();
        return buffer;
    }

    static void Send(Stream stream, byte[] data)
    {
        int offset = 0;
        do
        {
            int n = Math.Min(4000, data.Length - offset);
            int last = offset + n == data.Length ? 1 : 0;
            stream.Write(new byte[] { 4, (byte)last, (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, 1, 0 }, 0, 8);
            stream.Write(data, offset, n);
            offset += n;
        } while (offset < data.Length);
    }

    // Options VERSION, ENCRYPTION (2: not supported), INSTOPT, THREADID and MARS, each as token, offset, length.
    static void Prelogin(BinaryWriter w)
    {
        byte[][] options = { new byte[] { 9, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            w.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
            offset += options[i].Length;
        }
        w.Write((byte)0xFF);
        foreach (byte[] option in options)
            w.Write(option);
    }

    /// <summary>
    /// Every login succeeds here, whatever user name and password the client sends, unlike SQL
    /// Server, which checks them.
    /// </summary>
    static void LoginAck(BinaryWriter w)
    {
        string program = "SqlServer stand-in";
        w.Write((byte)0xAD);
        w.Write((short)(10 + program.Length * 2));
        w.Write(new byte[] { 1, 0x74, 0, 0, 4 });
        Name(w, program);
        w.Write(new byte[] { 9, 0, 0, 0 });
        Done(w, 0, 0);
    }

    static void Batch(byte[] message, BinaryWriter w)
    {
        int headers = BitConverter.ToInt32(message, 0);
        string error;
        // Every connection shares this one in-memory SQLite database, and batches run one at a
        // time under this lock.
        lock (db)
            error = Run(Encoding.Unicode.GetString(message, headers, message.Length - headers), w);
        if (error == null)
        {
            Done(w, 0, 0);
            return;
        }
        // Every failure comes back here with the same fixed error number, whatever went wrong,
        // while SQL Server gives each kind of error its own number.
        w.Write((byte)0xAA);
        w.Write((short)(14 + error.Length * 2));
        w.Write(50000);
        w.Write(new byte[] { 1, 16 });
        w.Write((short)error.Length);
        w.Write(Encoding.Unicode.GetBytes(error));
        w.Write(new byte[] { 0, 0 });
        w.Write(1);
        Done(w, 2, 0);
    }

    static void Done(BinaryWriter w, int status, long count)
    {
        w.Write((byte)0xFD);
        w.Write((short)status);
        w.Write((short)0);
        w.Write(count);
    }

    static void Name(BinaryWriter w, string name)
    {
        w.Write((byte)name.Length);
        w.Write(Encoding.Unicode.GetBytes(name));
    }

    // Runs a batch, writing each statement's result set or row count; gives the error message of the statement that failed.
    static string Run(string sql, BinaryWriter w)
    {
        List<string> statements = Split(sql);
        try
        {
            for (int i = 0; i < statements.Count; i++)
            {
                string statement = statements[i];
                if (statement.StartsWith("IF", StringComparison.OrdinalIgnoreCase))
                {
                    bool hasElse = i + 2 < statements.Count && statements[i + 2].Equals("ELSE", StringComparison.OrdinalIgnoreCase);
                    var condition = new SqliteCommand("select case when " + statement.Substring(2) + " then 1 else 0 end", db);
                    statement = Convert.ToInt64(condition.ExecuteScalar()) == 1 ? statements[i + 1] : hasElse ? statements[i + 3] : null;
                    i += hasElse ? 3 : 1;
                    if (statement == null)
                        continue;
                }
                Execute(statement, w);
            }
            return null;
        }
        catch (Exception e)
        {
            return e.Message;
        }
    }

    // T-SQL needs no ';' between statements: a new one starts at one of StatementStarts outside parentheses.
    static List<string> Split(string sql)
    {
        var statements = new List<string>();
        var current = new StringBuilder();
        int depth = 0;
        foreach (Match m in Regex.Matches(sql + ";", @"'(?:[^']|'')*'|--[^\n]*|0x([0-9a-fA-F]+)|\w+|\s+|."))
        {
            string token = m.Groups[1].Success ? "X'" + m.Groups[1].Value + "'" : m.Value;
            depth += token == "(" ? 1 : token == ")" ? -1 : 0;
            if (depth == 0 && (token == ";" || Array.IndexOf(StatementStarts, token.ToUpperInvariant()) >= 0))
            {
                if (current.ToString().Trim() != "")
                    statements.Add(current.ToString().Trim());
                current.Clear();
            }
            if (token != ";" && !token.StartsWith("--"))
                current.Append(token);
        }
        return statements;
    }

    // A result set comes back as NVARCHAR columns, or VARBINARY(max) where a value is a blob; else the row count.
    static void Execute(string statement, BinaryWriter w)
    {
        using (SqliteDataReader reader = new SqliteCommand(statement, db).ExecuteReader())
        {
            int n = reader.FieldCount;
            var rows = new List<object[]>();
            var binary = new bool[n];
            while (reader.Read())
            {
                var row = new object[n];
                reader.GetValues(row);
                rows.Add(row);
                for (int c = 0; c < n; c++)
                    binary[c] |= row[c] is byte[];
            }
            if (n == 0)
            {
                reader.Close();
                Done(w, 0x11, reader.RecordsAffected);
                return;
            }
            // Columns are described only as text or binary, whatever their SQLite type. Numbers
            // and dates therefore reach SqlClient as strings, unlike SQL Server, which sends each
            // column's own type.
            w.Write((byte)0x81);
            w.Write((short)n);
            for (int c = 0; c < n; c++)
            {
                w.Write(0);
                w.Write((short)1);
                if (binary[c])
                    w.Write(new byte[] { 0xA5, 0xFF, 0xFF });
                else
                    w.Write(new byte[] { 0xE7, 0x40, 0x1F, 9, 4, 0xD0, 0, 0x34 });
                Name(w, reader.GetName(c));
            }
            foreach (object[] row in rows)
            {
                w.Write((byte)0xD1);
                for (int c = 0; c < n; c++)
                {
                    if (row[c] is DBNull)
                    {
                        if (binary[c])
                            w.Write(-1L);
                        else
                            w.Write((short)-1);
                    }
                    else if (binary[c])
                    {
                        var bytes = (byte[])row[c];
                        w.Write((long)bytes.Length);
                        if (bytes.Length > 0)
                        {
                            w.Write(bytes.Length);
                            w.Write(bytes);
                        }
                        w.Write(0);
                    }
                    else
                    {
                        byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(row[c], CultureInfo.InvariantCulture));
                        w.Write((short)text.Length);
                        w.Write(text);
                    }
                }
            }
            Done(w, 0x11, rows.Count);
        }
    }
}
