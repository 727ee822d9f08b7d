/*
 * Bridges the payment core and the web host. Start reads the JSON config, publishes this instance
 * through MainHelper.Instance and runs Kestrel; the other methods move data between HTTP requests
 * and the core's events. SendNewOrder remembers the latest order and its key, so later status
 * reports from the core, and events raised back to it, refer to that order. Each event is raised
 * on a thread-pool task, so callers return without waiting for handlers.
 */
using Microsoft.AspNetCore.Hosting;
using Newtonsoft.Json;
using QRPay.Helpers;
using QRPay_Base.Enums;
using QRPay_Base.Interfaces;
using QRPay_Base.Models;
using System;
using System.Threading.Tasks;
using WebApiLibrary.Interfaces;
using WebApiLibrary.Models;

namespace WebApiLibrary
{
    public class Main : IOrderSender
    {
        public WebConfig config;

        public event PlNewOrderHandler NewOrderReceived;
        public event PlNewOrderHandler VoidOrderReceived;
        public event PlOrderStatusHandler OrderStatusChanged;
        public event PlOrderFiscalHandler SetOrderFiscal;
        public event PlSessionClosedHandler SessionClosed;

        /// <summary>
        /// The last order and its key (guid plus amount), overwritten by each SendNewOrder;
        /// SetStatus and SendOrderStatus act on them.
        /// </summary>
        OrderInfo lastModel;
        string lastId;

        public void Start(string configJson)
        {
            try
            {
                config = JsonConvert.DeserializeObject<WebConfig>(configJson);
                // Must be set before the host serves requests, since MainHelper reads config
                // through this instance.
                MainHelper.Instance = this;
                var host = new WebHostBuilder()
                .UseStartup<Startup>()
                .UseKestrel(opts =>
                {
                    opts.Listen(System.Net.IPAddress.Parse(config.Ip), config.Port);
                })
                .Build();

                // Run blocks this thread until the host shuts down.
                host.Run();
            }
            catch (Exception ex)
            {
                Logger.Log("WebApiLibrary-> Start", ex);

                // On a startup failure, such as bad JSON, an unparseable Ip or a port already in
                // use, it waits a second and retries on a new thread, and this call returns.
                System.Threading.Thread.Sleep(1000);
                new System.Threading.Thread(() => Start(configJson)).Start();
            }
        }

        public void SetStatus(IInvoiceInfo model)
        {
            try
            {
                // Round-trips through JSON to turn any IInvoiceInfo into an InvoiceResultInfo
                // copy. sendMainApp stays false, so the status is not echoed back to the core.
                var obj = JsonConvert.DeserializeObject<InvoiceResultInfo>(JsonConvert.SerializeObject(model));
                MainHelper.SetStatus(lastId, obj);
            }
            catch (Exception ex)
            {
                Logger.Log("Main->SetStatus: ", ex);
            }
        }

        public void SendNewOrder(decimal amount, OrderInfo model)
        {
            try
            {
                this.lastModel = model;
                lastId = model.guid + amount.ToString();

                // Records the order as process before raising the event, so the polling NewOrder
                // finds the entry at once; SetStatus throws if that key is already in process.
                MainHelper.SetStatus(model.guid + amount.ToString(), new InvoiceResultInfo(model.guid, PaymentStatus.process));

                Task.Run(() =>
                {
                    NewOrderReceived?.Invoke(amount, model, config.AppType);
                });                
            }
            catch (Exception ex)
            {
                MainHelper.SetStatus(model.guid + amount.ToString(), new InvoiceResultInfo(model.guid, PaymentStatus.process));
                Logger.Log("Main->SendNewOrder: ", ex);
            }
        }

        public void CloseSession()
        {
            try
            {
                Task.Run(() =>
                {
                    SessionClosed?.Invoke(config.AppType);
                });
            }
            catch (Exception ex)
            {
                Logger.Log("Main->CloseSession: ", ex);
            }
        }

        public void SendOrderStatus(PaymentStatus status)
        {
            try
            {
                Task.Run(() =>
                {
                    // Handlers receive the remembered last order, whatever order the status came
                    // from.
                    OrderStatusChanged?.Invoke(lastModel, status, config.AppType);
                });
            }
            catch (Exception ex)
            {
                MainHelper.SetStatus(lastModel?.guid, new InvoiceResultInfo(lastModel?.guid ?? "", PaymentStatus.error));
                Logger.Log("Main->SendOrderStatus: ", ex);
            }
        }

        public void SetFiscal(string uuid, string fiscalData)
        {
            try
            {
                Task.Run(() =>
                {
                    SetOrderFiscal?.Invoke(uuid, fiscalData, config.AppType);
                });
            }
            catch (Exception ex)
            {
                Logger.Log("Main->SetFiscal: ", ex);
            }
        }
    }
}
