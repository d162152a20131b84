/*
 * Describes one licensable module: its name, start and expiry dates, codes, seat count, comment
 * and flags, with Expired derived from ExpireDate.
 */
using System;

namespace SCLicense
{
    public class SCModul
    {
        public String Name { get; set; }
        public DateTime ExpireDate { get; set; }
        public DateTime StartDate { get; set; }
        public string AuthCode { get; set; }
        public int ID { get; set; }
        public int Count { get; set; }
        public string Code { get; set; }
        public bool GenerateCode { get; set; }
        public string Comment { get; set; }
        public bool Subscription { get; set; }
        /// <summary>
        /// Compares with DateTime.Now on every read, so the value changes over time; a default
        /// ExpireDate (DateTime.MinValue) counts as expired.
        /// </summary>
        public bool Expired { get {  return ( ExpireDate < DateTime.Now); } }

        public SCModul()
        {
            Name = String.Empty;
            ExpireDate = new DateTime();
            StartDate = new DateTime();
            GenerateCode = false;
            Count = 0;
            Comment = "";
            Subscription = false;
        }

        public SCModul(String name) : this()
        {
            Name = name;            
        }
    }
}
