using Microsoft.Extensions.Configuration;
using System;
using System.Threading;

namespace QRPayAll
{
    /// <summary>
    /// Starts the payment service: reads appsettings.json from the program's folder, starts
    /// QRPayLib.Main and stops it when the process is asked to end.
    /// </summary>
    internal class Program
    {
        static void Main(string[] args)
        {
            var configuration = new ConfigurationBuilder()
                .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
                .AddJsonFile("appsettings.json")
                .Build();
            var main = new QRPayLib.Main(configuration);
            main.Start();

            var exit = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; exit.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => main.Stop();
            exit.WaitOne();
        }
    }
}
