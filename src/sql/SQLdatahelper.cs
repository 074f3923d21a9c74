/*
 * Gives ADO.NET access to SQL Server through the WMS connection string in config. ExecuteSql runs
 * a raw statement and returns rows affected, and ExecuteProc runs a stored procedure whose inputs
 * arrive as "@name:value" strings. Each call opens and disposes its own connection, so calls share
 * no state.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace AgvWebApi.sql
{
    /// <summary>
    /// SQL Server 数据访问帮助类
    /// </summary>
    public class SQLdatahelper
    {
        /// <summary>
        /// Read from config on every access; when no WMS entry exists, the indexer gives null and
        /// this getter throws NullReferenceException.
        /// </summary>
        public static string ConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["WMS"].ConnectionString; }
        }

        /// <summary>
        /// 执行SQL语句，返回受影响的行数
        /// </summary>
        public static int ExecuteSql(string sql)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 执行存储过程，参数格式为 "@名称:值"；@P_ReturnValue、@P_ReturnMSG 为输出参数
        /// </summary>
        public static DataSet ExecuteProc(string procName, List<string> parms, out string returnValue, out string returnMsg)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            using (SqlCommand cmd = new SqlCommand(procName, conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                foreach (string parm in parms)
                {
                    // Splits at the first colon only, so "@P_a:b:c" gives name "@P_a" and value
                    // "b:c"; an item without a colon makes Substring throw.
                    int i = parm.IndexOf(':');
                    string name = parm.Substring(0, i);
                    if (name == "@P_ReturnValue" || name == "@P_ReturnMSG")
                    {
                        // The value part is ignored for these two, yet both must be in the list,
                        // because both are read back after the call.
                        cmd.Parameters.Add(name, SqlDbType.NVarChar, 4000).Direction = ParameterDirection.Output;
                    }
                    else
                    {
                        cmd.Parameters.Add(name, SqlDbType.NVarChar, 4000).Value = parm.Substring(i + 1);
                    }
                }
                DataSet ds = new DataSet();
                // Fill opens and closes the connection itself and collects every result set;
                // output values can be read only after it returns.
                new SqlDataAdapter(cmd).Fill(ds);
                returnValue = cmd.Parameters["@P_ReturnValue"].Value.ToString();
                returnMsg = cmd.Parameters["@P_ReturnMSG"].Value.ToString();
                return ds;
            }
        }
    }
}
