using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 返佣运单
    /// </summary>
    public class ReturnCommissionWaybillModel : BaseModel
    {
        public string ReturnCommissionStatus { get; set; }
        public DateTime? CreateDate { get; set; }
        public decimal? RebatePrice { get; set; }
        public decimal? ReturnCommissionAmount { get; set; }
        public string SysMBOL { get; set; }
    }
}
