using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户报表
    /// </summary>
    public class CustomerReportModel
    {

        public decimal? BalanceAmount { get; set; }
        public string Code { get; set; }
        public string CountryName { get; set; }
        public DateTime? CreateDate { get; set; }
        public string ExpressInWarehouse { get; set; }
        public decimal? FLAmount { get; set; }
        public string FSTAR { get; set; }
        public string FirstOrderDuration { get; set; }
        public long? Id { get; set; }
        public string LastOrderDuration { get; set; }
        public string Name { get; set; }
        public int? OrderCount { get; set; }
        public int? ReferrCount { get; set; }
        public string ReferrerName { get; set; }
        public string Remarks { get; set; }
        public string SaleerName { get; set; }
        public string SendingFrequency { get; set; }
        public decimal? TotalConsume { get; set; }
        public decimal? TotalVolume { get; set; }
    }
}
