/*
 * Holds a tracking detail list, a description, a success flag, a request code and a waybill
 * number. successFlag reads false when unset.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class SuniaoOrder
    {
        public List<SuniaoTrackDetail> detailDtoList { get; set; }
        public string orderDesc { get; set; }
        public bool successFlag { get; set; }
        public string uniqueCodeReq { get; set; }
        public string wayBillNo { get; set; }
    }
}
