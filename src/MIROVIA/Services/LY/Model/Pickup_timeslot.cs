/*
 * Gives a pickup window as start and end time strings, plus a timezone string.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class Pickup_timeslot
    {
        public string end_time { get; set; }
        public string start_time { get; set; }
        public string timezone { get; set; }
    }
}
