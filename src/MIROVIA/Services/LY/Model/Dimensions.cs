/*
 * Wraps a single optional weight value stored as a double.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class Dimensions
    {
        public double? weight { get; set; }
    }
}
