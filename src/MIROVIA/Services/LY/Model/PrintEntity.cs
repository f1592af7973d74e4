/*
 * Holds a label print result: error and message text, the PDF label as a string, and the tracking
 * ID.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class PrintEntity
    {
        public string Error { get; set; }
        public string Message { get; set; }
        public string PDFLabel { get; set; }
        public string TrackingID { get; set; }
    }
}
