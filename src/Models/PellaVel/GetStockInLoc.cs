/*
 * Request for an inbound storage location, and a reply that adds loc to the shared success flag
 * and error message.
 */
namespace AgvWebApi.Models.PellaVel
{
    /// <summary>
    /// WCS获取入库库位号
    /// </summary>
    public class GetStockInLoc
    {
        public string taskNo { get; set; }
        public string palletNo { get; set; }
        public string lineId { get; set; }
    }

    public class GetStockInLocReturn : BaseReturn
    {
        public string loc { get; set; }
    }
}
