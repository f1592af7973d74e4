/*
 * Wraps a single express number; instances fill batchtExpressCollection in BatchExpressModel.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 批量预报的快递
    /// </summary>
    public class BatchForecastExpressModel
    {
        public string ExpressNO { get; set; }
    }
}
