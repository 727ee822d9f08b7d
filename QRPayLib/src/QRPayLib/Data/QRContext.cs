using Microsoft.EntityFrameworkCore;
using System;
using System.IO;

namespace QRPayLib.Data
{
    /// <summary>
    /// The local SQLite database, kept as a file in the program's folder.
    /// </summary>
    public class QRContext : DbContext
    {
        public DbSet<Payment> Payments { get; set; }
        public DbSet<PaymentLog> PaymentLogs { get; set; }
        public DbSet<Log> Logs { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite("Data Source=" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QRPay.db"));
        }
    }
}
