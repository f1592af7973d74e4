/*
 * Holds a customer pick-up request as settable properties, mostly strings, with no validation or
 * conversion of times, phone numbers or ids.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户自提
    /// </summary>
    public class CustomerPickUpModel
    {
        public string IdCard { get; set; }
        public string Ids { get; set; }
        /// <summary>
        /// Null unless a caller assigns a list.
        /// </summary>
        public List<string> ImageList { get; set; }
        public string Marks { get; set; }
        public string Number { get; set; }
        public string OperationType { get; set; }
        public string PickUpTel { get; set; }
        public string PickUpTime { get; set; }
        public string PlateNo { get; set; }
        public string Token { get; set; }
    }
}
