using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 柜子视图模型
    /// </summary>
    public class V_ContainerModel
    {
        /// <summary>
        /// 船名航次
        /// </summary>
        public string CMHC { get; set; }

        /// <summary>
        /// CabinetTypeName
        /// </summary>
        public string CabinetTypeName { get; set; }

        /// <summary>
        /// 目的港
        /// </summary>
        public string EndPortName { get; set; }

        /// <summary>
        /// 汇率
        /// </summary>
        public decimal? ExchangeRate { get; set; }

        /// <summary>
        /// 外部柜号
        /// </summary>
        public string ExternalNO { get; set; }

        /// <summary>
        /// FeeCollection
        /// </summary>
        public List<ContainerFeeModel> FeeCollection { get; set; }

        /// <summary>
        /// 起运港
        /// </summary>
        public string FromPortName { get; set; }

        /// <summary>
        /// 装柜日期
        /// </summary>
        public DateTime? LoadingDate { get; set; }

        /// <summary>
        /// 开船日期
        /// </summary>
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// WayBillCollection
        /// </summary>
        public List<ContainerWayBillVolumeModel> WayBillCollection { get; set; }
        /// <summary>
        /// 柜子ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 自编名称
        /// </summary>
        public string InsideNO { get; set; }
        /// <summary>
        /// 目的港ID
        /// </summary>
        public long? EndPortId { get; set; }
        /// <summary>
        /// 运输方式ID
        /// </summary>
        public long? ShippingMethodId { get; set; }
        /// <summary>
        /// 仓库ID
        /// </summary>
        public long? STOCKID { get; set; }
        /// <summary>
        /// 柜子照片
        /// </summary>
        public List<CabinetPhotoModel> CabinetPhotoModelCollection { get; set; }
        /// <summary>
        /// 柜子附件
        /// </summary>
        public List<CabinetPhotoModel> FileCollection { get; set; }
    }
}
