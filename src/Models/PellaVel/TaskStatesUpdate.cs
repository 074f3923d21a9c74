/*
 * Task state report with pallet and error text; its reply adds nothing to BaseReturn's success
 * flag and error message.
 */
namespace AgvWebApi.Models.PellaVel
{
    /// <summary>
    /// WCS任务状态反馈
    /// </summary>
    public class TaskStatesUpdate
    {
        public string taskNo { get; set; }
        public string palletNo { get; set; }
        public string state { get; set; }
        public string errMsg { get; set; }
    }

    public class TaskStatesUpdateReturn : BaseReturn
    {
    }
}
