/*
 * Describes one declared goods line as flat nullable fields. Most are text codes, names and links;
 * two values are whole numbers and the quantity and unit weights are decimals. The class has no
 * behaviour, and any field may be null.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class ShenBaoXinXiList
    {
        /// <summary>
        /// Names are lower camel case, so renaming one changes the key under which a serializer
        /// that binds by exact name reads or writes it.
        /// </summary>
        public string asin { get; set; }
        public string boxNo { get; set; }
        public string brandType { get; set; }
        public string caiZhiCn { get; set; }
        public string caiZhiEn { get; set; }
        public string cargoModel { get; set; }
        public string characteristic { get; set; }
        public string distribution { get; set; }
        public string fnsku { get; set; }
        public string imageUrl { get; set; }
        public string innerContext { get; set; }
        public string originName { get; set; }
        public string purchaseOrderNumber { get; set; }
        public string remark { get; set; }
        public string salesAddress { get; set; }
        public string salesUrl { get; set; }
        public string secUnitCode { get; set; }
        public string shenBaoBiZhong { get; set; }
        /// <summary>
        /// Stored as int?, so only whole values fit; assigning a decimal needs an explicit cast,
        /// which drops the fraction.
        /// </summary>
        public int? shenBaoDanJia { get; set; }
        public string shenBaoHaiGuanBianMa { get; set; }
        public string shenBaoInHaiGuanBianMa { get; set; }
        /// <summary>
        /// Also int?, with the same whole-number limit as the field above.
        /// </summary>
        public int? shenBaoJinE { get; set; }
        public string shenBaoPinMing { get; set; }
        /// <summary>
        /// Decimal?, unlike the two int? values, so fractional amounts are kept.
        /// </summary>
        public decimal? shenBaoShuLiang { get; set; }
        public string sku { get; set; }
        public string taxCode { get; set; }
        public string tradeMark { get; set; }
        public string unit { get; set; }
        public decimal? unitGrossWeight { get; set; }
        public decimal? unitNetWeight { get; set; }
        public string yongTuCn { get; set; }
        public string yongTuEn { get; set; }
        public string zhongWenPinMing { get; set; }
    }
}
