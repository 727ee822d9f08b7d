/*
 * Settings holder whose access flag, connection string and version default to false, empty and
 * zero.
 */
using System;

namespace QRPayLib.Models
{
    public class FiscalSetting
    {
        public bool IsAccess { get; set; } = false;
        public string ConnectionString { get; set; } = "";
        public int Version { get; set; } = 0;
    }
}
