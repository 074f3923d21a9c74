/*
 * Plain data holder for an AGV callback request: every member is a settable string with no
 * validation or defaults, so a field that is never set stays null.
 */
namespace AgvWebApi.Models
{
    /// <summary>
    /// AGV回调请求参数
    /// </summary>
    public class RequsetParam
    {
        public string reqCode { get; set; }
        public string reqTime { get; set; }
        public string clientCode { get; set; }
        public string tokenCode { get; set; }
        public string interfaceName { get; set; }
        public string method { get; set; }
        public string taskCode { get; set; }
        public string wbCode { get; set; }
        public string podCode { get; set; }
        public string areaCode { get; set; }
        public string materialLot { get; set; }
        public string currentPositionCode { get; set; }
        /// <summary>
        /// data is kept as a raw string rather than parsed into an object.
        /// </summary>
        public string data { get; set; }
    }
}
