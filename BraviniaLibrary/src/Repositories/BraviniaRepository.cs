/*
 * Client for an XML interface reached over HTTPS with a login and password. Each public method
 * builds a query text with RkQuery and posts it through sendCommand. Except for GetRestaurant,
 * which returns the raw text, each turns the XML reply into models with RkXmlConverter. GetMXIKs
 * first resolves the property type identifiers for MXIK and package codes, then splits one
 * property list by them. Exceptions raised here are not caught and reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using BraviniaLibrary.Models;
using BraviniaLibrary.Queries;
using BraviniaLibrary.Converter;

namespace BraviniaLibrary.Repositories
{
    public class BraviniaRepository
    {
        private string url;
        private string login;
        private string password;

        public BraviniaRepository(string url, string login, string password)
        {
            // The given host, optionally with a port, is wrapped into the full endpoint; every
            // request posts to this one address.
            this.url = "https://" + url + "/rk7api/v0/xmlinterface.xml";
            this.login = login;
            this.password = password;
        }

        /// <summary>
        /// Буюртма ID си бўйича буюртма малумотларини олиш
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public OrderModel getOrder(string orderId)
        {
            return RkXmlConverter.ConvertOrderModel(sendCommand(RkQuery.GetOrder(orderId)));
        }

        public string GetRestaurant()
        {
            return sendCommand(RkQuery.GetRestaurant());
        }

        /// <summary>
        /// Валюталар рўйҳатини олиш
        /// </summary>
        /// <returns></returns>
        public List<Currency> GetCurrencies()
        {
            return RkXmlConverter.ConvertToList<Currency>(sendCommand(RkQuery.GetCurrencies()));
        }

        /// <summary>
        /// Официантлар рўйҳатини олиш
        /// </summary>
        /// <returns></returns>
        public List<RkItemModel> GetWaiters()
        {
            return RkXmlConverter.ConvertToList<RkItemModel>(sendCommand(RkQuery.GetWaiters()));
        }

        /// <summary>
        /// МХИК ва қадоқ кодлари рўйҳатини олиш
        /// </summary>
        /// <returns></returns>
        public (List<MenuPropData>, List<MenuPropData>) GetMXIKs()
        {
            // Both lists come from the same reply and are told apart by type ident. Without an
            // MXIK ident, no request for the property list is made.
            var mxikTypeIdent = GetMXIKTypeIdent();
            if (!string.IsNullOrEmpty(mxikTypeIdent.Item1))
            {
                var data = RkXmlConverter.ConvertToList<MenuPropData>(sendCommand(RkQuery.GetMXIKs()));
                if (data != null)
                {
                    var mxikList = data.Where(w => w.RKTypeIdent == mxikTypeIdent.Item1).ToList();

                    if (!string.IsNullOrEmpty(mxikTypeIdent.Item2))
                    {
                        var packageCodeList = data.Where(w => w.RKTypeIdent == mxikTypeIdent.Item2).ToList();
                        return (mxikList, packageCodeList);
                    }
                    // A missing package-code type yields an empty list rather than null, so only a
                    // missing MXIK type or a null reply gives (null, null).
                    return (mxikList, new List<MenuPropData>());
                }
                return (null, null);
            }
            return (null, null);

        }

        public (string, string) GetMXIKTypeIdent()
        {
            var data = RkXmlConverter.ConvertToList<MenuPropDataType>(sendCommand(RkQuery.GetMXIKTypeIdent()));
            // Type names match regardless of case by upper-casing, so mxik and Mxik also match.
            // The first match wins, and an absent type gives null.
            var mxikIdent = data.FirstOrDefault(f => f.RKTypeName?.ToUpper() == "MXIK")?.Ident;

            var packageCodeIdent = data.FirstOrDefault(f => f.RKTypeName?.ToUpper() == "PC")?.Ident;
            return (mxikIdent, packageCodeIdent);
        }

        public List<TaxDishType> GetTaxDishTypes()
        {
            return RkXmlConverter.ConvertToList<TaxDishType>(sendCommand(RkQuery.GetTaxDishTypes()));
        }

        /// <summary>
        /// Фаол меню рўйҳатини олиш
        /// </summary>
        /// <returns></returns>
        public List<MenuItem> ActiveMenuList()
        {
            return RkXmlConverter.ConvertToList<MenuItem>(sendCommand(RkQuery.ActiveMenuList()));
        }

        public List<MenuItem.PriceItem> GetPrices()
        {
            return RkXmlConverter.ConvertToList<MenuItem.PriceItem>(sendCommand(RkQuery.GetPrices()));
        }

        #region private methods
        /// <summary>
        /// Сўров юбориш
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        private string sendCommand(string query)
        {
            using (var webClient = new WebClient())
            {
                // Setting Credentials after UseDefaultCredentials replaces the default credentials
                // with the given login and password.
                webClient.UseDefaultCredentials = true;
                webClient.Credentials = new NetworkCredential(login, password);
                webClient.BaseAddress = url;
                // An empty address posts to BaseAddress, since WebClient's UploadData uses POST.
                // The reply bytes are decoded as UTF-8.
                byte[] response = webClient.UploadData("", Encoding.UTF8.GetBytes(query));
                return Encoding.UTF8.GetString(response);
            }
        }
        #endregion
    }
}
