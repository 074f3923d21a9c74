/*
 * Checks that LogHelper.Log and LogHelper.NewLog append text to a per-day file under the Path app
 * setting.
 */
using AgvWebApi.Common;
using System;
using System.Configuration;
using System.IO;
using Xunit;

namespace AgvWebApi.Tests
{
    public class LogHelperTests
    {
        [Fact]
        public void Log_and_NewLog_write_the_days_file_under_Path()
        {
            string path = ConfigurationManager.AppSettings["Path"];
            // The Guid makes the text unique, so Contains proves this run wrote it.
            string text = "日志测试 " + Guid.NewGuid();

            LogHelper.Log(text);
            // Log's file sits under the app base directory, named by GetFileName with today's
            // date.
            string file = AppDomain.CurrentDomain.BaseDirectory + path + "/" + LogHelper.GetFileName();
            Assert.EndsWith(DateTime.Now.ToString("yyyy-MM-dd") + ".log", file);
            Assert.Contains(text, File.ReadAllText(file));

            // NewLog 的 Path 相对于当前目录，且不创建目录
            Directory.CreateDirectory(path);
            LogHelper.NewLog(text);
            // NewLog's file name is joined to Path with no separator added, so Path carries its
            // own trailing separator.
            Assert.Contains(text, File.ReadAllText(path + DateTime.Now.ToString("yyyy-MM-dd") + ".txt"));
        }
    }
}
