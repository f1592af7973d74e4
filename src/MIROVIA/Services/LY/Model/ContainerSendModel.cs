using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 装柜派送单模型（柜子及其派送运单）
    /// </summary>
    public class ContainerSendModel
    {
        /// <summary>
        /// 船名航次
        /// </summary>
        public string CMHC { get; set; }

        /// <summary>
        /// 预计到港日期
        /// </summary>
        public string EstimatedArrivalDate { get; set; }

        /// <summary>
        /// 预计开船日期
        /// </summary>
        public string ExpectedDeliveryDate { get; set; }

        /// <summary>
        /// 外部柜号
        /// </summary>
        public string ExternalNO { get; set; }

        /// <summary>
        /// 柜号
        /// </summary>
        public string InsideNO { get; set; }

        /// <summary>
        /// 装柜日期
        /// </summary>
        public string LoadingDate { get; set; }

        /// <summary>
        /// PhotoCollection
        /// </summary>
        public List<SignForModel> PhotoCollection { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// SendWayBillCollection
        /// </summary>
        public List<SendWaybillModel> SendWayBillCollection { get; set; }

        /// <summary>
        /// 提单号
        /// </summary>
        public string TitleNO { get; set; }

        /// <summary>
        /// 柜子ID
        /// </summary>
        public long? Id { get; set; }
    }
}
