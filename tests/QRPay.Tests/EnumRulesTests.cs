/*
 * Pins the numeric layout of PaymentStatus and PaymentMethod: paid states sit in 200 to 249,
 * failed states in 250 to 255, in-process states lie between 3 and 200, and several names are
 * aliases of one value. A change to an enum value that leaves these ranges fails here.
 */
using QRPay_Base.Enums;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QRPay.Tests
{
    public class EnumRulesTests
    {
        [Fact]
        public void Statuses_keep_the_orders_that_the_parts_compare_by()
        {
            foreach (var paid in new[] { PaymentStatus.Payed, PaymentStatus.Succeeded, PaymentStatus.Success, PaymentStatus.Approved,
                PaymentStatus.Received, PaymentStatus.Paid, PaymentStatus.success, PaymentStatus.TerminalPayed, PaymentStatus.ReceivedWithdrawal })
                Assert.InRange((int)paid, 200, 249);
            foreach (var failed in new[] { PaymentStatus.Error, PaymentStatus.Failed, PaymentStatus.PaymentError, PaymentStatus.error,
                PaymentStatus.Rejected, PaymentStatus.TimeOut, PaymentStatus.connectionTimeOut, PaymentStatus.Canceled, PaymentStatus.Ordercanceled })
                Assert.InRange((int)failed, 250, 255);
            // Qr, Sale, Request, Processing and process must all hold the same value as InProcess.
            foreach (var shown in new[] { PaymentStatus.Qr, PaymentStatus.Sale, PaymentStatus.Request, PaymentStatus.Processing, PaymentStatus.process })
                Assert.Equal(PaymentStatus.InProcess, shown);
            Assert.True((int)PaymentStatus.InProcess > 3 && (int)PaymentStatus.InProcess < 200);
            // Alias pairs: both names in each pair must keep the same value.
            Assert.Equal(PaymentStatus.New, PaymentStatus.NewOrderCreated);
            Assert.Equal(255, (int)PaymentStatus.Ordercanceled);
            Assert.Equal(PaymentMethod.Multicard, PaymentMethod.Rahmat);
            Assert.Equal(PaymentMethod.UzQrRahmat, PaymentMethod.UzQr);
            Assert.Equal(PaymentMethod.DushanbeCity, PaymentMethod.DC);
        }
    }
}
