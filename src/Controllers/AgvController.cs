/*
 * Receives AGV status callbacks over HTTP POST, records each one in WCSAGVCallBackNotice, then
 * sets the matching CMD_AgvTask row's status to the reported method. Both callback actions follow
 * the same order: log the request with the token hidden, insert the notice, update the task, and
 * for finishing methods run Proc_CompleteTaskProcess. agvCallback_old reads fields one by one from
 * the request and matches tasks by reqcode, while agvCallback takes a model-bound RequsetParam and
 * matches by taskcode. EscapeSql prepares every value placed inside the SQL text, and any
 * exception ends in a failure message rather than an error response.
 */
using log4net;
using AgvWebApi.Models;
using AgvWebApi.sql;
using Newtonsoft.Json;
using System;
using System.Web;
using System.Web.Mvc;

namespace AgvWebApi.Controllers
{
    public class AgvController : Controller
    {
        /// <summary>
        /// Shared by both callback actions; all their progress and exception messages go to the
        /// logger named INFO.
        /// </summary>
        private ILog logger = log4net.LogManager.GetLogger("INFO");

        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// AGV回调,根据回调请求更新状态
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult agvCallback_old()
        {
            logger.Info("agvCallback开始");

            RequsetParam rp = new RequsetParam();


            // Request's indexer searches the query string, form, cookies and server variables in
            // turn, so a missing key leaves the field null.
            rp.reqCode = Request["reqCode"];
            rp.reqTime = Request["reqtime"];
            rp.clientCode = Request["clientcode"];
            rp.tokenCode = Request["tokencode"];
            rp.interfaceName = Request["interfacename"];

            rp.method = Request["method"];
            rp.taskCode = Request["taskcode"];
            rp.wbCode = Request["wbcode"];
            rp.podCode = Request["podcode"];

            rp.areaCode = Request["areacode"];
            rp.materialLot = Request["materiallot"];
            rp.currentPositionCode = Request["currentpositioncode"];
            rp.data = Request["data"];

            string str = "reqCode=" + rp.reqCode + "reqtime=" + rp.reqTime + "clientcode=" + rp.clientCode + "tokencode=" + (string.IsNullOrEmpty(rp.tokenCode) ? rp.tokenCode : "***") + "interfacename=" + rp.interfaceName + "method=" + rp.method + "taskcode=" + rp.taskCode + "wbcode=" + rp.wbCode + "podcode=" + rp.podCode + "areacode=" + rp.areaCode + "materiallot=" + rp.materialLot + "currentpositioncode=" + rp.currentPositionCode + "data=" + rp.data;
            logger.Info("接受Request请求参数如下：");
            logger.Info(str);
            // code and reqCode are returned empty; only message tells the caller whether the task
            // update matched a row.
            back resultback = new back();
            resultback.code = "";
            resultback.reqCode = "";

            try
            {
                // The notice row is written before any task lookup, so a callback that gets this
                // far is kept even when no task matches. reqTime is converted with style 20 and
                // must read as yyyy-mm-dd hh:mi:ss; a value SQL Server cannot convert throws and
                // skips the update.
                SQLdatahelper.ExecuteSql("INSERT INTO [dbo].[WCSAGVCallBackNotice]([id]\r\n                       ,[reqcode]\r\n                       ,[reqtime]\r\n                       ,[clientcode]\r\n                       ,[tokencode]\r\n                       ,[interfacename]\r\n                       ,[method]\r\n                       ,[taskcode]\r\n                       ,[wbcode]\r\n                       ,[podcode]\r\n                       ,[areacode]\r\n                       ,[materiallot]\r\n                       ,[currentpositioncode]\r\n                       ,[data]\r\n                       ,[createtime])\r\n                       VALUES     ('" + Guid.NewGuid().ToString() + "','" + EscapeSql(rp.reqCode) + "',convert(datetime,'" + EscapeSql(rp.reqTime) + "', 20), '" + EscapeSql(rp.clientCode) + "','" + EscapeSql(rp.tokenCode) + "','" + EscapeSql(rp.interfaceName) + "','" + EscapeSql(rp.method) + "','" + EscapeSql(rp.taskCode) + "','" + EscapeSql(rp.wbCode) + "','" + EscapeSql(rp.podCode) + "','" + EscapeSql(rp.areaCode) + "','" + EscapeSql(rp.materialLot) + "','" + EscapeSql(rp.currentPositionCode) + "','" + EscapeSql(rp.data) + "', GETDATE());");

                // A null method throws here, after the insert, and falls into the catch with 调用失败.
                string method = rp.method.ToLower();
                logger.Info("INSERT INTO WCSAGVCallBackNotice 成功 ");

                // The count returned by ExecuteSql is treated as rows changed: 0 means no task has
                // this reqcode or the task is already end, which stays final because of
                // status!='end'.
                if (SQLdatahelper.ExecuteSql(string.Format("update [dbo].[CMD_AgvTask]  set status='{0}' where reqcode='{1}' and status!='end' ", EscapeSql(method), EscapeSql(rp.reqCode))) <= 0)
                {
                    resultback.message = "调用失败";
                    logger.Info("UPDATE CMD_AgvTask ，无更新记录 ");
                }
                else
                {
                    resultback.message = "调用成功";
                    logger.Info("UPDATE CMD_AgvTask ，更新成功 ");
                }

                //如果状态是end则调用存储过程更新明细状态
                if (method.ToLower() == "end")
                {
                    // Runs for end whether or not the update above changed a row, passing only
                    // reqcode.
                    SQLdatahelper.ExecuteSql(string.Format(@" EXEC [dbo].[Proc_CompleteTaskProcess] '{0}' ", EscapeSql(rp.reqCode)));
                }

                logger.Info("全部成功");
            }
            catch (Exception ex)
            {
                // The exception text is logged but not returned; the caller still receives the
                // JSON body with 调用失败.
                resultback.message = "调用失败";
                logger.Info("异常信息： " + ex.Message.ToString());
            }

            logger.Info("agvCallback结束");
            return Json(resultback, JsonRequestBehavior.AllowGet);

        }



