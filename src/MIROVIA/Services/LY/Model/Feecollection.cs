/*
 * Groups the charge items of one result; every amount is a string, so callers must parse it before
 * doing arithmetic.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 费用集合
    /// </summary>
    public class Feecollection
    {
        /// <summary>
        /// No property has a default, so a charge that is never set stays null rather than zero.
        /// </summary>
        public string CustomsClearanceFee { get; set; }
        public string DeliveryCharge { get; set; }
        public string ExtrasAmount { get; set; }
        public string FumigationCost { get; set; }
        public string InsuranceCost { get; set; }
        public string PackingCharge { get; set; }
        public string PayCharge { get; set; }
        public string SST { get; set; }
        public string SpecialOperationFee { get; set; }
        public string Tax { get; set; }
    }
}
