/*
 * Groups 32 settable properties with camelCase names, so a serializer that keeps names as declared
 * emits exactly these keys. Numbers and flags are nullable, so an unset value stays null instead
 * of defaulting to zero or false. Nothing here computes or checks relations between fields, such
 * as between the several weight properties.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class DanJian
    {
        public string batteryTypeCode { get; set; }
        public string boxNo { get; set; }
        public decimal? chang { get; set; }
        public string classification { get; set; }
        public decimal? gao { get; set; }
        /// <summary>
        /// A decimal, so fractional quantities are allowed, unlike the int counts origBoardNum and
        /// palletCount.
        /// </summary>
        public decimal? innerQty { get; set; }
        public string innerType { get; set; }
        public decimal? kuan { get; set; }
        public string origAddress { get; set; }
        public int? origBoardNum { get; set; }
        public string origCarrierName { get; set; }
        public string origCarrierNo { get; set; }
        public decimal? origChargeWeight { get; set; }
        public string origClientName { get; set; }
        public string origClientNo { get; set; }
        public string origFbaId { get; set; }
        public string origFbaWarehouseCode { get; set; }
        public string origGoodsName { get; set; }
        public string origNewReferenceNo { get; set; }
        public string origNote { get; set; }
        public string origOtherNo1 { get; set; }
        public string origRecipientName { get; set; }
        public string origRecipientTel { get; set; }
        public string origReferenceId { get; set; }
        public string origSendChannelName { get; set; }
        public decimal? origSquareWeight { get; set; }
        public decimal? origVolumeWeight { get; set; }
        public decimal? origWeight { get; set; }
        public int? palletCount { get; set; }
        public decimal? shiZhong { get; set; }
        /// <summary>
        /// Nullable bool, so null, true and false are three distinct states.
        /// </summary>
        public bool? stackable { get; set; }
        public string warehouseNo { get; set; }
    }
}
