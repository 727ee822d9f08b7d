/*
 * Exercises PaymentRepository against the QRContext database, which is migrated in the constructor
 * that xUnit runs before every test. Each test uses a fresh Guid as its order id, so rows left in
 * the shared database by other tests or earlier runs cannot affect the lookups or counts.
 */
using Microsoft.EntityFrameworkCore;
using QRPay_Base.Enums;
using QRPayLib.Data;
using QRPayLib.Enums;
using QRPayLib.Repositories;
using System;
using System.Linq;
using System.Threading;
using Xunit;

namespace QRPay.Tests
{
    public class PaymentRepositoryTests
    {
        public PaymentRepositoryTests()
        {
            using var context = new QRContext();
            context.Database.Migrate();
        }

        [Fact]
        public void Lookups_take_the_newest_payment_of_the_order_method_and_amount()
        {
            var order = Guid.NewGuid().ToString();
            var repository = new PaymentRepository();
            repository.Create(1500, "inv-old-" + order, order, PaymentMethod.Multicard);
            // The pause makes the two rows with the same order, method and amount differ in time,
            // so the later one is the newest that GetLastPayment must return.
            Thread.Sleep(20);
            repository.Create(1500, "inv-new-" + order, order, PaymentMethod.Multicard);
            repository.Create(1500, "inv-uzqr-" + order, order, PaymentMethod.UzQr);
            repository.Create(900, "inv-other-" + order, order, PaymentMethod.Multicard);

            Assert.Equal("inv-new-" + order, repository.GetLastPayment(order, PaymentMethod.Multicard, 1500).InvoiceId);
            // GetPaymentCount filters by order and method only, so both 1500 rows and the 900 row
            // make 3.
            Assert.Equal(3, repository.GetPaymentCount(order, PaymentMethod.Multicard));
            Assert.Equal(1, repository.GetPaymentCount(order, PaymentMethod.UzQr));
            // No payment of this order has amount 100, so the lookup yields null.
            Assert.Null(repository.GetLastPayment(order, PaymentMethod.Multicard, 100));
        }

        [Fact]
        public void SetStatus_ignores_an_unknown_invoice_and_keeps_stored_fiscal_data()
        {
            var order = Guid.NewGuid().ToString();
            var repository = new PaymentRepository();
            repository.Create(2000, "inv-" + order, order);
            // An unknown invoice id is ignored without creating a row; the count at the end proves
            // only one row exists.
            repository.SetStatus("no-such-" + order, PaymentStatus.Payed, "x");

            // Payed with empty fiscal data leaves the payment among those GetWithoutFiscal
            // returns.
            repository.SetStatus("inv-" + order, PaymentStatus.Payed, "");
            Assert.Contains(repository.GetWithoutFiscal(), p => p.InvoiceId == "inv-" + order);

            repository.SetStatus("inv-" + order, PaymentStatus.Payed, "fiscal-1");
            // A later change with empty fiscal data updates Status but keeps the stored
            // "fiscal-1", so the payment no longer counts as lacking fiscal data.
            repository.SetStatus("inv-" + order, PaymentStatus.Error, "");
            var payment = repository.GetPayment(order, 2000);
            // Status is stored as PayStatus, so the expectation converts PaymentStatus through
            // byte.
            Assert.Equal((PayStatus)(byte)PaymentStatus.Error, payment.Status);
            Assert.Equal("fiscal-1", payment.FixalInfo);
            Assert.DoesNotContain(repository.GetWithoutFiscal(), p => p.InvoiceId == "inv-" + order);
            using var context = new QRContext();
            Assert.Equal(1, context.Payments.AsQueryable().Count(p => p.OrderId == order));
        }
    }
}
