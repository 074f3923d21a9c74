/*
 * Receives POST requests that carry pallet, task, location, AGV and station fields and forwards
 * each one to a stored procedure through SQLdatahelper.ExecuteProc. Every action follows the same
 * path: log the model-bound request object as JSON, check its required fields, build a list of
 * name:value strings, run one procedure, then map the procedure's return code, message and first
 * result table onto a response object returned as JSON. Validation failures, exceptions and normal
 * completion each write a row through LogHelper.InsertInterFaceLog, tagged with the action name
 * and a fixed TYPEID from 21 to 26. The two static helpers wrap Json.NET and produce the JSON text
 * used in those log rows.
 */
using AgvWebApi.Common;
using AgvWebApi.Models;
using AgvWebApi.Models.PellaVel;
using AgvWebApi.sql;
using Dapper;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace AgvWebApi.Controllers
{
    public class WMSWCSController : Controller
    {
        /// <summary>
        /// One log4net logger shared by all actions; every message here, exception text included,
        /// is written at Info level.
        /// </summary>
        private ILog logger = LogManager.GetLogger("INFO");


        /// <summary>
        /// Returns the view matching the action name; unlike the other actions it carries no verb
        /// attribute and touches no database.
        /// </summary>
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Runs Proc_QueryPalletInfo with the pallet number, type and source location and returns
        /// each row of the first result table as an SNInfo in data. success and errMsg come from
        /// the procedure's code and message unless validation or an exception settles them first.
        /// </summary>
        [HttpPost]
        public ActionResult QueryPalletInfo(QueryPalletInfo bo)
        {
            QueryPalletInfoReturn returnObj = new QueryPalletInfoReturn();
            // The response starts as a success with an empty message; each validation check below
            // can only flip it to false and append text.
            returnObj.errMsg = string.Empty;
            returnObj.success = true;
            // strRequest becomes the BO column of the closing log row; it first holds the posted
            // form pairs and is later replaced by the JSON of bo.
            StringBuilder strRequest = new StringBuilder("");
            try
            {
                logger.Info("查询托盘信息开始");
                // AllKeys supplies only the count; each key is fetched again by index inside the
                // loop.
                string[] RequestInfoArr = Request.Form.AllKeys;
                string strKey = string.Empty;
                // Builds a flat key=value list of the posted form in which an empty or missing
                // value still records its key. For fields a=1 and b left blank the text becomes
                // a=1,b=, with a trailing comma.
                for (int i = 0; i < RequestInfoArr.Count(); i++)
                {
                    strKey = Request.Form.GetKey(i);
                    if (Request.Form[strKey] != null && !string.IsNullOrEmpty(Request.Form[strKey].ToString()))
                    {
                        strRequest.Append(strKey + "=" + Request.Form[strKey].ToString() + ",");
                    }
                    else { strRequest.Append(strKey + "=" + ",");}
                }
                logger.Info("记录所有的Request如下：");
                logger.Info(strRequest.ToString());
                // Kept in its own try so that a failure while reading the body or serializing bo
                // is logged with the form-based text, and the request still goes on to validation.
                try
                {
                    //1)取接口请求参数值（用这个能获取到，上面的方法获取到的键和值不对应）
                    var s_request = System.Web.HttpContext.Current.Request;
                    // Sizes a buffer to the whole body length so one Read call can take the body
                    // in before it is decoded as UTF-8.
                    var b = new byte[s_request.InputStream.Length];
                    s_request.InputStream.Read(b, 0, (int)s_request.InputStream.Length);
                    string str_request_text = System.Text.Encoding.UTF8.GetString(b);
                    logger.Info("第二种方式，记录所有的Request如下：");
                    // The model-bound bo, serialized to JSON, is what this second form of request
                    // logging actually records.
                    string Request2 = SerializeObject(bo);
                    logger.Info(Request2);
                } catch (Exception ex) {
                    logger.Info("第二种方式，记录所有的Request异常：" + ex.Message.ToString());
                    LogHelper.InsertInterFaceLog(new Base_InterFaceLog()
                    {
                        BO = strRequest.ToString(),
                        CREATEDATE = DateTime.Now,
                        CREATEOWNER = "WebAPI",
                        ERPCODE = "",
                        ERRORMSG = ex.Message,
                        ID = Guid.NewGuid().ToString(),
                        METHODNAME = "QueryPalletInfo",
                        REMARK = "",
                        TICKETCODE = "",
                        TYPEID = "21",
                        TYPENAME = "查询托盘信息"
                    });
                }
                // From here on the logged BO is the JSON of bo instead of the form pairs; only an
                // exception thrown before this line leaves the form text in place for the closing
                // log row.
                strRequest = new StringBuilder(SerializeObject(bo));
                #region  各种校验
                // Every check runs, so all missing fields are reported together: with locationFrom
                // and type both empty, errMsg becomes " locationFrom不能为空  type不能为空 " with two
                // spaces between the parts.
                if (string.IsNullOrEmpty(bo.locationFrom))
                {
                    returnObj.success = false;
                    returnObj.errMsg += " locationFrom不能为空 ";
                }
                if (string.IsNullOrEmpty(bo.type))
                {
                    returnObj.success = false;
                    returnObj.errMsg += " type不能为空 ";
                }
                if (string.IsNullOrEmpty(bo.palletNo))
                {
                    returnObj.success = false;
                    returnObj.errMsg += " palletNo不能为空 ";
                }
                
                // A validation failure logs one row whose remark holds the serialized response and
                // returns at once, so neither the stored procedure nor the closing log block at
                // the end of the action runs.
                if (!returnObj.success)
                {
                    string Return = SerializeObject(returnObj);
                    LogHelper.InsertInterFaceLog(new Base_InterFaceLog()
                    {
                        BO = strRequest.ToString(),
                        CREATEDATE = DateTime.Now,
                        CREATEOWNER = "WebAPI",
                        ERPCODE = "",
                        ERRORMSG = "API返回：" + Return,
                        ID = Guid.NewGuid().ToString(),
                        METHODNAME = "QueryPalletInfo",
                        REMARK = "API返回：" + Return,
                        TICKETCODE = "",
                        TYPEID = "21",
                        TYPENAME = "查询托盘信息"
                    });
                    // AllowGet only matters for GET requests, which the HttpPost attribute already
                    // excludes, so the result goes out as JSON in either case.
                    return Json(returnObj,JsonRequestBehavior.AllowGet);
                }

                #endregion

                // Both start empty and are filled by ExecuteProc through its out arguments.
                string returnValue = string.Empty;
                string returnMsg = string.Empty;

                //1、输入参数
                List<string> _parms = new List<string>();
                // Each entry joins a parameter name and its value with a colon in one string; a
                // null field adds just the name and colon, because C# string concatenation treats
                // null as empty.
                _parms.Add("@P_palletNo:" + bo.palletNo);
                _parms.Add("@P_type:" + bo.type);
                _parms.Add("@P_locationFrom:" + bo.locationFrom);
                // The two defined entries and the user number carry fixed values: empty, empty and
                // WebAPI.
                _parms.Add("@P_defined1:");
                _parms.Add("@P_defined2:");
                _parms.Add("@P_UserNo:" + "WebAPI");

                // These two names are listed with no value, while the procedure's code and message
                // come back through the out arguments of the call.
                _parms.Add("@P_ReturnValue:");
                _parms.Add("@P_ReturnMSG:");

                //3、执行存储过程
                var ds = SQLdatahelper.ExecuteProc("Proc_QueryPalletInfo", _parms, out returnValue, out returnMsg);

                // Only the exact string "0" counts as success; any other code, an empty one
                // included, sets success false and replaces errMsg with the procedure's message.
                if (returnValue == "0")
                {
                    returnObj.success = true;
                }
                else
                {
                    returnObj.success = false;
                    returnObj.errMsg = returnMsg;
                }
                // Rows are mapped even when the code is not "0", so a failed response can still
                // carry data; with no table or no rows, data keeps whatever the constructor gave
                // it.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    List<SNInfo> sNInfos = new List<SNInfo>();
                    // qty is reused across rows and copied into an SNInfo only when TryParse
                    // succeeds.
                    decimal qty;
                    qty = 0;
                    foreach (DataRow dataRow in ds.Tables[0].Rows)
                    {
                        SNInfo sNInfo = new SNInfo();
                        // Indexing a column the table lacks throws, which lands in the outer catch
                        // before data is assigned, so no partial list is returned.
                        sNInfo.SN = dataRow["SN"].ToString();
                        sNInfo.PartNumber = dataRow["PartNumber"].ToString();

                        // A Qty cell that is DBNull or not a decimal turns into text TryParse
                        // rejects, leaving that SNInfo's Qty unassigned; a cell holding 12.5 is
                        // stored as 12.5.
                        if (decimal.TryParse(dataRow["Qty"].ToString(),out qty))
                        {
                            sNInfo.Qty = qty;
                        }
                        sNInfo.BN = dataRow["BN"].ToString();
                        sNInfos.Add(sNInfo);
                    }
                    // data is assigned only after every row has been mapped.
                    returnObj.data = sNInfos;
                }

            }
            catch (Exception ex)
            {
                // Any exception, whether from the procedure call or a missing column, overwrites
                // the result with success false and the exception message.
                returnObj.success = false;
                returnObj.errMsg = ex.Message;
                logger.Info("QueryPalletInfo方法异常：" + ex.Message.ToString());
                // This row records the exception under a fixed BO text; the closing log block
                // below still runs, so an exception produces two log rows.
                LogHelper.InsertInterFaceLog(new Base_InterFaceLog()
                {
                    BO = "系统异常",
                    CREATEDATE = DateTime.Now,
                    CREATEOWNER = "WebAPI",
                    ERPCODE = "",
                    ERRORMSG = ex.Message,
                    ID = Guid.NewGuid().ToString(),
                    METHODNAME = "QueryPalletInfo",
                    REMARK = "",
                    TICKETCODE = "",
                    TYPEID = "21",
                    TYPENAME = "查询托盘信息"
                });
            }
            // The final response is serialized once and written both to the interface log table
            // and to log4net before it is returned.
            string ReturnInfo = SerializeObject(returnObj);
            LogHelper.InsertInterFaceLog(new Base_InterFaceLog()
            {
                BO = strRequest.ToString(),
                CREATEDATE = DateTime.Now,
                CREATEOWNER = "WebAPI",
                ERPCODE = "",
                ERRORMSG = "API返回：" + ReturnInfo,
                ID = Guid.NewGuid().ToString(),
                METHODNAME = "QueryPalletInfo",
                REMARK = "API返回：" + ReturnInfo,
                TICKETCODE = "",
                TYPEID = "21",
                TYPENAME = "查询托盘信息"
            });
            logger.Info("API返回：" + ReturnInfo);
            logger.Info("----------------------------");

            // The same object is returned after success, a procedure failure or an exception; only
            // validation failures leave earlier.
            return Json(returnObj,JsonRequestBehavior.AllowGet);
        }

      

        /// <summary>
        /// Gets a task number and line id for a pallet at a source location from
        /// Proc_QueryStockInTaskNo, taking both from the first row of the first result table.
        /// Unlike QueryPalletInfo it records only the JSON of bo, never the form pairs.
        /// </summary>
        [HttpPost]
        public ActionResult QueryStockInTaskNo(QueryStockInTaskNo bo)
        {
            QueryStockInTaskNoReturn returnObj = new QueryStockInTaskNoReturn();
            returnObj.success = true;
            returnObj.errMsg = string.Empty;
            StringBuilder strRequest = new StringBuilder("");
            try
            {
                logger.Info("WCS获取搬运任务号开始");
                //取接口请求参数值（用这个能获取到，上面的方法获取到的键和值不对应）
                var s_request = System.Web.HttpContext.Current.Request;
                // The body is read here without an inner try, so a read or serialization failure
                // goes straight to the outer catch and skips validation.
                var b = new byte[s_request.InputStream.Length];
                s_request.InputStream.Read(b, 0, (int)s_request.InputStream.Length);
                string str_request_text = System.Text.Encoding.UTF8.GetString(b);
                logger.Info("第二种方式，记录所有的Request如下：");
                string Request2 = SerializeObject(bo);
                logger.Info(Request2);
                strRequest = new StringBuilder(SerializeObject(bo));

                #region  各种校验
                if (string.IsNullOrEmpty(bo.locationFrom))
                {
                    returnObj.success = false;
                    returnObj.errMsg += " locationFrom不能为空 ";
                }
                
                // Only locationFrom and palletNo are required; stationType is not checked.
                if (string.IsNullOrEmpty(bo.palletNo))
                {
                    returnObj.success = false;
                    returnObj.errMsg += " palletNo不能为空 ";
                }

                // On a validation failure one row is logged and the action returns before the
                // procedure and the closing log block.
                if (!returnObj.success)
                {
                    string Return = SerializeObject(returnObj);
                    LogHelper.InsertInterFaceLog(new Base_InterFaceLog()
                    {
                        BO = strRequest.ToString(),
                        CREATEDATE = DateTime.Now,
                        CREATEOWNER = "WebAPI",
                        ERPCODE = "",
                        ERRORMSG = "API返回：" + Return,
                        ID = Guid.NewGuid().ToString(),
                        METHODNAME = "QueryStockInTaskNo",
                        REMARK = "API返回：" + Return,
                        TICKETCODE = "",
                        TYPEID = "22",
                        TYPENAME = "WCS获取搬运任务号"
                    });
                    return Json(returnObj, JsonRequestBehavior.AllowGet);
                }
                #endregion
                
                string returnValue = string.Empty;
                string returnMsg = string.Empty;
                //3、输入参数
                List<string> _parms = new List<string>();
                _parms.Add("@P_palletNo:" + bo.palletNo);
                // An absent stationType is still sent, as the bare name followed by a colon.
                _parms.Add("@P_stationType:" + bo.stationType);
                _parms.Add("@P_locationFrom:" + bo.locationFrom);
                _parms.Add("@P_defined1:");
                _parms.Add("@P_defined2:");
                _parms.Add("@P_UserNo:" + "WebAPI");
                _parms.Add("@P_ReturnValue:");
                _parms.Add("@P_ReturnMSG:");
                //4、执行存储过程
                var ds = SQLdatahelper.ExecuteProc("Proc_QueryStockInTaskNo", _parms, out returnValue, out returnMsg);
                // A code other than "0" marks failure and takes the procedure's message as errMsg.
                if (returnValue == "0")
                {
                    returnObj.success = true;
                }
                else
                {
                    returnObj.success = false;
                    returnObj.errMsg = returnMsg;
                }
                // Only the first row is read and any extra rows are ignored. A missing taskNo or
                // lineId column throws and ends in the catch, while a DBNull cell becomes an empty
                // string through ToString.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    returnObj.taskNo = ds.Tables[0].Rows[0]["taskNo"].ToString();
                    returnObj.lineId = ds.Tables[0].Rows[0]["lineId"].ToString();
                } 
            }
            catch (Exception ex)
            {
                returnObj.success = false;
                returnObj.errMsg = ex.Message;
                logger.Info("QueryStockInTaskNo方法异常：" + ex.Message.ToString());
                LogHelper.InsertInterFaceLog(new Base_InterFaceLog()
                {
                    BO = "系统异常",
                    CREATEDATE = DateTime.Now,
                    CREATEOWNER = "WebAPI",
                    ERPCODE = "",
                    ERRORMSG = ex.Message,
                    ID = Guid.NewGuid().ToString(),
                    METHODNAME = "QueryStockInTaskNo",
                    REMARK = "WCS获取搬运任务号",
                    TICKETCODE = "",
                    TYPEID = "22",
                    TYPENAME = "WCS获取搬运任务号"
                });
            }
            // Serialized after all branches, so the logged JSON matches the response returned
            // below.
            string ReturnInfo = SerializeObject(returnObj);
            LogHelper.InsertInterFaceLog(new Base_InterFaceLog()
            {
                BO = strRequest.ToString(),
                CREATEDATE = DateTime.Now,
                CREATEOWNER = "WebAPI",
                ERPCODE = "",
                ERRORMSG = "API返回：" + ReturnInfo,
                ID = Guid.NewGuid().ToString(),
                METHODNAME = "QueryStockInTaskNo",
                REMARK = "API返回：" + ReturnInfo,
                TICKETCODE = "",
                TYPEID = "22",
                TYPENAME = "WCS获取搬运任务号"
            });
            logger.Info("API返回：" + ReturnInfo);
            logger.Info("----------------------------");

            return Json(returnObj, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Asks Proc_GetStockInLoc for a location for the given task, pallet and line and returns
        /// it in loc. The response counts as a success only when the code is "0" and a non-empty
        /// Loc comes back, which the check after the call and the check at the end enforce
        /// together.
        /// </summary>
        [HttpPost]
        //WCS获取入库库位号
        public ActionResult GetStockInLoc(GetStockInLoc bo)
        {
            GetStockInLocReturn returnObj = new GetStockInLocReturn();
            returnObj.success = true;
            returnObj.errMsg = string.Empty;
            StringBuilder strRequest = new StringBuilder("");
            try
            {
                logger.Info("WCS获取入库库位号");

                //取接口请求参数值（用这个能获取到，上面的方法获取到的键和值不对应）
                var s_request = System.Web.HttpContext.Current.Request;
                var b = new byte[s_request.InputStream.Length];
                s_request.InputStream.Read(b, 0, (int)s_request.InputStream.Length);
                string str_request_text = System.Text.Encoding.UTF8.GetString(b);
                logger.Info("第二种方式，记录所有的Request如下：");
                string Request2 = SerializeObject(bo);
                logger.Info(Request2);
                strRequest = new StringBuilder(SerializeObject(bo));

                #region  各种校验
                // taskNo, palletNo and lineId are all required, and each missing one adds its own
                // message.
                if (string.IsNullOrEmpty(bo.taskNo))
                {
                    returnObj.success = false;
                    returnObj.errMsg += " taskNo不能为空 ";
                }

                if (string.IsNullOrEmpty(bo.palletNo))
                {
                    returnObj.success = false;
                    returnObj.errMsg += " palletNo不能为空 ";
                }

                if (string.IsNullOrEmpty(bo.lineId))
                {
                    returnObj.success = false;
                    returnObj.errMsg += " lineId不能为空 ";
                }

                // A validation failure returns here with loc unset, before the procedure call.
                if (!returnObj.success)
                {
                    string Return = SerializeObject(returnObj);
                    LogHelper.InsertInterFaceLog(new Base_InterFaceLog()
                    {
                        BO = strRequest.ToString(),
                        CREATEDATE = DateTime.Now,
                        CREATEOWNER = "WebAPI",
                        ERPCODE = "",
                        ERRORMSG = "API返回：" + Return,
                        ID = Guid.NewGuid().ToString(),
                        METHODNAME = "GetStockInLoc",
                        REMARK = "API返回：" + Return,
                        TICKETCODE = "",
                        TYPEID = "23",
                        TYPENAME = "WCS获取入库库位号"
                    });
                    return Json(returnObj, JsonRequestBehavior.AllowGet);
                }
                #endregion
                
                string returnValue = string.Empty;
                string returnMsg = string.Empty;
                //3、输入参数
                List<string> _parms = new List<string>();
                _parms.Add("@P_taskNo:" + bo.taskNo);
                // The pallet number is sent under the name P_PalletCode here, not P_palletNo as in
                // the other actions.
                _parms.Add("@P_PalletCode:" + bo.palletNo);
                _parms.Add("@P_lineId:" + bo.lineId);
                _parms.Add("@P_defined1:");
                _parms.Add("@P_defined2:");
                _parms.Add("@P_UserNo:" + "WebAPI");
                _parms.Add("@P_ReturnValue:");
                _parms.Add("@P_ReturnMSG:");
                //4、执行存储过程
                var ds = SQLdatahelper.ExecuteProc("Proc_GetStockInLoc", _parms, out returnValue, out returnMsg);
                // The code sets success first; the Loc check below can still turn it false.
                if (returnValue == "0")
                {
                    returnObj.success = true;
                }
                else
                {
                    returnObj.success = false;
                    returnObj.errMsg = returnMsg;
                }
                // Needs a first table with a row, a Loc column and a non-null first Loc value;
                // when any part is missing success becomes false while errMsg keeps what the code
                // check left, which is empty when the code was "0".
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns.Contains("Loc") && ds.Tables[0].Rows[0]["Loc"] != DBNull.Value)
                {
                    returnObj.loc = ds.Tables[0].Rows[0]["Loc"].ToString();
                }
                else
                {
                    returnObj.success = false;
                }


            }
            catch (Exception ex)
            {
                returnObj.success = false;
                returnObj.errMsg = ex.Message;
                logger.Info("QueryStockInTaskNo方法异常：" + ex.Message.ToString());
                LogHelper.InsertInterFaceLog(new Base_InterFaceLog()
                {
                    BO = "系统异常",
                    CREATEDATE = DateTime.Now,
                    CREATEOWNER = "WebAPI",
                    ERPCODE = "",
                    ERRORMSG = ex.Message,
                    ID = Guid.NewGuid().ToString(),
                    METHODNAME = "GetStockInLoc",
                    REMARK = "WCS获取入库库位号",
                    TICKETCODE = "",
                    TYPEID = "23",
                    TYPENAME = "WCS获取入库库位号"
                });
            }
            // The response is logged here, before the final loc check changes it.
            string ReturnInfo = SerializeObject(returnObj);
            LogHelper.InsertInterFaceLog(new Base_InterFaceLog()
            {
                BO = strRequest.ToString(),
                CREATEDATE = DateTime.Now,
                CREATEOWNER = "WebAPI",
                ERPCODE = "",
                ERRORMSG = "API返回：" + ReturnInfo,
                ID = Guid.NewGuid().ToString(),
                METHODNAME = "GetStockInLoc",
                REMARK = "API返回：" + ReturnInfo,
                TICKETCODE = "",
                TYPEID = "23",
                TYPENAME = "WCS获取入库库位号"
            });
            logger.Info("API返回：" + ReturnInfo);
            logger.Info("----------------------------");
            // This check runs after logging, so the log can differ from the reply: a Loc cell
            // holding an empty string passes the check above, is logged with success true, and is
            // then returned with success false.
            if (string.IsNullOrEmpty(returnObj.loc))
            {
                returnObj.success = false;
            }
            return Json(returnObj, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Passes a task's new state to Proc_TaskStatesUpdate and reports only the procedure's code
        /// and message; no result table is read.
        /// </summary>
        [HttpPost]
        //WCS任务状态反馈
        public ActionResult TaskStatesUpdate(TaskStatesUpdate bo)
        {
            TaskStatesUpdateReturn returnObj = new TaskStatesUpdateReturn();
            returnObj.success = true;
            returnObj.errMsg = string.Empty;
            StringBuilder strRequest = new StringBuilder("");
            try
            {
                logger.Info("WCS任务状态反馈");

                //取接口请求参数值（用这个能获取到，上面的方法获取到的键和值不对应）
                var s_request = System.Web.HttpContext.Current.Request;
                var b = new byte[s_request.InputStream.Length];
                s_request.InputStream.Read(b, 0, (int)s_request.InputStream.Length);
                string str_request_text = System.Text.Encoding.UTF8.GetString(b);
                logger.Info("第二种方式，记录所有的Request如下：");
                string Request2 = SerializeObject(bo);
                logger.Info(Request2);
                strRequest = new StringBuilder(SerializeObject(bo));

                #region  各种校验
                // taskNo, palletNo and state are required; the request's errMsg is optional and
                // forwarded unchecked.
                if (string.IsNullOrEmpty(bo.taskNo))
                {
                    returnObj.success = false;
                    returnObj.errMsg += " taskNo不能为空 ";
                }

                if (string.IsNullOrEmpty(bo.palletNo))
                {
                    returnObj.success = false;
                    returnObj.errMsg += " palletNo不能为空 ";
                }

                if (string.IsNullOrEmpty(bo.state))
                {
                    returnObj.success = false;
                    returnObj.errMsg += " state不能为空 ";
                }

                if (!returnObj.success)
                {
                    string Return = SerializeObject(returnObj);
                    LogHelper.InsertInterFaceLog(new Base_InterFaceLog()
                    {
                        BO = strRequest.ToString(),
                        CREATEDATE = DateTime.Now,
                        CREATEOWNER = "WebAPI",
                        ERPCODE = "",
                        ERRORMSG = "API返回：" + Return,
                        ID = Guid.NewGuid().ToString(),
                        METHODNAME = "TaskStatesUpdate",
                        REMARK = "API返回：" + Return,
                        TICKETCODE = "",
                        TYPEID = "24",
                        TYPENAME = "WCS任务状态反馈"
                    });
                    return Json(returnObj, JsonRequestBehavior.AllowGet);
                }
                #endregion

                string returnValue = string.Empty;
                string returnMsg = string.Empty;
                //3、输入参数
                List<string> _parms = new List<string>();
                _parms.Add("@P_taskNo:" + bo.taskNo);
                _parms.Add("@P_palletNo:" + bo.palletNo);
                _parms.Add("@P_state:" + bo.state);
                // The caller's own errMsg goes to the procedure; it is separate from
                // returnObj.errMsg, which carries the response message back.
                _parms.Add("@P_errMsg:" + bo.errMsg);
                _parms.Add("@P_defined1:");
                _parms.Add("@P_defined2:");
                _parms.Add("@P_UserNo:" + "WebAPI");
                _parms.Add("@P_ReturnValue:");
                _parms.Add("@P_ReturnMSG:");
                //4、执行存储过程
                var ds = SQLdatahelper.ExecuteProc("Proc_TaskStatesUpdate", _parms, out returnValue, out returnMsg);
                // The returned data set is not read; only the out code and message shape the
                // response.
                if (returnValue == "0")
                {
                    returnObj.success = true;
                }
                else
                {
                    returnObj.success = false;
                    returnObj.errMsg = returnMsg;
                }
            }
            catch (Exception ex)
            {
                returnObj.success = false;
                returnObj.errMsg = ex.Message;
                logger.Info("TaskStatesUpdate方法异常：" + ex.Message.ToString());
                LogHelper.InsertInterFaceLog(new Base_InterFaceLog()
                {
                    BO = "系统异常",
                    CREATEDATE = DateTime.Now,
                    CREATEOWNER = "WebAPI",
                    ERPCODE = "",
                    ERRORMSG = ex.Message,
                    ID = Guid.NewGuid().ToString(),
                    METHODNAME = "TaskStatesUpdate",
                    REMARK = "WCS任务状态反馈",
                    TICKETCODE = "",
                    TYPEID = "24",
                    TYPENAME = "WCS任务状态反馈"
                });
            }
            string ReturnInfo = SerializeObject(returnObj);
            LogHelper.InsertInterFaceLog(new Base_InterFaceLog()
            {
                BO = strRequest.ToString(),
                CREATEDATE = DateTime.Now,
                CREATEOWNER = "WebAPI",
                ERPCODE = "",
                ERRORMSG = "API返回：" + ReturnInfo,
                ID = Guid.NewGuid().ToString(),
                METHODNAME = "TaskStatesUpdate",
                REMARK = "API返回：" + ReturnInfo,
                TICKETCODE = "",
                TYPEID = "24",
                TYPENAME = "WCS任务状态反馈"
            });
            logger.Info("API返回：" + ReturnInfo);
            logger.Info("----------------------------");

            // The same object is returned after success, a procedure failure or an exception.
            return Json(returnObj, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Forwards an AGV status report to Proc_AGVStatesUpdate and answers with a BaseReturn
        /// holding only success and errMsg. Five fields must be present: taskNo, aGVCarNo,
        /// aGVSiteId, palletNo and status.
        /// </summary>
        [HttpPost]
        //更新AGV状态
        public ActionResult AGVStatesUpdate(AGVStatesUpdate bo)
        {
            BaseReturn returnObj = new BaseReturn();
            returnObj.success = true;
            returnObj.errMsg = string.Empty;
            StringBuilder strRequest = new StringBuilder("");
            try
            {
                logger.Info("更新AGV状态");
                //取接口请求参数值（用这个能获取到，上面的方法获取到的键和值不对应）
                var s_request = System.Web.HttpContext.Current.Request;
                var b = new byte[s_request.InputStream.Length];
                s_request.InputStream.Read(b, 0, (int)s_request.InputStream.Length);
                string str_request_text = System.Text.Encoding.UTF8.GetString(b);
                logger.Info("第二种方式，记录所有的Request如下：");
                string Request2 = SerializeObject(bo);
                logger.Info(Request2);
                strRequest = new StringBuilder(SerializeObject(bo));

                #region  各种校验
                // Each missing field adds its own message, so one request can report all five at
                // once.
                if (string.IsNullOrEmpty(bo.taskNo))
                {
                    returnObj.success = false;
                    returnObj.errMsg += " taskNo不能为空 ";
                }

                if (string.IsNullOrEmpty(bo.aGVCarNo))
                {
                    returnObj.success = false;
                    returnObj.errMsg += " aGVCarNo不能为空 ";
                }

                if (string.IsNullOrEmpty(bo.aGVSiteId))
                {
                    returnObj.success = false;
                    returnObj.errMsg += " aGVSiteId不能为空 ";
                }

                if (string.IsNullOrEmpty(bo.palletNo))
                {
                    returnObj.success = false;
                    returnObj.errMsg += " palletNo不能为空 ";
                }

                if (string.IsNullOrEmpty(bo.status))
                {
                    returnObj.success = false;
                    returnObj.errMsg += " status不能为空 ";
                }

                if (!returnObj.success)
                {
                    string Return = SerializeObject(returnObj);
                    LogHelper.InsertInterFaceLog(new Base_InterFaceLog()
                    {
                        BO = strRequest.ToString(),
                        CREATEDATE = DateTime.Now,
                        CREATEOWNER = "WebAPI",
                        ERPCODE = "",
                        ERRORMSG = "API返回：" + Return,
                        ID = Guid.NewGuid().ToString(),
                        METHODNAME = "AGVStatesUpdate",
                        REMARK = "API返回：" + Return,
                        TICKETCODE = "",
                        TYPEID = "25",
                        TYPENAME = "更新AGV状态"
                    });
                    return Json(returnObj, JsonRequestBehavior.AllowGet);
                }
                #endregion

                string returnValue = string.Empty;
                string returnMsg = string.Empty;
                //3、输入参数
                List<string> _parms = new List<string>();
                _parms.Add("@P_taskNo:" + bo.taskNo);
                _parms.Add("@P_aGVCarNo:" + bo.aGVCarNo);
                _parms.Add("@P_aGVSiteId:" + bo.aGVSiteId);
                _parms.Add("@P_palletNo:" + bo.palletNo);
                _parms.Add("@P_status:" + bo.status);
                // msg and define1 are optional and passed through unchecked; this list sends a
                // single define1 taken from the request instead of the two empty defined entries
                // of the first four actions.
                _parms.Add("@P_msg:" + bo.msg);
                _parms.Add("@P_define1:" + bo.define1);
                _parms.Add("@P_UserNo:" + "WebAPI");
                _parms.Add("@P_ReturnValue:");
                _parms.Add("@P_ReturnMSG:");
                //4、执行存储过程
                var ds = SQLdatahelper.ExecuteProc("Proc_AGVStatesUpdate", _parms, out returnValue, out returnMsg);
                // As in TaskStatesUpdate, the result set is ignored and only the code and message
                // decide the response.
                if (returnValue == "0")
                {
                    returnObj.success = true;
                }
                else
                {
                    returnObj.success = false;
                    returnObj.errMsg = returnMsg;
                }
            }
            catch (Exception ex)
            {
                returnObj.success = false;
                returnObj.errMsg = ex.Message;
                logger.Info("TaskStatesUpdate方法异常：" + ex.Message.ToString());
                LogHelper.InsertInterFaceLog(new Base_InterFaceLog()
                {
                    BO = "系统异常",
                    CREATEDATE = DateTime.Now,
                    CREATEOWNER = "WebAPI",
                    ERPCODE = "",
                    ERRORMSG = ex.Message,
                    ID = Guid.NewGuid().ToString(),
                    METHODNAME = "AGVStatesUpdate",
                    REMARK = "更新AGV状态",
                    TICKETCODE = "",
                    TYPEID = "25",
                    TYPENAME = "更新AGV状态"
                });
            }
            string ReturnInfo = SerializeObject(returnObj);
            LogHelper.InsertInterFaceLog(new Base_InterFaceLog()
            {
                BO = strRequest.ToString(),
                CREATEDATE = DateTime.Now,
                CREATEOWNER = "WebAPI",
                ERPCODE = "",
                ERRORMSG = "API返回：" + ReturnInfo,
                ID = Guid.NewGuid().ToString(),
                METHODNAME = "AGVStatesUpdate",
                REMARK = "API返回：" + ReturnInfo,
                TICKETCODE = "",
                TYPEID = "25",
                TYPENAME = "更新AGV状态"
            });
            logger.Info("API返回：" + ReturnInfo);
            logger.Info("----------------------------");

            return Json(returnObj, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Passes station number, pallet number, type and the optional errMsg and define1 to
        /// Proc_WS_ASRS_TV and returns only success and errMsg.
        /// </summary>
        [HttpPost]
        //通知电视显示接口
        public ActionResult WS_ASRS_TV(WS_ASRS_TV bo)
        {
            // errMsg is not set to empty here as in the other actions, so a response carrying no
            // message keeps whatever default BaseReturn gives it.
            BaseReturn returnObj = new BaseReturn();
            returnObj.success = true;
            StringBuilder strRequest = new StringBuilder("");
            try
            {
                logger.Info("更新AGV状态");
                //取接口请求参数值（用这个能获取到，上面的方法获取到的键和值不对应）
                var s_request = System.Web.HttpContext.Current.Request;
                var b = new byte[s_request.InputStream.Length];
                s_request.InputStream.Read(b, 0, (int)s_request.InputStream.Length);
                string str_request_text = System.Text.Encoding.UTF8.GetString(b);
                logger.Info("第二种方式，记录所有的Request如下：");
                string Request2 = SerializeObject(bo);
                logger.Info(Request2);
                strRequest = new StringBuilder(SerializeObject(bo));

                #region  各种校验
                // stnNo, palletNo and type are required; errMsg and define1 are not checked.
                if (string.IsNullOrEmpty(bo.stnNo))
                {
                    returnObj.success = false;
                    returnObj.errMsg += " stnNo不能为空 ";
                }

                if (string.IsNullOrEmpty(bo.palletNo))
                {
                    returnObj.success = false;
                    returnObj.errMsg += " palletNo不能为空 ";
                }

                if (string.IsNullOrEmpty(bo.type))
                {
                    returnObj.success = false;
                    returnObj.errMsg += " type不能为空 ";
                }
                
                if (!returnObj.success)
                {
                    string Return = SerializeObject(returnObj);
                    LogHelper.InsertInterFaceLog(new Base_InterFaceLog()
                    {
                        BO = strRequest.ToString(),
                        CREATEDATE = DateTime.Now,
                        CREATEOWNER = "WebAPI",
                        ERPCODE = "",
                        ERRORMSG = "API返回：" + Return,
                        ID = Guid.NewGuid().ToString(),
                        METHODNAME = "WS_ASRS_TV",
                        REMARK = "通知电视显示接口",
                        TICKETCODE = "",
                        TYPEID = "26",
                        TYPENAME = "通知电视显示接口"
                    });
                    return Json(returnObj, JsonRequestBehavior.AllowGet);
                }
                #endregion

                string returnValue = string.Empty;
                string returnMsg = string.Empty;
                //3、输入参数
                List<string> _parms = new List<string>();
                // The first four names carry no P_ prefix, unlike the rest of this list and the
                // other actions.
                _parms.Add("@palletNo:" + bo.palletNo);
                _parms.Add("@stnNo:" + bo.stnNo);
                _parms.Add("@type:" + bo.type);
                _parms.Add("@errMsg:" + bo.errMsg);
                _parms.Add("@P_define1:" + bo.define1);
                _parms.Add("@P_UserNo:" + "WebAPI");
                _parms.Add("@P_ReturnValue:");
                _parms.Add("@P_ReturnMSG:");
                //4、执行存储过程
                var ds = SQLdatahelper.ExecuteProc("Proc_WS_ASRS_TV", _parms, out returnValue, out returnMsg);
                // Only the code and message are used; the returned data set is not read.
                if (returnValue == "0")
                {
                    returnObj.success = true;
                }
                else
                {
                    returnObj.success = false;
                    returnObj.errMsg = returnMsg;
                }
            }
            catch (Exception ex)
            {
                returnObj.success = false;
                returnObj.errMsg = ex.Message;
                logger.Info("TaskStatesUpdate方法异常：" + ex.Message.ToString());
                LogHelper.InsertInterFaceLog(new Base_InterFaceLog()
                {
                    BO = "系统异常",
                    CREATEDATE = DateTime.Now,
                    CREATEOWNER = "WebAPI",
                    ERPCODE = "",
                    ERRORMSG = ex.Message,
                    ID = Guid.NewGuid().ToString(),
                    METHODNAME = "WS_ASRS_TV",
                    REMARK = "通知电视显示接口",
                    TICKETCODE = "",
                    TYPEID = "26",
                    TYPENAME = "通知电视显示接口"
                });
            }
            string ReturnInfo = SerializeObject(returnObj);
            LogHelper.InsertInterFaceLog(new Base_InterFaceLog()
            {
                BO = strRequest.ToString(),
                CREATEDATE = DateTime.Now,
                CREATEOWNER = "WebAPI",
                ERPCODE = "",
                ERRORMSG = "API返回：" + ReturnInfo,
                ID = Guid.NewGuid().ToString(),
                METHODNAME = "WS_ASRS_TV",
                REMARK = "API返回：" + ReturnInfo,
                TICKETCODE = "",
                TYPEID = "26",
                TYPENAME = "通知电视显示接口"
            });
            logger.Info("API返回：" + ReturnInfo);
            logger.Info("----------------------------");

            return Json(returnObj, JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// Returns an empty string for null and Json.NET's default serialization otherwise, so a
        /// null object logs as an empty BO instead of the JSON text null.
        /// </summary>
        public static string SerializeObject(object obj)
        {
            string str = string.Empty;
            if (obj != null)
            {
                str = JsonConvert.SerializeObject(obj);
            }
            return str;
        }
        /// <summary>
        /// Thin pass-through to Json.NET with default settings; unlike SerializeObject it adds no
        /// null handling of its own.
        /// </summary>
        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