        [HttpPost]
        public ActionResult agvCallback(RequsetParam rp)
        {
            logger.Info("agvCallback开始");

            string str;
            // The token is swapped for *** only while serializing and then restored, so the log
            // hides it but the insert below still stores the real value. A null rp serializes to
            // an empty string.
            if (rp != null && !string.IsNullOrEmpty(rp.tokenCode))
            {
                string token = rp.tokenCode;
                rp.tokenCode = "***";
                str = SerializeObject(rp);
                rp.tokenCode = token;
            }
            else
            {
                str = SerializeObject(rp);
            }
            logger.Info("接受Request请求参数如下：");
            logger.Info(str);
            back resultback = new back();
            resultback.code = "";
            resultback.reqCode = "";


            try
            {
                // If rp is null, reading rp.reqCode throws and the catch reports 调用失败.
                SQLdatahelper.ExecuteSql("INSERT INTO [dbo].[WCSAGVCallBackNotice]([id]\r\n                       ,[reqcode]\r\n                       ,[reqtime]\r\n                       ,[clientcode]\r\n                       ,[tokencode]\r\n                       ,[interfacename]\r\n                       ,[method]\r\n                       ,[taskcode]\r\n                       ,[wbcode]\r\n                       ,[podcode]\r\n                       ,[areacode]\r\n                       ,[materiallot]\r\n                       ,[currentpositioncode]\r\n                       ,[data]\r\n                       ,[createtime])\r\n                       VALUES     ('" + Guid.NewGuid().ToString() + "','" + EscapeSql(rp.reqCode) + "',convert(datetime,'" + EscapeSql(rp.reqTime) + "', 20), '" + EscapeSql(rp.clientCode) + "','" + EscapeSql(rp.tokenCode) + "','" + EscapeSql(rp.interfaceName) + "','" + EscapeSql(rp.method) + "','" + EscapeSql(rp.taskCode) + "','" + EscapeSql(rp.wbCode) + "','" + EscapeSql(rp.podCode) + "','" + EscapeSql(rp.areaCode) + "','" + EscapeSql(rp.materialLot) + "','" + EscapeSql(rp.currentPositionCode) + "','" + EscapeSql(rp.data) + "', GETDATE());");

                string method = rp.method.ToLower();
                logger.Info("INSERT INTO WCSAGVCallBackNotice 成功 ");

                // Tasks are matched by taskcode here, and the status is stored lower-cased, so a
                // method of OutBin is saved as outbin.
                if (SQLdatahelper.ExecuteSql(string.Format("update [dbo].[CMD_AgvTask]  set status='{0}' where taskcode='{1}' and status!='end' ", EscapeSql(method), EscapeSql(rp.taskCode))) <= 0)
                {
                    resultback.message = "调用失败";
                    logger.Info("UPDATE CMD_AgvTask ，无更新记录 ");
                }
                else
                {
                    resultback.message = "调用成功";
                    logger.Info("UPDATE CMD_AgvTask ，更新成功 ");
                }

                //如果状态是end或outbin则调用存储过程更新明细状态
                if (method.ToLower() == "end" || method.ToLower() == "outbin")
                {
                    // Both end and outbin run the procedure with the task code and the lower-cased
                    // method, even when the update matched nothing.
                    SQLdatahelper.ExecuteSql(string.Format(@" EXEC [dbo].[Proc_CompleteTaskProcess] '{0}','{1}' ", EscapeSql(rp.taskCode), EscapeSql(method)));
                }

                logger.Info("全部成功");
            }
            catch (Exception ex)
            {
                resultback.message = "调用失败";
                logger.Info("异常信息： " + ex.Message.ToString());
            }

            logger.Info("agvCallback结束");
            return Json(resultback, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its quoted SQL literal, for example
        /// a'b becomes a''b. Null returns null, which string concatenation turns into an empty
        /// literal ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }


        /// <summary>
        /// Returns an empty string for null instead of the text null that JsonConvert would
        /// produce.
        /// </summary>
        public static string SerializeObject(Object obj)
        {
            string jsonString = string.Empty;
            if (obj != null)
            {
                jsonString = JsonConvert.SerializeObject(obj);
            }
            return jsonString;
        }

        /// <summary>
        /// Converts JSON text to T with JsonConvert's default settings.
        /// </summary>
        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

}
