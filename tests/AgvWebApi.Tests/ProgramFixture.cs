/*
 * Starts the program by running start.sh from the repository root, waits until both the web server
 * and the database answer, and stops it on Dispose. Root is found by walking up from the test
 * binary's directory to the first folder holding start.sh. Tests reach the server through Http and
 * the database through Query, which opens a new SqlClient connection on each call using the WMS
 * connection string from the test config.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace AgvWebApi.Tests
{
    /// <summary>
    /// 按 README 的方式（start.sh）启动程序和 SQL Server 替身，测试结束时停止
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        public const string BaseUrl = "http://127.0.0.1:8080/";
        public readonly string Root;
        public readonly HttpClient Http = new HttpClient { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromMinutes(2) };
        readonly Process start;

        public ProgramFixture()
        {
            Root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(Root, "start.sh"))) Root = Path.GetDirectoryName(Root.TrimEnd('/'));
            start = Process.Start(new ProcessStartInfo("bash", "start.sh") { WorkingDirectory = Root, UseShellExecute = false });
            // Polls once a second; exceptions from a server or database that is not up yet are
            // ignored for the first 120 attempts, after which one propagates and fixture
            // construction fails.
            for (int i = 0; ; i++)
            {
                try
                {
                    // SELECT 1 returning one row proves the database accepts connections, not only
                    // the web server.
                    if (Http.GetAsync("").Result.IsSuccessStatusCode && Query("SELECT 1").Count == 1) break;
                }
                catch (Exception) when (i < 120) { }
                Thread.Sleep(1000);
            }
        }

        public string Post(string url, string body, string contentType)
        {
            // Blocks on .Result and returns the body whatever the status code, so error replies
            // still reach the JSON checks.
            return Http.PostAsync(url, new StringContent(body, Encoding.UTF8, contentType)).Result.Content.ReadAsStringAsync().Result;
        }

        public string PostJson(string url, string json)
        {
            return Post(url, json, "application/json");
        }

        /// <summary>
        /// 通过 SqlClient 读回数据库中的行
        /// </summary>
        public List<object[]> Query(string sql)
        {
            var rows = new List<object[]>();
            using (var conn = new SqlConnection(ConfigurationManager.ConnectionStrings["WMS"].ConnectionString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        // Each row is copied into its own array sized by FieldCount; NULL columns
                        // come back as DBNull.Value.
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        public void Dispose()
        {
            // Sends SIGTERM to the bash process started in the constructor, then waits up to 30
            // seconds for it to exit.
            Process.Start("kill", "-TERM " + start.Id).WaitForExit();
            start.WaitForExit(30000);
        }
    }
}
