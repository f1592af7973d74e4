using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 对账单
    /// </summary>
    public class AccountStatementModel : BaseModel
    {
        /// <summary>
        /// CompanyName
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>
        /// UnpackingDate
        /// </summary>
        public string UnpackingDate { get; set; }
        /// <summary>
        /// v_ReceivableModels
        /// </summary>
        public List<WaybillReceivableModel> v_ReceivableModels { get; set; }
        /// <summary>
        /// v_WayBillModels
        /// </summary>
        public List<V_WayBillModel> v_WayBillModels { get; set; }
    }
}
