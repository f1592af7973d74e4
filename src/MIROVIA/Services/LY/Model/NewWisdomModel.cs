using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class NewWisdomModel
    {
        /// <summary>
        /// 轨迹查询请求体
        /// </summary>
        public class Data
        {
            /// <summary>
            /// 运单
            /// </summary>
            public Shipment shipment { get; set; }
        }

        /// <summary>
        /// 运单（轨迹查询）
        /// </summary>
        public class Shipment
        {
            /// <summary>
            /// 物流单号
            /// </summary>
            public string shipment_id { get; set; }
            /// <summary>
            /// 语言
            /// </summary>
            public string language { get; set; }
        }
    }
}
