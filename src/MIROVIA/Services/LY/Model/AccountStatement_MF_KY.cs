using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 对账单模型（MF_KY）
    /// </summary>
    public class AccountStatement_MF_KY
    {
        /// <summary>
        /// BegEndDate
        /// </summary>
        public string BegEndDate { get; set; }

        /// <summary>
        /// 公司名称
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// WaybillVoluemList
        /// </summary>
        public List<AccountStatementWaybill_MF_KY> WaybillVoluemList { get; set; }
    }
}
