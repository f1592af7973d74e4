/*
 * Holds extension data for one container as flat properties: company and contact text, notes,
 * delivery details and goods totals. ContainerModel exposes it through ExtendInfo. Nothing is
 * initialized, so strings and nullable values start as null.
 */
using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 柜子扩展信息（T_SAL_CONTAINER_ZG_EXTEND）
    /// </summary>
    public class ContainerExtendModel
    {
        /// <summary>
        /// 订舱公司
        /// </summary>
        public string BookingCompany { get; set; }

        /// <summary>
        /// 清关公司
        /// </summary>
        public string ClearanceCompany { get; set; }

        /// <summary>
        /// 发货方
        /// </summary>
        public string Shipments { get; set; }

        /// <summary>
        /// 工厂
        /// </summary>
        public string Plant { get; set; }
        /// <summary>
        /// Nullable, so an unset cost stays null rather than zero.
        /// </summary>
        public decimal? BusinessCost { get; set; }
        public string ClearanceNote { get; set; }
        public string ConsigneeAddress { get; set; }
        public string Consignees { get; set; }
        public string ConsigneesPhone { get; set; }
        public string ContainerLoadingAddress { get; set; }
        public string DeclareInfo { get; set; }
        /// <summary>
        /// The only date-typed field here; it is nullable, so the date can be absent.
        /// </summary>
        public DateTime? DeliveryDate { get; set; }
        public string DeliveryMethod { get; set; }
        public string DeliveryNote { get; set; }
        public string DismantlingCompany { get; set; }
        public string FT { get; set; }
        public string FeCompanyAndExpenses { get; set; }
        public string FilesNote { get; set; }
        public string GoodsName { get; set; }
        /// <summary>
        /// GoodsQty, GoodsVolume and GoodsWeight are nullable decimals, so null means no value,
        /// distinct from a recorded zero.
        /// </summary>
        public decimal? GoodsQty { get; set; }
        public decimal? GoodsVolume { get; set; }
        public decimal? GoodsWeight { get; set; }
        public string InsuranceCompaniesAndFees { get; set; }
        public string SONumber { get; set; }
        public string Trailer { get; set; }
    }
}
