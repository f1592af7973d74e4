/*
 * Holds one sign-for photo of a delivery order: its image location plus nullable ids linking it to
 * that order.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 派送单签收照片
    /// </summary>
    public class DeliveryOrderPhotoModel
    {
        public long? Id { get; set; }
        public string ImageUri { get; set; }
        public long? TABLEDATAID { get; set; }
        public long? DeliveryOrderID { get; set; }
    }
}
