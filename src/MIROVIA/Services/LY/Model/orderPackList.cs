/*
 * Forecast length, width, height and weight of one package, each a nullable decimal left null when
 * unset.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class orderPackList
    {
        public decimal? forecastHeight { get; set; }
        public decimal? forecastLength { get; set; }
        public decimal? forecastWeight { get; set; }
        public decimal? forecastWidth { get; set; }
    }
}
