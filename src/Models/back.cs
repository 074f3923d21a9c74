/*
 * Result of an AGV callback, with code, message and request code all kept as strings.
 */
namespace AgvWebApi.Models
{
    /// <summary>
    /// AGV回调返回结果
    /// </summary>
    public class back
    {
        public string code { get; set; }
        public string message { get; set; }
        public string reqCode { get; set; }
    }
}
