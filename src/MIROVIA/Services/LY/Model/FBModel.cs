/*
 * Adds filter fields to BaseModel; ids is a single string, while Id holds one nullable key.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class FBModel : BaseModel
    {
        public string FTRACKNO { get; set; }
        public string HavePrint { get; set; }
        public long? Id { get; set; }
        public long? SalerId { get; set; }
        public string ids { get; set; }
    }
}
