/*
 * Adds nothing to V_WayBillModel; it only gives that model a separate type name.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class FlashExpressWayBillModel : V_WayBillModel
    {
    }
}
