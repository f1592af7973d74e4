/*
 * Extends V_WayBillModel with one nullable integer, Account, and adds no logic.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class SuNiaoWayBillModel : V_WayBillModel
    {
        public int? Account { get; set; }
    }
}
