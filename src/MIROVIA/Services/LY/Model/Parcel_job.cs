/*
 * Describes a parcel job: cash on delivery, pickup and delivery dates, time windows and
 * instructions, dimensions, insured value and items.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class Parcel_job
    {
        /// <summary>
        /// This amount is a double, so it can carry binary rounding error. The currency is a
        /// separate free-text field.
        /// </summary>
        public double? cash_on_delivery { get; set; }
        public string cash_on_delivery_currency { get; set; }
        public string delivery_instructions { get; set; }
        public DateTime? delivery_start_date { get; set; }
        public Delivery_timeslot delivery_timeslot { get; set; }
        public Dimensions dimensions { get; set; }
        /// <summary>
        /// insured_value is a whole number, unlike cash_on_delivery.
        /// </summary>
        public int? insured_value { get; set; }
        public bool? is_pickup_required { get; set; }
        public List<Items> items { get; set; }
        public string pickup_address_id { get; set; }
        public DateTime? pickup_date { get; set; }
        public string pickup_instructions { get; set; }
        public string pickup_service_level { get; set; }
        public string pickup_service_type { get; set; }
        public Pickup_timeslot pickup_timeslot { get; set; }
    }
}
