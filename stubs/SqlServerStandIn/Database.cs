// SQL Server 替身（stand-in）的数据部分：把 SqlClient 发来的 T-SQL 改写后交给内存中的 SQLite，
// 并以几张自带的种子表给出 WMS 存储过程的简单行为。仅供开发和测试使用，不是 WMS 数据库。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class ResultSet
    {
        public string[] Columns;
        public List<string[]> Rows = new List<string[]>();
    }

    public class Result
    {
        public List<ResultSet> ResultSets = new List<ResultSet>();
        public int RowsAffected = -1;
    }

    public class Database
    {
        // 替身自带的表和种子数据（托盘明细、库位、任务、电视消息）
        const string Seed = @"
CREATE TABLE WMS_PalletSN (palletNo TEXT, SN TEXT, PartNumber TEXT, Qty TEXT, BN TEXT);
INSERT INTO WMS_PalletSN VALUES ('P0001','SN0001','PN-100','10','BN2026A'), ('P0001','SN0002','PN-100','5','BN2026A'), ('P0002','SN0003','PN-200','1','BN2026B');
CREATE TABLE WMS_Location (loc TEXT, taskNo TEXT);
INSERT INTO WMS_Location VALUES ('A-01-01', NULL), ('A-01-02', NULL), ('A-01-03', NULL);
CREATE TABLE WMS_Task (taskNo TEXT, palletNo TEXT, lineId TEXT, locationFrom TEXT, stationType TEXT, state TEXT);
CREATE TABLE WMS_TVMessage (stnNo TEXT, palletNo TEXT, type TEXT, errMsg TEXT, define1 TEXT, createtime TEXT);";

        /// <summary>
        /// Data exists only in memory and is rebuilt from the schema and seed rows at each start,
        /// unlike SQL Server, which keeps it on disk.
        /// </summary>
        readonly SqliteConnection conn = new SqliteConnection("Data Source=:memory:");

        public Database(string schema)
        {
            conn.Open();
            // Here GETDATE returns a text timestamp, unlike SQL Server's GETDATE, which returns a
            // datetime value.
            conn.CreateFunction("GETDATE", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            Run(Translate(schema) + Seed, null);
        }

        // T-SQL 改写为 SQLite：去掉 dbo 前缀和 (MAX)，convert(datetime,'文本',20) 取其文本
        static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"(\[dbo\]|\bdbo)\.", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\(\s*MAX\s*\)", "", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"convert\s*\(\s*datetime\s*,\s*('(?:[^']|'')*')\s*,\s*20\s*\)", "$1", RegexOptions.IgnoreCase);
        }

        public Result ExecuteBatch(string sql)
        {
            // EXEC 存储过程 '参数1','参数2'
            Match exec = Regex.Match(Translate(sql), @"^\s*EXEC\s+\[?(\w+)\]?(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (exec.Success)
            {
                // Only quoted arguments are taken, by position and without names, whereas SQL
                // Server also accepts unquoted literals and @name = value arguments.
                var args = Regex.Matches(exec.Groups[2].Value, @"'((?:[^']|'')*)'")
                    .Select(m => new Parameter { Value = m.Groups[1].Value.Replace("''", "'") }).ToList();
                return CallProcedure(exec.Groups[1].Value, args);
            }
            return Run(Translate(sql), null);
        }

        public Result ExecuteSql(string sql, List<Parameter> parameters)
        {
            return Run(Translate(sql), parameters);
        }

        Result Run(string sql, IEnumerable<Parameter> parameters)
        {
            // One lock on the shared connection makes every statement run one at a time, unlike
            // SQL Server's concurrent sessions.
            lock (conn)
            {
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    foreach (Parameter p in parameters ?? Enumerable.Empty<Parameter>())
                    {
                        object value = p.Value is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss.fff") : p.Value;
                        cmd.Parameters.AddWithValue(p.Name, value ?? DBNull.Value);
                    }
                    var result = new Result();
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount == 0) continue;
                            var rs = new ResultSet { Columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray() };
                            while (reader.Read())
                            {
                                rs.Rows.Add(Enumerable.Range(0, reader.FieldCount)
                                    .Select(i => reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture)).ToArray());
                            }
                            result.ResultSets.Add(rs);
                        } while (reader.NextResult());
                        result.RowsAffected = reader.RecordsAffected;
                    }
                    return result;
                }
            }
        }

        Result Exec(string sql, params (string, string)[] args)
        {
            return Run(sql, args.Select(a => new Parameter { Name = a.Item1, Value = a.Item2 }));
        }

        // WMS 存储过程的替身行为：按名称取输入参数，写回 @P_ReturnValue 和 @P_ReturnMSG
        public Result CallProcedure(string name, List<Parameter> parameters)
        {
            Func<string, string> arg = n => (string)parameters.FirstOrDefault(p => p.Name == n)?.Value;
            string returnValue = "0", returnMsg = "";
            Result result = new Result();
            lock (conn)
            {
                // Procedures are fixed C# cases over the seed tables, whereas SQL Server runs the
                // procedure bodies that are stored in the database.
                switch (name)
                {
                    case "Proc_QueryPalletInfo":
                        result = Exec("SELECT SN, PartNumber, Qty, BN FROM WMS_PalletSN WHERE palletNo = @p", ("@p", arg("@P_palletNo")));
                        if (result.ResultSets[0].Rows.Count == 0)
                        {
                            result = new Result();
                            returnValue = "1";
                            returnMsg = "托盘" + arg("@P_palletNo") + "不存在";
                        }
                        break;
                    case "Proc_QueryStockInTaskNo":
                        string pallet = arg("@P_palletNo");
                        string taskNo = "T" + (Count("SELECT COUNT(*) FROM WMS_Task", null) + 1).ToString("D6");
                        string lineId = (Count("SELECT COUNT(*) FROM WMS_Task WHERE palletNo = @p", pallet) + 1).ToString();
                        Exec("INSERT INTO WMS_Task VALUES (@t, @p, @l, @f, @s, 'create')",
                            ("@t", taskNo), ("@p", pallet), ("@l", lineId), ("@f", arg("@P_locationFrom")), ("@s", arg("@P_stationType")));
                        Exec("INSERT INTO CMD_AgvTask (taskcode, reqcode, status) VALUES (@t, @t, 'create')", ("@t", taskNo));
                        result.ResultSets.Add(new ResultSet { Columns = new[] { "taskNo", "lineId" }, Rows = { new[] { taskNo, lineId } } });
                        break;
                    case "Proc_GetStockInLoc":
                        string task = arg("@P_taskNo");
                        if (Count("SELECT COUNT(*) FROM WMS_Task WHERE taskNo = @p", task) == 0)
                        {
                            returnValue = "1";
                            returnMsg = "任务" + task + "不存在";
                            break;
                        }
                        Exec("UPDATE WMS_Location SET taskNo = @t WHERE rowid = (SELECT rowid FROM WMS_Location WHERE taskNo IS NULL ORDER BY loc LIMIT 1) AND NOT EXISTS (SELECT 1 FROM WMS_Location WHERE taskNo = @t)", ("@t", task));
                        result = Exec("SELECT loc AS Loc FROM WMS_Location WHERE taskNo = @t", ("@t", task));
                        if (result.ResultSets[0].Rows.Count == 0)
                        {
                            returnValue = "1";
                            returnMsg = "没有空闲库位";
                        }
                        break;
                    case "Proc_TaskStatesUpdate":
                    case "Proc_AGVStatesUpdate":
                        string state = arg("@P_state") ?? arg("@P_status");
                        if (Exec("UPDATE CMD_AgvTask SET status = @s WHERE taskcode = @t", ("@s", state), ("@t", arg("@P_taskNo"))).RowsAffected == 0)
                        {
                            returnValue = "1";
                            returnMsg = "任务" + arg("@P_taskNo") + "不存在";
                        }
                        break;
                    case "Proc_WS_ASRS_TV":
                        Exec("INSERT INTO WMS_TVMessage VALUES (@s, @p, @t, @e, @d, GETDATE())",
                            ("@s", arg("@stnNo")), ("@p", arg("@palletNo")), ("@t", arg("@type")), ("@e", arg("@errMsg")), ("@d", arg("@P_define1")));
                        break;
                    case "Proc_CompleteTaskProcess":
                        // EXEC 批处理传位置参数：任务号[, method]
                        result = Exec("UPDATE WMS_Task SET state = 'complete' WHERE taskNo = @t", ("@t", (string)parameters[0].Value));
                        break;
                    default:
                        throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
                }
            }
            foreach (Parameter p in parameters.Where(p => p.Output))
            {
                p.Value = p.Name == "@P_ReturnValue" ? returnValue : p.Name == "@P_ReturnMSG" ? returnMsg : p.Value;
            }
            return result;
        }

        int Count(string sql, string p)
        {
            return int.Parse(Exec(sql, ("@p", p)).ResultSets[0].Rows[0][0]);
        }
    }
}
