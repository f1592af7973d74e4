/*
 * Wraps a list of JTOrderModel orders together with a single key string.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class JTCreateOrderModel
    {
        public List<JTOrderModel> detail { get; set; }
        public string key { get; set; }
    }
}
