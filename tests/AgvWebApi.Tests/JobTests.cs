/*
 * Drives the running program over HTTP and checks each endpoint's JSON reply, then reads the
 * database through ProgramFixture.Query to confirm what the endpoint wrote. All tests in the class
 * share one fixture, so the server and its database live across tests and rows written by one test
 * remain for the next. That is why log counts are compared as a before/after delta or as a lower
 * bound, not as exact totals. AssertFailsWithout hides a table for one call to force an endpoint's
 * database step to fail. Callback tests first create a task through QueryStockInTaskNo so they
 * work on a task number nobody else touches.
 */
using Newtonsoft.Json.Linq;
using System.IO;
using System.Net.Http;
using Xunit;

namespace AgvWebApi.Tests
{
    /// <summary>
    /// 各接口的端到端测试：向启动的程序发送真实请求，再通过 SqlClient 读回写入的数据
    /// </summary>
    public class JobTests : IClassFixture<ProgramFixture>
    {
        /// <summary>
        /// xUnit builds this fixture once for the class and hands the same instance to every test.
        /// </summary>
        readonly ProgramFixture program;

        public JobTests(ProgramFixture program)
        {
            this.program = program;
        }

        JObject Post(string url, string json)
        {
            // The reply body is parsed whatever the HTTP status, so a non-JSON reply makes
            // JObject.Parse throw and fails the test.
            return JObject.Parse(program.PostJson(url, json));
        }

        string Scalar(string sql)
        {
            // Takes the first column of the first row; an empty result throws from the list
            // indexer, so callers only query rows they expect to exist. ToString turns a numeric
            // column such as 2 into "2" for string comparison.
            return program.Query(sql)[0][0].ToString();
        }

        // 每次调用（含校验失败）都写 BASE_INTERFACELOG
        int InterfaceLogCount(string method, string typeId)
        {
            // COUNT(*) always yields one row, so Scalar has a cell to read; callers pass a method
            // name with its fixed type id, e.g. QueryPalletInfo with 21.
            return int.Parse(Scalar("SELECT COUNT(*) FROM dbo.BASE_INTERFACELOG WHERE METHODNAME = '" + method + "' AND TYPEID = '" + typeId + "'"));
        }

        // 存储过程出错时（此处把它要用的表暂时改名，替身数据库为 SQLite 语法），接口须返回失败和原因
        void AssertFailsWithout(string table, string url, string json)
        {
            program.Query("ALTER TABLE " + table + " RENAME TO " + table + "_x");
            try
            {
                JObject failed = Post(url, json);
                Assert.False((bool)failed["success"]);
                Assert.Contains(table, (string)failed["errMsg"]);
            }
            finally
            {
                // Restored in finally so an assertion failure above does not leave the table
                // missing for later tests that use it.
                program.Query("ALTER TABLE " + table + "_x RENAME TO " + table);
            }
        }

        string NewTask(string palletNo)
        {
            // Returns only the task number; each call creates a new task, so status changes in one
            // test do not affect another.
            return (string)Post("WMSWCS/QueryStockInTaskNo", "{palletNo:'" + palletNo + "',locationFrom:'L1',stationType:'S1'}")["taskNo"];
        }

        [Fact]
        public void Pages_render()
        {
            // The home, Agv and WMSWCS index pages each render their own heading.
            Assert.Contains("<h2>AgvWebApi</h2>", program.Http.GetStringAsync("").Result);
            Assert.Contains("<h2>Agv</h2>", program.Http.GetStringAsync("Agv/Index").Result);
            Assert.Contains("<h2>WMSWCS</h2>", program.Http.GetStringAsync("WMSWCS/Index").Result);
        }

        [Fact]
        public void Values_api_answers()
        {
            // The values API returns fixed data; the writes below are checked only for a success
            // status.
            Assert.Equal("[\"value1\",\"value2\"]", program.Http.GetStringAsync("api/values").Result);
            Assert.Equal("\"value\"", program.Http.GetStringAsync("api/values/5").Result);
            var body = new StringContent("\"x\"", System.Text.Encoding.UTF8, "application/json");
            Assert.True(program.Http.PostAsync("api/values", body).Result.IsSuccessStatusCode);
            Assert.True(program.Http.PutAsync("api/values/5", body).Result.IsSuccessStatusCode);
            Assert.True(program.Http.DeleteAsync("api/values/5").Result.IsSuccessStatusCode);
        }

