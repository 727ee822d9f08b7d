/*
 * Copies paid orders into a fiscal server's SQLite database and later pulls the fiscal receipt
 * URLs back. CreateData skips orders already in the fiscal table; otherwise insertDb asks the
 * payment provider (UzQr or Multicard) for the payer's phone and payment id and inserts a row.
 * SendFiscalData loads local payments that are confirmed or paid but have no fiscal info. It then
 * reads the rows the fiscal server has filled with a receipt URL, passes each URL to the matching
 * provider and saves it on the payment. _setting.Version picks one of two table layouts; with any
 * other version no SQL runs, and both public methods do nothing while IsAccess is false.
 */
using Microsoft.EntityFrameworkCore;
using QRPay.Helpers;
using QRPayLib.Data;
using QRPayLib.Models;
using QRPayLib.Services.MulticardService;
using QRPayLib.Services.UzQrService;
using QRPayLib.Services.UzQrService.Models;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using System.Threading;

namespace QRPayLib.Repositories
{
    public class FiscalRepository
    {
        FiscalSetting _setting;
        MultyCardConfig _config;
        /// <summary>
        /// Counts the Multicard status retries made by insertDb. Only insertDb increments it, so
        /// the limit of five is shared by all orders handled by one repository instance.
        /// </summary>
        int steps;
        /// <summary>
        /// Keeps the fiscal database settings and the provider config; a new provider service is
        /// built from the config on each call that needs one.
        /// </summary>
        public FiscalRepository(FiscalSetting setting, MultyCardConfig config)
        {
            _setting = setting;
            _config = config;
        }

        // Добавляем orderId в бд фискального сервера
        // Фискал сервер будет с какой-либо периодичностью отправлять независимо
        public void CreateData(OrderData orderData)
        {
            // With access off the order is dropped without a log entry or a database write.
            if (!_setting.IsAccess)
                return;

            Logger.Log("FiscalRepository CreateData");
            // Errors from the duplicate lookup, the provider status call or the insert are logged
            // and swallowed, so the caller never sees an exception and the order is just not
            // stored.
            try
            {
                //check what order sended before
                if (isCreated(orderData.ApiOrderId))
                {
                    Logger.Log("Order id exist: " + orderData.ApiOrderId);
                    return;
                }

                //put data to table
                insertDb(orderData);
            }
            catch (Exception err)
            {
                Logger.Log("FiscalRepository CreateData error: ", err);
            }
        }

         

        // В фоне запускается процесс, который привязывает чек фискальному устройству,
        // Устанавливает фискальный номер чека для оплаты в базу bravinia (может быть сделать триггер)
        // или сразу срабатывает при отправке ордера в базу
        public void SendFiscalData()
        {
            if (!_setting.IsAccess)
                return;

            try
            {
                // Проверка в базе на confirmed payments (offline и online оплаты null подтверждение)
                // без fiscaal data
                using QRContext context = new QRContext();
                // Confirmed and Payed both count as paid. A payment leaves this set once FixalInfo
                // holds any non-empty text, which is what stops it from being sent again.
                var payments = context.Payments
                    .Where(w => (w.Status == Enums.PayStatus.Confirmed || w.Status == Enums.PayStatus.Payed) && string.IsNullOrEmpty(w.FixalInfo))
                    .ToList();

                if (payments.Count() == 0)
                    return;

                // проверяем данные из базы фискального сервера
                foreach (var item in fiscaledOrders(payments.Select(s => s.OrderId).ToList()))
                {
                    // Every row returned has a non-empty fiscal URL, so orders the fiscal server
                    // has not filled in yet wait for a later run. If no payment matches an order,
                    // the assignment below throws and the empty catch moves on to the next order.
                    try
                    {
                        // привязываем чек к фискальному принтеру, нужно в случае неуспешной обработке ранее
                        try
                        {
                            var invoice = item.InvoiceId;
                            // Version 1 rows carry no invoice id, so in that layout the invoice
                            // always comes from the local payment. If neither source has one, an
                            // empty string is sent.
                            if (string.IsNullOrEmpty(invoice))
                            {
                                invoice = payments.FirstOrDefault(f => f.OrderId == item.OrderId)?.InvoiceId ?? "";
                            }

                            // Привязка чека к фискальному принтеру
                            var paymentType = payments.FirstOrDefault(f => f.OrderId == item.OrderId)?.Type ?? QRPay_Base.Enums.PaymentMethod.Multicard;
                            Logger.Log("SendFiscalData: start...");
                            // A row with no matching payment falls back to Multicard. A payment of
                            // any other method makes no provider call but still has the URL saved
                            // below.
                            if (paymentType == QRPay_Base.Enums.PaymentMethod.Multicard)
                            {
                                Logger.Log("SendFiscalData Multicard: start...");
                                MulticardApiService multicardApiService = new MulticardApiService(_config);
                                multicardApiService.SetFiscalReciept(invoice, item.FiscalUrl);
                            }
                            else if (paymentType == QRPay_Base.Enums.PaymentMethod.UzQrRahmat)
                            {
                                Logger.Log("SendFiscalData UzQrRahmat: start...");
                                UzQrApiService uzQrApiService = new UzQrApiService(_config);
                                uzQrApiService.SetFiscalReceipt(invoice, item.FiscalUrl);
                            }
                        }
                        catch (Exception err)
                        {
                            // Left without fiscal info, so the next run sends it again.
                            Logger.Log("SetFiscalReciept: ", err);
                            continue;
                        }

                        // сохраняем в базе 
                        payments.FirstOrDefault(f => f.OrderId == item.OrderId).FixalInfo = item.FiscalUrl;
                    }
                    catch { }

                }
                // The payments were loaded by this context and are tracked, so setting FixalInfo
                // is enough for this single save to write every URL set in the loop. If the save
                // throws, the outer catch logs it and those payments still lack fiscal info on the
                // next run.
                context.SaveChanges();// если метод асинхр ошибка
            }
            catch (Exception err)
            {
                Logger.Log("FiscalRepository sendFiscalData error: ", err);
            }
        }

