/*
 * Holds the contact details of a party named From: name, email, phone number and a nested Address
 * object.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class From
    {
        public Address address { get; set; }
        public string email { get; set; }
        public string name { get; set; }
        public string phone_number { get; set; }
    }
}
