/*
 * Wraps a list of express ids; the list itself may be null.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 快递Id集合
    /// </summary>
    public class ExpressIdModel
    {
        public List<long> ExpressIds { get; set; }
    }
}
