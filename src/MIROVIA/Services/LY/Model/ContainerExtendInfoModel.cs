using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 柜子扩展信息
    /// </summary>
    public class ContainerExtendInfoModel
    {
        /// <summary>
        /// BookingCompany
        /// </summary>
        public string BookingCompany { get; set; }
        /// <summary>
        /// BusinessCost
        /// </summary>
        public string BusinessCost { get; set; }
        /// <summary>
        /// ClearanceCompany
        /// </summary>
        public string ClearanceCompany { get; set; }
        /// <summary>
        /// ClearanceNote
        /// </summary>
        public string ClearanceNote { get; set; }
        /// <summary>
        /// ConsigneeAddress
        /// </summary>
        public string ConsigneeAddress { get; set; }
        /// <summary>
        /// 收货人
        /// </summary>
        public string Consignees { get; set; }
        /// <summary>
        /// ConsigneesPhone
        /// </summary>
        public string ConsigneesPhone { get; set; }
        /// <summary>
        /// ContainerLoadingAddress
        /// </summary>
        public string ContainerLoadingAddress { get; set; }
        /// <summary>
        /// DeclareInfo
        /// </summary>
        public string DeclareInfo { get; set; }
        /// <summary>
        /// 派送日期
        /// </summary>
        public string DeliveryDate { get; set; }
        /// <summary>
        /// DeliveryMethod
        /// </summary>
        public string DeliveryMethod { get; set; }
        /// <summary>
        /// DeliveryNote
        /// </summary>
        public string DeliveryNote { get; set; }
        /// <summary>
        /// DismantlingCompany
        /// </summary>
        public string DismantlingCompany { get; set; }
        /// <summary>
        /// FeCompanyAndExpenses
        /// </summary>
        public string FeCompanyAndExpenses { get; set; }
        /// <summary>
        /// FilesNote
        /// </summary>
        public string FilesNote { get; set; }
        /// <summary>
        /// FT
        /// </summary>
        public string FT { get; set; }
        /// <summary>
        /// 品名
        /// </summary>
        public string GoodsName { get; set; }
        /// <summary>
        /// GoodsQty
        /// </summary>
        public string GoodsQty { get; set; }
        /// <summary>
        /// GoodsVolume
        /// </summary>
        public string GoodsVolume { get; set; }
        /// <summary>
        /// GoodsWeight
        /// </summary>
        public string GoodsWeight { get; set; }
        /// <summary>
        /// InsuranceCompaniesAndFees
        /// </summary>
        public string InsuranceCompaniesAndFees { get; set; }
        /// <summary>
        /// Plant
        /// </summary>
        public string Plant { get; set; }
        /// <summary>
        /// Shipments
        /// </summary>
        public string Shipments { get; set; }
        /// <summary>
        /// SONumber
        /// </summary>
        public string SONumber { get; set; }
        /// <summary>
        /// Trailer
        /// </summary>
        public string Trailer { get; set; }
    }
}
