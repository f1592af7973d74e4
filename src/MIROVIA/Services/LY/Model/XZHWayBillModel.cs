/*
 * Adds company, customer name, salesperson ID and status to the members inherited from BaseModel.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class XZHWayBillModel : BaseModel
    {
        public string Company { get; set; }
        public string CustomerName { get; set; }
        public long? SalerId { get; set; }
        public string Status { get; set; }
    }
}