        [Fact]
        public void QueryPalletInfo_answers_the_pallets_rows()
        {
            int logs = InterfaceLogCount("QueryPalletInfo", "21");

            JObject found = Post("WMSWCS/QueryPalletInfo", "{palletNo:'P0001',type:'1',locationFrom:'L1'}");
            Assert.True((bool)found["success"]);
            // P0001 has two pallet rows; only the first row's fields are checked.
            Assert.Equal(2, ((JArray)found["data"]).Count);
            Assert.Equal("SN0001", (string)found["data"][0]["SN"]);
            Assert.Equal("PN-100", (string)found["data"][0]["PartNumber"]);
            Assert.Equal(10m, (decimal)found["data"][0]["Qty"]);
            Assert.Equal("BN2026A", (string)found["data"][0]["BN"]);

            JObject empty = Post("WMSWCS/QueryPalletInfo", "{palletNo:'',type:'1',locationFrom:'L1'}");
            Assert.False((bool)empty["success"]);
            Assert.Contains("palletNo不能为空", (string)empty["errMsg"]);

            JObject unknown = Post("WMSWCS/QueryPalletInfo", "{palletNo:'P9999',type:'1',locationFrom:'L1'}");
            Assert.False((bool)unknown["success"]);
            Assert.Contains("P9999", (string)unknown["errMsg"]);

            // 3 = found + empty + unknown; the AssertFailsWithout call comes after and is not
            // counted.
            Assert.Equal(logs + 3, InterfaceLogCount("QueryPalletInfo", "21"));
            AssertFailsWithout("WMS_PalletSN", "WMSWCS/QueryPalletInfo", "{palletNo:'P0001',type:'1',locationFrom:'L1'}");
            // log4net 的 INFO 日志写入 Web.config 指定的文件
            Assert.Contains("查询托盘信息开始", File.ReadAllText(Path.Combine(program.Root, "src/Log/info.log")));
        }

        [Fact]
        public void Stock_in_task_gets_a_location_and_its_states()
        {
            JObject created = Post("WMSWCS/QueryStockInTaskNo", "{palletNo:'P0002',locationFrom:'L1',stationType:'S1'}");
            Assert.True((bool)created["success"]);
            string taskNo = (string)created["taskNo"];
            Assert.False(string.IsNullOrEmpty((string)created["lineId"]));
            // A body without locationFrom is rejected before any task is made, and the message
            // names the missing field.
            Assert.Contains("locationFrom不能为空", (string)Post("WMSWCS/QueryStockInTaskNo", "{palletNo:'P0002'}")["errMsg"]);
            AssertFailsWithout("WMS_Task", "WMSWCS/QueryStockInTaskNo", "{palletNo:'P0002',locationFrom:'L1',stationType:'S1'}");

            // lineId from the created task is passed back, and the allocated location starts with
            // A-.
            JObject loc = Post("WMSWCS/GetStockInLoc", "{taskNo:'" + taskNo + "',palletNo:'P0002',lineId:'" + created["lineId"] + "'}");
            Assert.True((bool)loc["success"]);
            Assert.StartsWith("A-", (string)loc["loc"]);
            Assert.False((bool)Post("WMSWCS/GetStockInLoc", "{taskNo:'T-NONE',palletNo:'P0002',lineId:'1'}")["success"]);
            AssertFailsWithout("WMS_Task", "WMSWCS/GetStockInLoc", "{taskNo:'" + taskNo + "',palletNo:'P0002',lineId:'1'}");

            // State 2 is stored in CMD_AgvTask.status for that task code.
            Assert.True((bool)Post("WMSWCS/TaskStatesUpdate", "{taskNo:'" + taskNo + "',palletNo:'P0002',state:'2',errMsg:''}")["success"]);
            Assert.Equal("2", Scalar("SELECT status FROM dbo.CMD_AgvTask WHERE taskcode = '" + taskNo + "'"));
            Assert.False((bool)Post("WMSWCS/TaskStatesUpdate", "{taskNo:'T-NONE',palletNo:'P0002',state:'2'}")["success"]);
            AssertFailsWithout("CMD_AgvTask", "WMSWCS/TaskStatesUpdate", "{taskNo:'" + taskNo + "',palletNo:'P0002',state:'3'}");

            // AGVStatesUpdate writes its status text into the same column, replacing the 2 set
            // above.
            Assert.True((bool)Post("WMSWCS/AGVStatesUpdate", "{taskNo:'" + taskNo + "',aGVCarNo:'AGV1',aGVSiteId:'S9',palletNo:'P0002',status:'moving',msg:'',define1:''}")["success"]);
            Assert.Equal("moving", Scalar("SELECT status FROM dbo.CMD_AgvTask WHERE taskcode = '" + taskNo + "'"));
            Assert.Contains("aGVCarNo不能为空", (string)Post("WMSWCS/AGVStatesUpdate", "{taskNo:'" + taskNo + "',aGVSiteId:'S9',palletNo:'P0002',status:'moving'}")["errMsg"]);
            AssertFailsWithout("CMD_AgvTask", "WMSWCS/AGVStatesUpdate", "{taskNo:'" + taskNo + "',aGVCarNo:'AGV1',aGVSiteId:'S9',palletNo:'P0002',status:'moving'}");

            // Lower bounds, because other tests such as the callback tests also call
            // QueryStockInTaskNo and test order is not fixed; each endpoint here had at least a
            // success and a failing call.
            Assert.True(InterfaceLogCount("QueryStockInTaskNo", "22") >= 2);
            Assert.True(InterfaceLogCount("GetStockInLoc", "23") >= 2);
            Assert.True(InterfaceLogCount("TaskStatesUpdate", "24") >= 2);
            Assert.True(InterfaceLogCount("AGVStatesUpdate", "25") >= 2);
        }

