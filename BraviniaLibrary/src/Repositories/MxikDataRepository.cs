/*
 * Keeps a static, process-wide cache of menu items enriched with fiscal codes, tax rate and
 * prices, and answers lookups by item Ident. Get refreshes the cache when it is empty or older
 * than the caller's minute limit. fillData pulls menu, price, property and tax lists through
 * BraviniaRepository using Main's static config, joins them per item, fills missing package codes
 * through parallel web lookups and swaps in the new list. The fields menus, updateData and
 * stepsError are shared between Get and the refresh thread.
 */
using QRPay.Helpers;
using BraviniaLibrary.Models;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BraviniaLibrary.Queries;
using BraviniaLibrary.Converter;
using Newtonsoft.Json.Linq;

namespace BraviniaLibrary.Repositories
{
    public class MxikDataRepository
    {
        static List<MenuItem> menus = new List<MenuItem>();
        static DateTime updateData = new DateTime(2000, 1, 1);
        /// <summary>
        /// Retry counter for fillData; Get resets it to 0 before each refresh.
        /// </summary>
        static long stepsError = 10;


        /// <summary>
        /// Synchronized locks on the type, so at most one Get runs at a time. A refresh running on
        /// the background thread is outside this lock.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static MenuItem Get(long productId, int updateMinute)
        {
            try
            {
                // An updateMinute of 0 makes any cached data stale, which is how Start forces a
                // load.
                if (menus == null || menus.Count() == 0 || updateData.AddMinutes(updateMinute) < DateTime.Now)
                {
                    stepsError = 0;
                    // With cached data, the refresh runs on a background thread and callers get
                    // the old menu; with an empty cache, the caller blocks until it loads. Get
                    // runs one call at a time, and a background refresh counts as done at once,
                    // so the calls after it do not start another.
                    if (menus?.Count() > 0)
                    {
                        updateData = DateTime.Now;
                        new Thread(new ThreadStart(fillData)).Start();
                    }
                    else
                        fillData();
                }

                // Returns null when no item has this Ident or the cache is still empty after a
                // failed load.
                return menus?.FirstOrDefault(f => f.Ident == productId);
            }
            catch (Exception ex)
            {
                Logger.Log("MxikDataRepository get", ex, false);
            }
            return null;
        }

        private static void fillData()
        {
            try
            {
                // Attempt count: starting from 0, the calls raise it to 1, 2 and 3. A fourth call
                // finds 3, sets 10 and returns without fetching, so a failing refresh runs at most
                // three times.
                if (stepsError == 3)
                {
                    stepsError = 10;
                    return;
                }
                stepsError++;

                // Connection details come from Main's static config, so Start must have set it
                // first; missing values become empty strings.
                BraviniaRepository repository = new BraviniaRepository(Main._BraviniaConfig?.XmlInterfaceUrl ?? "", Main._BraviniaConfig?.XmlInterfaceLogin ?? "", Main._BraviniaConfig?.XmlInterfacePassword ?? "");
                var data = repository.ActiveMenuList();
                var prices = repository.GetPrices();
                var res = repository.GetMXIKs();
                var mxik = res.Item1;
                var packageCode = res.Item2;
                var taxs = repository.GetTaxDishTypes();

                // Each item is enriched separately, and an error on one item is logged without
                // stopping the others.
                foreach (var item in data)
                {
                    try
                    {
                        item.Prices = prices.Where(w => w.ObjectID == item.Ident).ToList();
                        item.MXIK = mxik?.FirstOrDefault(f => f.ObjectIdent == item.Ident.ToString())?.PropertyVal ?? "";
                        item.PackageCode = packageCode?.FirstOrDefault(f => f.ObjectIdent == item.Ident.ToString())?.PropertyVal ?? "";
                        // Only the digits of the tax type name are kept: a name such as VAT 12%
                        // gives 12.
                        string tax = taxs?.FirstOrDefault(f => f.Ident == item.TaxDishType)?.Name;
                        if (!string.IsNullOrEmpty(tax))
                            tax = string.Join("", tax.Where(w => Char.IsDigit(w)).ToArray());
                        item.Tax = tax;

                        // An item with no MXIK gets 0000. An empty package code stays empty so
                        // that fillPackageCode below picks it up.
                        if (string.IsNullOrEmpty(item.MXIK))
                            item.MXIK = "0000";
                        if (string.IsNullOrEmpty(item.PackageCode))
                            item.PackageCode = "";
                    }
                    catch(Exception ex) 
                    {
                        Logger.Log("RK data for fillData: " + ex.Message, false);
                    }
                }

                // Only items that got no package code from the property list go to the web lookup.
                fillPackageCode(data.Where(w => string.IsNullOrEmpty(w.PackageCode)).ToList());

                // The cache is replaced only by a non-empty result, so an empty reply keeps the
                // old menu. The new list is assigned in one step rather than filling the current
                // one.
                if (data != null && data.Count() > 0)
                {
                    var newMenus = new List<MenuItem>();
                    newMenus.AddRange(data);
                    menus = newMenus;
                }
                // The timestamp moves even when the old menu was kept.
                updateData = DateTime.Now;
            }
            catch (Exception ex)
            {
                // An error anywhere in the fetch waits one second and retries recursively, within
                // the limit kept by stepsError.
                Logger.Log("RK data for fillData: " + ex.Message, false);

                Thread.Sleep(1000);
                fillData();
            }
        }

