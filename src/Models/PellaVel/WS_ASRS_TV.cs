/*
 * Holds a TV display notice as string properties with no logic; unset fields stay null.
 */
namespace AgvWebApi.Models.PellaVel
{
    /// <summary>
    /// 通知电视显示接口
    /// </summary>
    public class WS_ASRS_TV
    {
        public string stnNo { get; set; }
        public string palletNo { get; set; }
        public string type { get; set; }
        public string errMsg { get; set; }
        public string define1 { get; set; }
    }
}
