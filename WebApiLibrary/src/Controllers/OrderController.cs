/*
 * Exposes HTTP endpoints that start a payment order, read or force its status, and pass fiscal
 * data on. Each action checks the Auth header and then works through the static MainHelper.
 * NewOrder records the order through Main and polls the shared status table, while OrderStatus
 * reads that table by order id plus amount. Any exception becomes a 400 carrying its message.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using QRPay.Helpers;
using QRPay_Base.Enums;
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using WebApiLibrary.Interfaces;
using WebApiLibrary.Models;

namespace WebApiLibrary.Controllers
{
    [ApiController]
    [Produces("application/json")]
    [Route("api/order/[action]")]
    public class OrderController : ControllerBase
    {

        /// <summary>
        /// With ApiController, a missing Auth header fails the Required check and is answered with
        /// 400 before the body runs.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> NewOrder([FromHeader(Name = "Auth"), Required] string auth, [FromBody] OrderInfoRequest model)
        {
            try
            {
                if (!isAccess())
                    return BadRequest("Не правильно Auth парам");

                // Rejects a new order while the last entry in the status table is still in process
                // and has not yet timed out.
                if (!isAccessNewOrder())
                    return BadRequest("Данный момент есть активный заказ");

                MainHelper.Instance.SendNewOrder(model.Amount, model.Detail);

                // Polls once a second, at most TimeOutSecond times; for example, TimeOutSecond 30
                // gives about 30 checks before giving up.
                for (int index = 0; index < MainHelper.Instance.config.TimeOutSecond; index++)
                {
                    // The key is guid followed by the amount's ToString, so guid "abc" with Amount
                    // 5 gives "abc5"; OrderStatus must receive the same pair to find this entry.
                    var result = MainHelper.GetStatus(model.Detail.guid + model.Amount.ToString());

                    if (result.status != PaymentStatus.process)
                        return Ok(result);

                    await Task.Delay(1000);
                }

                // After the last poll the entry is marked connectionTimeOut, so later reads and
                // new orders no longer treat it as active.
                var timedOut = new InvoiceResultInfo(model.Detail.guid, PaymentStatus.connectionTimeOut);
                MainHelper.SetStatus(model.Detail.guid + model.Amount.ToString(), timedOut);
                return Ok(timedOut);
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }

        [HttpPost]
        public async Task<ActionResult> SetOrderFiscal([FromHeader(Name = "Auth"), Required] string auth, [FromBody] OrderInfoFiscalRequest model)
        {
            try
            {
                if (!isAccess())
                    return BadRequest("Не правильно Auth парам");

                Logger.Log("SetOrderFiscal: " + JsonConvert.SerializeObject(model));

                MainHelper.Instance.SetFiscal(model.invoceId, model.fiscalData);

                return Ok();
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }

        [HttpGet]
        public async Task<ActionResult> OrderStatus([FromHeader(Name = "Auth"), Required] string auth, decimal amount, string id)
        {
            try
            {
                if (!isAccess())
                    return BadRequest("Не правильно Auth парам");

                return Ok(MainHelper.GetStatus(id + amount.ToString()));
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }

        [HttpGet]
        public async Task<ActionResult> SetStatus([FromHeader(Name = "Auth"), Required] string auth, int status)
        {
            try
            {
                // This action checks the header against a fixed key rather than the client secret.
                if (!isAccess("STATUS_KEY_PLACEHOLDER"))
                    return BadRequest("Не правильно Auth парам");

                // Only 0 means success; any other value records error on the last entry and
                // notifies the core.
                MainHelper.SetLastStatus(status == 0 ? PaymentStatus.success : PaymentStatus.error);

                return Ok();
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }

        private bool isAccessNewOrder()
        {
            // An empty id makes GetStatus look at the last entry. On an empty table it returns an
            // error result, so the first order is allowed.
            var result = MainHelper.GetStatus("");

            if (result == null)
                return true;

            return result.status != PaymentStatus.process;
        }

        private bool isAccess(string key = "")
        {
            // Reads the header straight from the request instead of the bound parameter; a
            // non-empty key is checked in place of the configured SecretForClient.
            Request.Headers.TryGetValue("Auth", out var get);
            if (!string.IsNullOrEmpty(key))
            {
                return key == get.ToString();
            }
            return get.ToString() == MainHelper.Instance.config.SecretForClient;
        }
    }
}
