// SQL Server 替身（stand-in）：本机无法运行 Microsoft SQL Server，此程序在 127.0.0.1 上监听，
// 讲 System.Data.SqlClient 用到的那部分 TDS 协议（见 shared/tds-notes.md），把 SQL 交给 SQLite 执行。
// 仅供开发和测试使用，不是 WMS 数据库。用法：SqlServerStandIn <schema.sql> <端口>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public class Program
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public static void Main(string[] args)
        {
            var db = new Database(File.ReadAllText(args[0]));
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[1]));
            listener.Start();
            Console.WriteLine("SQL Server 替身监听 127.0.0.1:" + args[1]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, db)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client, Database db)
        {
            using (client)
            {
                Stream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        byte type;
                        byte[] payload = ReadMessage(stream, out type);
                        if (payload == null) return;
                        var w = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                        switch (type)
                        {
                            case 0x12: WritePreLogin(w); break;
                            // Any login is accepted without reading or checking its credentials,
                            // unlike SQL Server, which authenticates the login before
                            // acknowledging it.
                            case 0x10: WriteLoginAck(w); break;
                            case 0x01: SqlBatch(w, payload, db); break;
                            case 0x03: Rpc(w, payload, db); break;
                            default: WriteDone(w, 0xFD, 0, 0); break;
                        }
                        Send(stream, ((MemoryStream)w.BaseStream).ToArray());
                    }
                }
                catch (IOException) { }
            }
        }

        static byte[] ReadMessage(Stream s, out byte type)
        {
            var message = new MemoryStream();
            type = 0;
            byte[] header = new byte[8];
            do
            {
                if (!ReadFull(s, header, 8)) return null;
                type = header[0];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFull(s, body, body.Length)) return null;
                message.Write(body, 0, body.Length);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        static bool ReadFull(Stream s, byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
            {
                n = s.Read(buffer, read, count - read);
                if (n == 0) return false;
            }
            return true;
        }

        static void Send(Stream s, byte[] payload)
        {
            byte packetId = 1;
            int offset = 0;
            do
            {
                int size = Math.Min(4096 - 8, payload.Length - offset);
                bool last = offset + size == payload.Length;
                int length = size + 8;
                s.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)(length >> 8), (byte)length, 0, 0, packetId++, 0 }, 0, 8);
                s.Write(payload, offset, size);
                offset += size;
            } while (offset < payload.Length);
        }

        static void WritePreLogin(BinaryWriter w)
        {
            // 选项表：VERSION、ENCRYPTION（不支持）、INSTOPT、THREADID、MARS
            byte[][] options = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
                offset += options[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (byte[] option in options) w.Write(option);
        }

        static void WriteLoginAck(BinaryWriter w)
        {
            // The session always reports database WMS whatever the login asked for, unlike SQL
            // Server, which switches to the requested database.
            WriteEnvChange(w, 1, "WMS", "master");
            w.Write((byte)0xE3); w.Write((ushort)8); w.Write((byte)7); w.Write((byte)5); w.Write(Collation); w.Write((byte)0);
            WriteEnvChange(w, 4, "4096", "4096");
            string name = "SQL Server stand-in";
            w.Write((byte)0xAD); w.Write((ushort)(1 + 4 + 1 + name.Length * 2 + 4));
            w.Write((byte)1); w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            WriteBVarchar(w, name);
            w.Write(new byte[] { 16, 0, 0, 0 });
            WriteDone(w, 0xFD, 0, 0);
        }

        static void WriteEnvChange(BinaryWriter w, byte type, string newValue, string oldValue)
        {
            w.Write((byte)0xE3); w.Write((ushort)(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2)); w.Write(type);
            WriteBVarchar(w, newValue);
            WriteBVarchar(w, oldValue);
        }

        static void WriteBVarchar(BinaryWriter w, string s)
        {
            w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s));
        }

        static void WriteDone(BinaryWriter w, byte token, ushort status, long rows)
        {
            w.Write(token); w.Write(status); w.Write((ushort)0); w.Write(rows);
        }

        static void WriteError(BinaryWriter w, string message)
        {
            string server = "standin";
            w.Write((byte)0xAA); w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            // Every failure carries the same fixed error number and severity, unlike SQL Server,
            // which reports the number and severity of the actual error.
            w.Write(50000); w.Write((byte)1); w.Write((byte)16);
            w.Write((ushort)message.Length); w.Write(Encoding.Unicode.GetBytes(message));
            WriteBVarchar(w, server);
            WriteBVarchar(w, "");
            w.Write(1);
            WriteDone(w, 0xFD, 0x02, 0);
        }

        static void WriteString(BinaryWriter w, string value)
        {
            if (value == null) { w.Write((ushort)0xFFFF); return; }
            byte[] bytes = Encoding.Unicode.GetBytes(value);
            w.Write((ushort)bytes.Length); w.Write(bytes);
        }

        static void WriteNVarcharType(BinaryWriter w)
        {
            w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(Collation);
        }

        // 结果集：每列都以 NVARCHAR 发送
        static void WriteResultSet(BinaryWriter w, ResultSet rs)
        {
            w.Write((byte)0x81); w.Write((ushort)rs.Columns.Length);
            foreach (string column in rs.Columns)
            {
                // Column types from the query are dropped, so numbers and dates reach the client
                // as strings, unlike SQL Server, which sends each column's own type.
                w.Write(0); w.Write((ushort)0x0009);
                WriteNVarcharType(w);
                WriteBVarchar(w, column);
            }
            foreach (string[] row in rs.Rows)
            {
                w.Write((byte)0xD1);
                foreach (string value in row) WriteString(w, value);
            }
        }

        static void SqlBatch(BinaryWriter w, byte[] payload, Database db)
        {
            int headers = BitConverter.ToInt32(payload, 0);
            string sql = Encoding.Unicode.GetString(payload, headers, payload.Length - headers);
            try
            {
                Result result = db.ExecuteBatch(sql);
                foreach (ResultSet rs in result.ResultSets)
                {
                    WriteResultSet(w, rs);
                    WriteDone(w, 0xFD, 0x11, rs.Rows.Count);
                }
                WriteDone(w, 0xFD, (ushort)(result.RowsAffected >= 0 ? 0x10 : 0), Math.Max(result.RowsAffected, 0));
            }
            catch (Exception ex)
            {
                WriteError(w, ex.Message);
            }
        }

        static void Rpc(BinaryWriter w, byte[] payload, Database db)
        {
            var r = new BinaryReader(new MemoryStream(payload), Encoding.Unicode);
            r.BaseStream.Position = r.ReadInt32();
            ushort nameLength = r.ReadUInt16();
            string proc = nameLength == 0xFFFF ? "#" + r.ReadUInt16() : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
            r.ReadUInt16();
            var parameters = new List<Parameter>();
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                var p = new Parameter { Name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2)) };
                p.Output = (r.ReadByte() & 0x01) != 0;
                p.Value = ReadValue(r);
                parameters.Add(p);
            }
            try
            {
                Result result;
                // Of the numbered system procedures, only sp_executesql is handled; any other
                // arrives as "#n" and fails as an unknown procedure.
                if (proc == "#10")
                {
                    // sp_executesql：第1个参数是语句，第2个是参数声明，其后是命名参数
                    result = db.ExecuteSql((string)parameters[0].Value, parameters.GetRange(2, parameters.Count - 2));
                }
                else
                {
                    result = db.CallProcedure(proc, parameters);
                }
                foreach (ResultSet rs in result.ResultSets)
                {
                    WriteResultSet(w, rs);
                    WriteDone(w, 0xFF, 0x11, rs.Rows.Count);
                }
                if (result.RowsAffected >= 0) WriteDone(w, 0xFF, 0x10, result.RowsAffected);
                w.Write((byte)0x79); w.Write(0);
                for (int i = 0; i < parameters.Count; i++)
                {
                    Parameter p = parameters[i];
                    if (!p.Output) continue;
                    w.Write((byte)0xAC); w.Write((ushort)i);
                    WriteBVarchar(w, p.Name);
                    w.Write((byte)0x01); w.Write(0); w.Write((ushort)0x0009);
                    WriteNVarcharType(w);
                    WriteString(w, p.Value == null ? null : Convert.ToString(p.Value));
                }
                WriteDone(w, 0xFE, 0, 0);
            }
            catch (Exception ex)
            {
                WriteError(w, ex.Message);
            }
        }

        static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            if (type == 0xE7)
            {
                ushort maxLength = r.ReadUInt16();
                r.ReadBytes(5);
                if (maxLength != 0xFFFF)
                {
                    ushort length = r.ReadUInt16();
                    return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
                }
                // nvarchar(max)：PLP 分块
                if (r.ReadUInt64() == ulong.MaxValue) return null;
                var bytes = new MemoryStream();
                for (int chunk; (chunk = r.ReadInt32()) != 0;) bytes.Write(r.ReadBytes(chunk));
                return Encoding.Unicode.GetString(bytes.ToArray());
            }
            if (type == 0x6F)
            {
                r.ReadByte();
                if (r.ReadByte() == 0) return null;
                int days = r.ReadInt32();
                long ticks = r.ReadUInt32();
                return new DateTime(1900, 1, 1).AddDays(days).AddTicks(ticks * TimeSpan.TicksPerSecond / 300);
            }
            // Only the two parameter encodings above are decoded and any other throws
            // NotSupportedException, whereas SQL Server accepts every parameter type it defines.
            throw new NotSupportedException("SQL Server 替身不支持的参数类型 0x" + type.ToString("X2"));
        }
    }

    public class Parameter
    {
        public string Name;
        public bool Output;
        public object Value;
    }
}