        /// <summary>
        /// Looks up package codes for up to 50 items at a time and collects them in a
        /// ConcurrentBag, because the parallel bodies add to it at once. The results are then
        /// written back to the items by matching the product ident.
        /// </summary>
        private static void fillPackageCode(List<MenuItem> items)
        {
            ConcurrentBag<ItemPackage> list = new ConcurrentBag<ItemPackage>();
            var productOptions = new ParallelOptions() { MaxDegreeOfParallelism = 50 };

            Parallel.ForEach(items, productOptions, (item) =>
            {
                try
                {
                    ItemPackage pack = new ItemPackage(item.Ident.ToString());
                    // Items whose MXIK is set and not 0000 start at 0001 and take the code of the
                    // first package the lookup returns. Items without one get 0001 with no
                    // request.
                    if (!string.IsNullOrEmpty(item.MXIK) && item.MXIK != "0000")
                    {
                        pack.PackageCode = "0001";
                        try
                        {
                            using (var client = new HttpClient() { BaseAddress = new Uri($"https://tasnif.soliq.uz/api/cls-api/mxik/get/by-mxik?mxikCode={item.MXIK}") })
                            {
                                // Blocks on the request result; a network or parse failure is
                                // caught below and leaves 0001.
                                JObject json = JObject.Parse(client.GetStringAsync("").Result);
                                if (json["packages"] != null)
                                {
                                    var array = (JArray)json["packages"];
                                    if (array != null && array.Count > 0)
                                    {
                                        pack.PackageCode = array[0]?["code"]?.ToString() ?? "0001";
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Log("getPackageCode result: " + item.MXIK, ex, false);
                        }
                    }
                    else
                    {
                        pack.PackageCode = "0001";
                    }
                    list.Add(pack);
                }
                catch (Exception ex)
                {
                    Logger.Log("get package: ", ex, false);
                }
            });

            // An item whose entry never reached the bag, because its body failed outside the inner
            // try, ends with 0000.
            foreach (var item in items)
                item.PackageCode = list.FirstOrDefault(w => w.ProductCode == item.Ident.ToString())?.PackageCode ?? "0000";
        }

        /// <summary>
        /// Returns the first package code for an MXIK, or 0000 when the reply lists none or any
        /// step fails.
        /// </summary>
        private static string getPackageCode(string mxik)
        {
            try
            {
                using (var client = new HttpClient() { BaseAddress = new Uri($"https://tasnif.soliq.uz/api/cls-api/mxik/get/by-mxik?mxikCode={mxik}") })
                {
                    JObject json = JObject.Parse(client.GetStringAsync("").Result);
                    if (json["packages"] != null)
                    {
                        var array = (JArray)json["packages"];
                        if (array != null && array.Count > 0)
                        {
                            return array[0]?["code"]?.ToString() ?? "0000";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("getPackageCode result: " + mxik, ex, false);
            }
            return "0000";
        }

        /// <summary>
        /// Pairs an item Ident, as text, with its package code. The one-argument constructor starts
        /// the code at 0000, and the parameterless one leaves both values null.
        /// </summary>
        public class ItemPackage
        {
            public ItemPackage(string productCode)
            {
                ProductCode = productCode;
                PackageCode = "0000";
            }

            public ItemPackage()
            {
            }

            public string ProductCode { get; set; }

            public string PackageCode { get; set; }
        }
    }
}
