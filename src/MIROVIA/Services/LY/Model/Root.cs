/*
 * Holds a nullable result code, a message and a body.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class Root
    {
        /// <summary>
        /// Typed dynamic, so member access binds at run time and a mismatch fails then, not at
        /// compile time.
        /// </summary>
        public dynamic body { get; set; }
        public string message { get; set; }
        public int? result_code { get; set; }
    }
}
