/*
 * Plain data holder for one currency record with a nullable identifier, exchange rate and text
 * fields, and no logic of its own.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 币别
    /// </summary>
    public class CurrencyModel
    {
        public string CalculateType { get; set; }
        public string CurrencyDate { get; set; }
        /// <summary>
        /// Nullable, so a missing exchange rate stays null rather than zero.
        /// </summary>
        public decimal? ExchangeRate { get; set; }
        public string ForbidStatus { get; set; }
        /// <summary>
        /// 主键ID
        /// </summary>
        public long? Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// 单号
        /// </summary>
        public string Number { get; set; }
        public string SysMBOL { get; set; }
    }
}
