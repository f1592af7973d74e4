/*
 * Carries one order's consignee, contact, address and destination strings together with goods and
 * pack lists, and has no logic. cpCode is nullable, so a missing code stays null.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class SuNiaoOrderInfo
    {
        public string consigneeName { get; set; }
        public string contactTel { get; set; }
        public int? cpCode { get; set; }
        public string destinationCountry { get; set; }
        public string fullAddress { get; set; }
        public string oldShipNo { get; set; }
        /// <summary>
        /// A null list and an empty list stay distinct here.
        /// </summary>
        public List<orderGoodsList> orderGoodsList { get; set; }
        public List<orderPackList> orderPackList { get; set; }
        public string poaNumber { get; set; }
        public string postCode { get; set; }
        public string receiverCity { get; set; }
        public string uniqueCodeReq { get; set; }
    }
}
