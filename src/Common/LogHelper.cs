/*
 * Writes timestamped log lines to per-day files under the folder named by the "Path" app setting,
 * and also records structured interface logs in a database table. NewLog appends straight to a
 * dated .txt file. Log takes a shared lock, makes sure the folder exists, asks GetFileName for the
 * current .log file, appends the line there, and passes the same text to log4net. GetFileName
 * moves on to numbered files once a day's file grows past 10 MB. InsertInterFaceLog runs a
 * parameterized insert through DapperHelper, and GetSerializeString turns objects into JSON for
 * those records.
 */
using AgvWebApi.Models;
using AgvWebApi.sql;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.IO;

namespace AgvWebApi.Common
{
    /// <summary>
    /// 日志帮助类
    /// </summary>
    public class LogHelper
    {
        //写入report log
        public static void NewLog(string str)
        {
            // The setting is used as a raw prefix, not joined to the base directory as in Log. The
            // file name is appended without a separator, so the value must end with one. If the
            // setting is missing, ToString on null throws.
            string path = ConfigurationManager.AppSettings["Path"].ToString();
            // AppendText creates the file if it does not exist, so there is one yyyy-MM-dd.txt
            // file per day. This method does not take logLock.
            using (StreamWriter sw = File.AppendText(path + DateTime.Now.ToString("yyyy-MM-dd") + ".txt"))
            {
                string datetimestr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + str;
                sw.WriteLine(datetimestr);
            }
        }



        #region log4.net 日志

        /// <summary>
        /// Where these entries end up depends on the log4net configuration for the "INFO" logger.
        /// </summary>
        private static log4net.ILog logger = log4net.LogManager.GetLogger("INFO");

        /// <summary>
        /// All Log calls share this static lock, so lines from different threads in this process
        /// are written one at a time.
        /// </summary>
        private static readonly object logLock = new object();

        public static void Log(string info)
        {
            info = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ":  " + info;
            // Choosing the file in GetFileName and writing to it happen under the same lock.
            // Because of that, another Log call cannot change a file's size between the check and
            // the write.
            lock (logLock)
            {
                string path = AppDomain.CurrentDomain.BaseDirectory + ConfigurationManager.AppSettings["Path"].ToString();
                string fileName;
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                // GetFileName builds the same folder path again on its own.
                fileName = GetFileName();
                if (File.Exists(path + "/" + fileName))
                {
                    FileStream fs1 = new FileStream(path + "/" + fileName, FileMode.Append);
                    StreamWriter sw1 = new StreamWriter(fs1);
                    sw1.WriteLine(info.ToString());
                    sw1.Close();
                    fs1.Close();
                }
                else
                {
                    FileStream fs = new FileStream(path + "/" + fileName, FileMode.Create);
                    StreamWriter sw = new StreamWriter(fs);
                    sw.WriteLine(info.ToString());
                    sw.Close();
                    fs.Close();
                }
                // log4net receives the text with the timestamp already added.
                logger.Info(info);
            }
        }

        /// <summary>
        ///获取按日期格式化的日志文件名
        /// </summary>
        /// <returns></returns>
        public static string GetFileName()
        {
            string fileFullName = string.Empty;
            string path = AppDomain.CurrentDomain.BaseDirectory + ConfigurationManager.AppSettings["Path"].ToString();
            string fileName = DateTime.Now.ToString("yyyy-MM-dd") + ".log";

            // Candidates are tried in order: yyyy-MM-dd.log, then yyyy-MM-dd1.log,
            // yyyy-MM-dd2.log, and so on. The first one that is missing or at most 10,485,760
            // bytes is chosen. Example: if the base file is 11 MB and the "1" file is 3 MB, the
            // "1" file is returned.
            for (int i = 1; i < 9999; i++)
            {
                if (File.Exists(path + "/" + fileName))
                {
                    FileInfo fInfo = new FileInfo(path + "/" + fileName);
                    if (fInfo.Length > 10 * 1024 * 1024)//10MB
                    {
                        fileName = DateTime.Now.ToString("yyyy-MM-dd") + i.ToString() + ".log";
                    }
                    else
                    {
                        fileFullName = fileName;
                        break;
                    }
                }
                else
                {
                    fileFullName = fileName;
                    break;
                }
            }
            // If all 9998 candidates are over the limit, the method falls back to the base name.
            if (string.IsNullOrEmpty(fileFullName))
            {
                fileFullName = DateTime.Now.ToString("yyyy-MM-dd") + ".log";
            }
            return fileFullName;
        }
        #endregion

        /// <summary>
        /// 写入接口日志
        /// </summary>
        /// <param name="bo">接口日志</param>
        public static int InsertInterFaceLog(Base_InterFaceLog bo)
        {
            // Each @ parameter name has to match a member of bo that DapperHelper.Execute can
            // bind.
            string sql = $@" insert into dbo.BASE_INTERFACELOG (
                                                      ID,
                                                      TICKETCODE,
                                                      ERPCODE,
                                                      TYPEID,
                                                      METHODNAME,
                                                      ERRORMSG,
                                                      CREATEDATE,
                                                      CREATEOWNER,
                                                      REMARK,
                                                      BO,
                                                      TYPENAME
                                                  ) 
                                                  values (
                                                      @ID,
                                                      @TICKETCODE,
                                                      @ERPCODE,
                                                      @TYPEID,
                                                      @METHODNAME,
                                                      @ERRORMSG,
                                                      @CREATEDATE,
                                                      @CREATEOWNER,
                                                      @REMARK,
                                                      @BO,
                                                      @TYPENAME
                                                  )  ";


            // Whatever int DapperHelper.Execute returns is passed back unchanged.
            return DapperHelper.Execute(sql, bo);
        }

        public static string GetSerializeString(object bo)
        {
            // Null input gives an empty string. If serialization throws, the error message is
            // returned instead, so the calling logging code never sees an exception from this
            // method.
            try
            {
                string s = string.Empty;
                if (bo != null)
                {
                    s = JsonConvert.SerializeObject(bo);
                }
                return s;
            }
            catch (Exception ex)
            {
                return "Log error: " + ex.Message;
            }
        }

    }


}
