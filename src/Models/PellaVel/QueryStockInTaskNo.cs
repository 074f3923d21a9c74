/*
 * Request for a transport task number for a pallet and its source location, with a reply that adds
 * taskNo and lineId to BaseReturn.
 */
namespace AgvWebApi.Models.PellaVel
{
    /// <summary>
    /// WCS获取搬运任务号
    /// </summary>
    public class QueryStockInTaskNo
    {
        public string palletNo { get; set; }
        public string locationFrom { get; set; }
        public string stationType { get; set; }
    }

    public class QueryStockInTaskNoReturn : BaseReturn
    {
        public string taskNo { get; set; }
        public string lineId { get; set; }
    }
}
