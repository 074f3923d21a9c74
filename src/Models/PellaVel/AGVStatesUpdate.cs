/*
 * Carries an AGV status report as string-only properties with no logic, so any field the sender
 * omits simply stays null.
 */
namespace AgvWebApi.Models.PellaVel
{
    /// <summary>
    /// 更新AGV状态
    /// </summary>
    public class AGVStatesUpdate
    {
        public string taskNo { get; set; }
        public string aGVCarNo { get; set; }
        public string aGVSiteId { get; set; }
        public string palletNo { get; set; }
        public string status { get; set; }
        public string msg { get; set; }
        public string define1 { get; set; }
    }
}
