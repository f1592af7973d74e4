/*
 * Wraps a list of orders, a message and a success flag. success is a plain bool, so it reads false
 * when unset.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class SuNiaoReturnModel
    {
        public List<SuniaoOrder> data { get; set; }
        public string retMsg { get; set; }
        public bool success { get; set; }
    }
}
