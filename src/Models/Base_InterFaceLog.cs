/*
 * Holds one interface-log record as settable properties with no logic or checks; CREATEDATE is a
 * non-nullable DateTime, so it stays DateTime.MinValue when not set.
 */
using System;

namespace AgvWebApi.Models
{
    /// <summary>
    /// 接口日志（BASE_INTERFACELOG）
    /// </summary>
    public class Base_InterFaceLog
    {
        public string ID { get; set; }
        public string TICKETCODE { get; set; }
        public string ERPCODE { get; set; }
        public string TYPEID { get; set; }
        public string METHODNAME { get; set; }
        public string ERRORMSG { get; set; }
        public DateTime CREATEDATE { get; set; }
        public string CREATEOWNER { get; set; }
        public string REMARK { get; set; }
        public string BO { get; set; }
        public string TYPENAME { get; set; }
    }
}
