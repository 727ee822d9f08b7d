/*
 * Looks up the package code for an item's mxik code by querying the Soliq classifier API and
 * reading the first entry of the returned packages array. A failure, a missing or empty array, or
 * a first entry without a code all yield the fallback "0000", so callers always get a string.
 */
using Newtonsoft.Json.Linq;
using QRPay.Helpers;
using System;
using System.Net.Http;

namespace QRPayLib.Services.SoliqService
{
    public class PackageService
    {
        public static string GetPackageCode(string mxik)
        {
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    // The whole request URL, query included, is set as the base address, so the
                    // GET below uses an empty relative path.
                    httpClient.BaseAddress = new Uri("https://tasnif.soliq.uz/api/cls-api/mxik/get/by-mxik?mxikCode=" + mxik);
                    JObject jObject = JObject.Parse(httpClient.GetStringAsync("").Result);
                    if (jObject["packages"] != null)
                    {
                        JArray jArray = (JArray)jObject["packages"];
                        if (jArray != null && jArray.Count > 0)
                        {
                            return jArray[0]?["code"]?.ToString() ?? "0000";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("getPackageCode error: m: " + mxik, ex, writeConsole: false);
            }
            return "0000";
        }
    }
}