        //check what order sended before
        private bool isCreated(string orderGuid)
        {
            // Version 0 looks in transactions by order_guid, version 1 in FiscalizedOrders by
            // OrderId. A null id is looked up as an empty string.
            if (_setting.Version == 0)
            {
                var query = "SELECT order_guid FROM transactions WHERE order_guid=@orderGuid";
                Logger.Log("Fiscal query: " + query);
                using (SQLiteConnection connection = new SQLiteConnection(_setting.ConnectionString))
                {
                    connection.Open();
                    using (SQLiteCommand command = new SQLiteCommand(query, connection))
                    {
                        command.Parameters.AddWithValue("@orderGuid", orderGuid ?? "");
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                if (reader.GetValue(0) != null)
                                {
                                    var orderId = reader.GetString(0);
                                    Logger.Log("orderId: " + orderId);
                                }

                                // Any matching row means the order is already there. Returning
                                // from inside the using blocks still disposes the reader and the
                                // connection.
                                return true;
                            }
                        }
                    }
                    connection.Close();
                }
            }
            else if (_setting.Version == 1)
            {
                var query = "SELECT OrderId FROM FiscalizedOrders WHERE OrderId=@orderGuid";
                Logger.Log("Fiscal query: " + query);
                using (SQLiteConnection connection = new SQLiteConnection(_setting.ConnectionString))
                {
                    connection.Open();
                    using (SQLiteCommand command = new SQLiteCommand(query, connection))
                    {
                        command.Parameters.AddWithValue("@orderGuid", orderGuid ?? "");
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                if (reader.GetValue(0) != null)
                                {
                                    var orderId = reader.GetString(0);
                                    Logger.Log("orderId: " + orderId);
                                }

                                return true;
                            }
                        }
                    }
                    connection.Close();
                }
            }

            // Any version other than 0 or 1 reports the order as not created.
            return false;
        }

        //writing orderData to last table
        private void insertDb(OrderData orderData)
        {
            // UzQr orders take phone and uuid from the UzQr receipt status; every other PayedFrom
            // value goes to the Multicard branch below.
            if (orderData.PayedFrom == OrderData.PayedType.UzQrRahmat)
            {
                //найдем инновойс id в базе транзакции узкурра
                UzQrApiService uzQrApiService = new UzQrApiService(_config);
                // A null result or missing data leaves the phone and payment id empty instead of
                // failing the insert.
                var recieptRes = uzQrApiService.ReceiptStatus(orderData.invoiceId);

                if (_setting.Version == 0)
                {
                    //записываем данные в базу фискального сервиса
                    using (SQLiteConnection connection = new SQLiteConnection(_setting.ConnectionString))
                    {
                        connection.Open();

                        // Only the digits of the phone are kept, so "+1 (23) 4-5" is stored as
                        // "12345". A missing phone gives an empty string.
                        List<char> phone = recieptRes?.data?.phone?.Where(w => Char.IsDigit(w)).ToList() ?? new List<char>();
                        var phNumbers = String.Join("", phone);

                        // id is a fresh GUID for each insert, and the provider column is a fixed
                        // literal for every UzQr row.
                        var query_transact = "INSERT INTO transactions (id, order_guid, invoice_id, phone, qr_payment_id, qr_payment_provider)" +
                                "Values(@id, @orderGuid, @invoiceId, @phone, @qrPaymentId, '0213')";
                        Logger.Log("Order insertDb: " + query_transact);
                        using (SQLiteCommand command = new SQLiteCommand(query_transact, connection))
                        {
                            command.Parameters.AddWithValue("@id", Guid.NewGuid().ToString());
                            command.Parameters.AddWithValue("@orderGuid", orderData.ApiOrderId ?? "");
                            command.Parameters.AddWithValue("@invoiceId", orderData.invoiceId ?? "");
                            command.Parameters.AddWithValue("@phone", phNumbers);
                            // A status with no data is written with an empty payment id.
                            command.Parameters.AddWithValue("@qrPaymentId", recieptRes?.data?.uuid ?? "");
                            command.ExecuteNonQuery();
                        }

                        connection.Close();
                    }
                }
                else if (_setting.Version == 1)
                {
                    //записываем данные в базу фискального сервиса
                    using (SQLiteConnection connection = new SQLiteConnection(_setting.ConnectionString))
                    {
                        connection.Open();

                        List<char> phone = recieptRes?.data?.phone?.Where(w => Char.IsDigit(w)).ToList() ?? new List<char>();
                        var phNumbers = String.Join("", phone);

                        // Version 1 rows hold no invoice id and start with IsRefund, Sum and
                        // IsSended all set to '0'.
                        var query_transact = "INSERT INTO FiscalizedOrders (OrderId, Phone, QRPaymentID, QRPaymentProvider, IsRefund, Sum, IsSended)" +
                                 "Values(@orderId, @phone, @qrPaymentId, '0213', '0', '0', '0')";
                        Logger.Log("Order insertDb: " + query_transact);

                        using (SQLiteCommand command = new SQLiteCommand(query_transact, connection))
                        {
                            command.Parameters.AddWithValue("@orderId", orderData.ApiOrderId ?? "");
                            command.Parameters.AddWithValue("@phone", phNumbers);
                            command.Parameters.AddWithValue("@qrPaymentId", recieptRes?.data?.uuid ?? "");
                            command.ExecuteNonQuery();
                        }

                        connection.Close();
                    }
                }
            }
            else
            {
                MulticardApiService multicardApiService = new MulticardApiService(_config);
                var recieptRes = multicardApiService.RecieptStatus(orderData.invoiceId);

                // While the Multicard status has no phone, the order is retried through CreateData
                // after a two-second pause, so the access and duplicate checks run again. Once
                // steps reaches 5, the row is written with an empty phone.
                if (string.IsNullOrEmpty(recieptRes.data?.phone) && steps < 5)
                {
                    steps++;
                    Thread.Sleep(2000);
                    CreateData(orderData);
                    // This return keeps the outer call from inserting as well, so only the
                    // innermost call writes the row.
                    return;
                }

                if (_setting.Version == 0)
                {
                    //записываем данные в базу фискального сервиса
                    using (SQLiteConnection connection = new SQLiteConnection(_setting.ConnectionString))
                    {
                        connection.Open();

                        List<char> phone = recieptRes.data?.phone?.Where(w => Char.IsDigit(w)).ToList() ?? new List<char>();
                        var phNumbers = String.Join("", phone);

                        var query_transact = "INSERT INTO transactions (id, order_guid, invoice_id, phone, qr_payment_id, qr_payment_provider)" +
                                "Values(@id, @orderGuid, @invoiceId, @phone, @qrPaymentId, @qrPaymentProvider)";
                        Logger.Log("Order insertDb: " + query_transact);
                        using (SQLiteCommand command = new SQLiteCommand(query_transact, connection))
                        {
                            command.Parameters.AddWithValue("@id", Guid.NewGuid().ToString());
                            command.Parameters.AddWithValue("@orderGuid", orderData.ApiOrderId ?? "");
                            command.Parameters.AddWithValue("@invoiceId", orderData.invoiceId ?? "");
                            command.Parameters.AddWithValue("@phone", phNumbers);
                            // Multicard rows store qr_payment_id from the status data, where UzQr
                            // rows store the uuid.
                            command.Parameters.AddWithValue("@qrPaymentId", recieptRes.data?.qr_payment_id ?? "");
                            // A null provider, or no data, is written as "0".
                            command.Parameters.AddWithValue("@qrPaymentProvider", (recieptRes.data?.qr_payment_provider ?? 0).ToString());
                            command.ExecuteNonQuery();
                        }

                        connection.Close();
                    }
                }
                else if (_setting.Version == 1)
                {
                    //записываем данные в базу фискального сервиса
                    using (SQLiteConnection connection = new SQLiteConnection(_setting.ConnectionString))
                    {
                        connection.Open();

                        List<char> phone = recieptRes.data?.phone?.Where(w => Char.IsDigit(w)).ToList() ?? new List<char>();
                        var phNumbers = String.Join("", phone);

                        var query_transact = "INSERT INTO FiscalizedOrders (OrderId, Phone, QRPaymentID, QRPaymentProvider, IsRefund, Sum, IsSended)" +
                                "Values(@orderId, @phone, @qrPaymentId, @qrPaymentProvider, '0', '0', '0')";
                        Logger.Log("Order insertDb: " + query_transact);

                        using (SQLiteCommand command = new SQLiteCommand(query_transact, connection))
                        {
                            command.Parameters.AddWithValue("@orderId", orderData.ApiOrderId ?? "");
                            command.Parameters.AddWithValue("@phone", phNumbers);
                            command.Parameters.AddWithValue("@qrPaymentId", recieptRes.data?.qr_payment_id ?? "");
                            command.Parameters.AddWithValue("@qrPaymentProvider", (recieptRes.data?.qr_payment_provider ?? 0).ToString());
                            command.ExecuteNonQuery();
                        }

                        connection.Close();
                    }
                }
            }
        }

        // Выбор обработанных ордеров из базы фискального сервера
        private List<RkOrder> fiscaledOrders(List<string> orderIds)
        {
            // Builds one parameterised IN query over the given order ids and returns the
            // fiscalized rows as RkOrder items.
            List<RkOrder> items = new List<RkOrder>();
            // One numbered placeholder is made per id, so three ids give "@id0,@id1,@id2".
            // SendFiscalData returns early on an empty list before this runs.
            var ids = string.Join(",", orderIds.Select((s, i) => "@id" + i));

            if (_setting.Version == 0)
            {
                // Only rows whose URL is set and not empty count as fiscalized.
                var query = "SELECT * FROM transactions WHERE order_guid in (" + ids + ") AND (qrcode_url NOTNULL and qrcode_url <> '')";
                Logger.Log("fiscaledOrders query: " + query);
                using (SQLiteConnection connection = new SQLiteConnection(_setting.ConnectionString))
                {
                    connection.Open();
                    using (SQLiteCommand command = new SQLiteCommand(query, connection))
                    {
                        // Parameters are bound in the same order as the placeholders, and null ids
                        // are bound as empty strings.
                        for (int i = 0; i < orderIds.Count; i++)
                            command.Parameters.AddWithValue("@id" + i, orderIds[i] ?? "");
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var order = new RkOrder();
                                // Columns are looked up by name, so the column order of SELECT *
                                // does not matter.
                                if (reader.GetValue(reader.GetOrdinal("order_guid")) != null)
                                {
                                    order.OrderId = reader.GetString(reader.GetOrdinal("order_guid"));
                                }
                                if (reader.GetValue(reader.GetOrdinal("invoice_id")) != null)
                                {
                                    order.InvoiceId = reader.GetString(reader.GetOrdinal("invoice_id"));
                                }
                                if (reader.GetValue(reader.GetOrdinal("qrcode_url")) != null)
                                {
                                    order.FiscalUrl = reader.GetString(reader.GetOrdinal("qrcode_url"));
                                }

                                items.Add(order);
                            }
                        }
                    }
                    connection.Close();
                }
            }
            else if (_setting.Version == 1)
            {
                // This layout reads only OrderId and QRCodeURL, so InvoiceId stays null and
                // SendFiscalData takes the invoice from the payment.
                var query = "SELECT * FROM FiscalizedOrders WHERE OrderId in (" + ids + ") AND (QRCodeURL NOTNULL and QRCodeURL <> '')";
                Logger.Log("fiscaledOrders query: " + query);
                using (SQLiteConnection connection = new SQLiteConnection(_setting.ConnectionString))
                {
                    connection.Open();
                    using (SQLiteCommand command = new SQLiteCommand(query, connection))
                    {
                        for (int i = 0; i < orderIds.Count; i++)
                            command.Parameters.AddWithValue("@id" + i, orderIds[i] ?? "");
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var order = new RkOrder();
                                if (reader.GetValue(reader.GetOrdinal("OrderId")) != null)
                                {
                                    order.OrderId = reader.GetString(reader.GetOrdinal("OrderId"));
                                }
                                if (reader.GetValue(reader.GetOrdinal("QRCodeURL")) != null)
                                {
                                    order.FiscalUrl = reader.GetString(reader.GetOrdinal("QRCodeURL"));
                                }

                                items.Add(order);
                            }
                        }
                    }
                    connection.Close();
                }
            }

            // An unknown version returns an empty list, so SendFiscalData updates nothing.
            return items;
        }

        /// <summary>
        /// Carries one fiscal-server row to SendFiscalData: the order id, the invoice id when the
        /// layout has one, and the receipt URL.
        /// </summary>
        public class RkOrder
        {
            public string? OrderId { get; set; }
            public string? InvoiceId { get; set; }
            public string? FiscalUrl { get; set; }
        }
    }
}
