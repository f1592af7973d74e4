using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 请款单柜子费用
    /// </summary>
    public class PContainerFee
    {
        /// <summary>
        /// 金额
        /// </summary>
        public string Amount { get; set; }

        /// <summary>
        /// 船名航次
        /// </summary>
        public string CMHC { get; set; }

        /// <summary>
        /// CabinetTypeName
        /// </summary>
        public string CabinetTypeName { get; set; }

        /// <summary>
        /// 币种名称
        /// </summary>
        public string CurrencyName { get; set; }

        /// <summary>
        /// DisVolume
        /// </summary>
        public decimal? DisVolume { get; set; }

        /// <summary>
        /// 目的港
        /// </summary>
        public string EndPortName { get; set; }

        /// <summary>
        /// 预计到港日期
        /// </summary>
        public string EstimatedArrivalDate { get; set; }

        /// <summary>
        /// FeeAmount
        /// </summary>
        public string FeeAmount { get; set; }

        /// <summary>
        /// FeeTypeName
        /// </summary>
        public string FeeTypeName { get; set; }

        /// <summary>
        /// 起运港
        /// </summary>
        public string FromPortName { get; set; }

        /// <summary>
        /// LadingNo
        /// </summary>
        public string LadingNo { get; set; }

        /// <summary>
        /// Proportion
        /// </summary>
        public string Proportion { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// 开船日期
        /// </summary>
        public string StartDate { get; set; }

        /// <summary>
        /// TotalVolume
        /// </summary>
        public decimal? TotalVolume { get; set; }

        /// <summary>
        /// WayBillNumber
        /// </summary>
        public string WayBillNumber { get; set; }
    }
}
