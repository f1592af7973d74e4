/*
 * Holds a party's full name, company, mobile and telephone numbers, and an address split into
 * three lines plus city, state code, postcode and country code. Every member is a plain string
 * with no checks.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class TaxPersonInfo
    {
        public string address1 { get; set; }
        public string address2 { get; set; }
        public string address3 { get; set; }
        public string city { get; set; }
        public string companyName { get; set; }
        public string countryCode { get; set; }
        public string fullName { get; set; }
        public string mobileNo { get; set; }
        public string postcode { get; set; }
        public string stateCode { get; set; }
        public string telNo { get; set; }
    }
}