        [Fact]
        public void WS_ASRS_TV_stores_the_message()
        {
            // The message is stored in WMS_TVMessage under the station number.
            Assert.True((bool)Post("WMSWCS/WS_ASRS_TV", "{stnNo:'ST1',palletNo:'P0001',type:'1',errMsg:'电视消息',define1:''}")["success"]);
            Assert.Equal("电视消息", Scalar("SELECT errMsg FROM WMS_TVMessage WHERE stnNo = 'ST1'"));

            JObject missing = Post("WMSWCS/WS_ASRS_TV", "{palletNo:'P0001',type:'1'}");
            Assert.False((bool)missing["success"]);
            Assert.Contains("stnNo不能为空", (string)missing["errMsg"]);
            // Uses ST2 so the ST1 row checked above is not involved.
            AssertFailsWithout("WMS_TVMessage", "WMSWCS/WS_ASRS_TV", "{stnNo:'ST2',palletNo:'P0001',type:'1'}");
            Assert.True(InterfaceLogCount("WS_ASRS_TV", "26") >= 2);
        }

        [Fact]
        public void AgvCallback_sets_the_tasks_status()
        {
            string taskNo = NewTask("P0001");
            // The prefix stops inside the method string; each use appends the method value and
            // closes the JSON object.
            string callback = "{reqCode:'R1',reqTime:'2026-12-11 10:00:00',tokenCode:'secret',taskCode:'" + taskNo + "',method:'";

            // An outbin callback sets the AGV task status, marks the WMS task complete and records
            // the notice.
            Assert.Equal("调用成功", (string)Post("Agv/agvCallback", callback + "outbin'}")["message"]);
            Assert.Equal("outbin", Scalar("SELECT status FROM dbo.CMD_AgvTask WHERE taskcode = '" + taskNo + "'"));
            Assert.Equal("complete", Scalar("SELECT state FROM WMS_Task WHERE taskNo = '" + taskNo + "'"));
            Assert.Equal("outbin", Scalar("SELECT method FROM dbo.WCSAGVCallBackNotice WHERE taskcode = '" + taskNo + "'"));

            Assert.Equal("调用成功", (string)Post("Agv/agvCallback", callback + "end'}")["message"]);
            // 任务已是 end 时不再更新
            Assert.Equal("调用失败", (string)Post("Agv/agvCallback", callback + "start'}")["message"]);
            // The rejected start call leaves the status at end.
            Assert.Equal("end", Scalar("SELECT status FROM dbo.CMD_AgvTask WHERE taskcode = '" + taskNo + "'"));

            Assert.Equal("调用失败", (string)Post("Agv/agvCallback", "{reqCode:'R2',taskCode:'T-NONE',method:'start'}")["message"]);
            Assert.Equal("调用失败", (string)Post("Agv/agvCallback", "{reqCode:'R3',taskCode:'" + NewTask("P0001") + "'}")["message"]);
        }

        [Fact]
        public void AgvCallback_old_sets_the_status_by_reqcode()
        {
            string taskNo = NewTask("P0001");
            // Form-encoded body for the old callback, which finds the task by reqcode, so reqCode
            // is set to the task number; + and %3A encode the space and colons of the time.
            string form = "reqCode=" + taskNo + "&reqtime=2026-12-11+10%3A00%3A00&method=end&taskcode=" + taskNo;

            Assert.Equal("调用成功", (string)JObject.Parse(program.Post("Agv/agvCallback_old", form, "application/x-www-form-urlencoded"))["message"]);
            Assert.Equal("end", Scalar("SELECT status FROM dbo.CMD_AgvTask WHERE reqcode = '" + taskNo + "'"));
            Assert.Equal("complete", Scalar("SELECT state FROM WMS_Task WHERE taskNo = '" + taskNo + "'"));
            // Sending the same end call again fails because the task is already at end.
            Assert.Equal("调用失败", (string)JObject.Parse(program.Post("Agv/agvCallback_old", form, "application/x-www-form-urlencoded"))["message"]);
        }
    }
}
