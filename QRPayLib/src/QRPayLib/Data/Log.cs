/*
 * Entity of the Logs table: only an id and creation time.
 */
using System;

namespace QRPayLib.Data
{
    public class Log
    {
        public int Id { get; set; }
        public DateTime CreateDate { get; set; }
    }
}
