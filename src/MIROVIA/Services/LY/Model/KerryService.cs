/*
 * Wraps a single nullable integer channel code.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class KerryService
    {
        public int? channel_code { get; set; }
    }
}
