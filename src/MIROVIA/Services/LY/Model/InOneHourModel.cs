/*
 * Adds a print flag string, an Id and a SalerId to BaseModel.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class InOneHourModel : BaseModel
    {
        public string HavePrint { get; set; }
        public long? Id { get; set; }
        public long? SalerId { get; set; }
    }
}
