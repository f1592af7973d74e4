using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class QuotationSchemeCopyResult
    {

        public string ConfirmationMessage { get; set; }
        public long? NewSchemeId { get; set; }
        public long? OldSchemeId { get; set; }
        public string RequiresConfirmation { get; set; }
    }
}
