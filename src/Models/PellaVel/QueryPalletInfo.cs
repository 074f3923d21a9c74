/*
 * Request to look up a pallet, and a reply that adds a list of SNInfo entries to BaseReturn's
 * fields. Within SNInfo, Qty is a decimal and every other field is a string.
 */
using System.Collections.Generic;

namespace AgvWebApi.Models.PellaVel
{
    /// <summary>
    /// 查询托盘信息
    /// </summary>
    public class QueryPalletInfo
    {
        public string palletNo { get; set; }
        public string type { get; set; }
        public string locationFrom { get; set; }
    }

    public class QueryPalletInfoReturn : BaseReturn
    {
        public List<SNInfo> data { get; set; }
    }

    public class SNInfo
    {
        public string SN { get; set; }
        public string PartNumber { get; set; }
        public decimal Qty { get; set; }
        public string BN { get; set; }
    }
}
