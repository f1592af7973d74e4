/*
 * Describes one express parcel tied to a waybill: the customer it belongs to, its express id and
 * number, group, post station and shelf, goods name and value, marks, counts, weight, volume and
 * dimensions, status, storage date, remarks, size and a list of express photos. WayBillId links
 * the parcel to its waybill, and WayBillModel.ExpressCollection holds these records as a list.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单快递
    /// </summary>
    public class WayBillExpressModel
    {
        public long? CustomerId { get; set; }
        public string CustomerName { get; set; }
        public string CustomerNumber { get; set; }
        public long? ExpressId { get; set; }
        public string ExpressNO { get; set; }
        public long? GroupId { get; set; }
        public string PostStationNumber { get; set; }
        public string ShelfNO { get; set; }
        public string GoodsName { get; set; }
        /// <summary>
        /// The list has no initializer, so it is null until some caller assigns it; code reading it
        /// must handle null.
        /// </summary>
        public List<ExpressPhotoModel> expressPhotoModels { get; set; }
        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }

        /// <summary>
        /// 件数
        /// </summary>
        public int? QTY { get; set; }

        /// <summary>
        /// 体积
        /// </summary>
        public decimal? Volume { get; set; }

        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }
        /// <summary>
        /// Length, Width and Height are separate nullable decimals while Size is a free string, and
        /// QTY and PCS both carry the 件数 label; nothing in this class keeps these pairs in step.
        /// </summary>
        public decimal? Length { get; set; }
        public decimal? Width { get; set; }
        public decimal? Height { get; set; }
        public long? WayBillId { get; set; }
        /// <summary>
        /// 主键ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 快递状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// StorageDate is a string rather than a DateTime, so no date format is enforced here.
        /// </summary>
        public string StorageDate { get; set; }
        public decimal? GoodsValue { get; set; }
        /// <summary>
        /// 件数
        /// </summary>
        public int? PCS { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// Size
        /// </summary>
        public string Size { get; set; }
    }
}
