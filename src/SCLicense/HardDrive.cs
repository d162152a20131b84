/*
 * Holds a drive's model, type and serial number as three settable string properties, each null
 * until assigned; no other logic or validation is attached.
 */
using System;

namespace SCLicense
{
    public class HardDrive
    {
        private string model = null;
        private string type = null;
        private string serialNo = null;

        public string Model
        {
            get { return model; }
            set { model = value; }
        }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        public string SerialNo
        {
            get { return serialNo; }
            set { serialNo = value; }
        }
    }
}
