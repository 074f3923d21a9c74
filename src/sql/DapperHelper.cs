/*
 * Runs one parameterized SQL statement through Dapper on a new connection built from
 * SQLdatahelper's connection string, returning the affected row count.
 */
using Dapper;
using System.Data.SqlClient;

namespace AgvWebApi.sql
{
    /// <summary>
    /// Dapper 数据访问帮助类
    /// </summary>
    public class DapperHelper
    {
        /// <summary>
        /// 执行带参数的SQL语句，返回受影响的行数
        /// </summary>
        public static int Execute(string sql, object param)
        {
            using (SqlConnection conn = new SqlConnection(SQLdatahelper.ConnectionString))
            {
                return conn.Execute(sql, param);
            }
        }
    }
}
