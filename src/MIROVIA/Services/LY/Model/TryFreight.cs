/*
 * Holds one price row used for a trial freight calculation: from and end weights, unit weight,
 * free weight, price, ratio and charging mode. Only Discount is nullable, so every other number
 * reads 0 when it is unset.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 试算运费价目
    /// </summary>
    public class TryFreight
    {
        public decimal CalRadio { get; set; }
        public string ChargingMode { get; set; }
        public decimal? Discount { get; set; }
        public decimal EndWeight { get; set; }
        public string FeeModelName { get; set; }
        public decimal FreeWeight { get; set; }
        public decimal FromWeight { get; set; }
        public string IsFirstWeightName { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        public decimal UnitWeight { get; set; }
    }
}
