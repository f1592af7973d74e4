/*
 * Goods fields held as strings: price unit, goodsNameEn, goodsNameCn and SKU; none are checked
 * here.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 速鸟下单的商品
    /// </summary>
    public class orderGoodsList
    {
        public string priceUnit { get; set; }
        public string goodsNameEn { get; set; }
        public string goodsNameCn { get; set; }
        public string goodsSku { get; set; }
    }
}
