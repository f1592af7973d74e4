/*
 * Wraps a list of TrackBodyItem entries in its body property.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class TrackBody
    {
        public List<TrackBodyItem> body { get; set; }
    }
}
