/*
 * Common reply shape shared by the replies: a success flag and an error message.
 */
namespace AgvWebApi.Models.PellaVel
{
    /// <summary>
    /// 接口返回基类
    /// </summary>
    public class BaseReturn
    {
        public bool success { get; set; }
        public string errMsg { get; set; }
    }
}
