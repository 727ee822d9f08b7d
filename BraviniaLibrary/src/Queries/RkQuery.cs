/*
 * Builds request bodies as XML text. Each static method returns a complete document with an XML
 * declaration and an RK7Query root. GetOrder sends a GetOrder command carrying one order guid. The
 * other methods send GetRefData for a named reference, with a PropMask listing the fields to
 * return, and some add OnlyActive. The methods share no state, can be called in any order, and
 * only return the text, leaving delivery to the caller.
 */
using System;
using System.Security;
using System.Text;

namespace BraviniaLibrary.Queries
{
    public class RkQuery
    {
        /// <summary>
        /// orderId must not be null, since Contains is called on it before anything else.
        /// </summary>
        public static string GetOrder(string orderId)
        {
            // Adds braces only when no '{' appears anywhere in the id. "A1B2" becomes "{A1B2}",
            // "{A1B2}" stays unchanged, and "x{y" is also left as it is.
            if(!orderId.Contains("{"))
            {
                orderId = "{" + orderId + "}";
            }

            // AppendLine puts Environment.NewLine after every line, so the result spans several
            // lines and ends with a newline.
            StringBuilder str = new StringBuilder();
            str.AppendLine(@"<?xml version=""1.0"" encoding=""utf-8""?>");
            str.AppendLine(@"<RK7Query>");
            // This method uses the element name RK7Command, while all the other builders use
            // RK7CMD.
            str.AppendLine(@"<RK7Command CMD=""GetOrder"">");
            // SecurityElement.Escape turns &, <, >, double and single quotes into entities, so
            // quote characters in the id cannot end the guid attribute early.
            str.AppendLine(@"<Order guid=""" + SecurityElement.Escape(orderId) + @"""/>");
            str.AppendLine(@"</RK7Command>");
            str.AppendLine(@"</RK7Query>");

            return str.ToString();
        }

        public static string GetRestaurant()
        {
            StringBuilder str = new StringBuilder();
            str.AppendLine(@"<?xml version=""1.0"" encoding=""utf-8""?>");
            str.AppendLine(@"<RK7Query>");
            str.AppendLine(@"<RK7CMD CMD=""GetRefData"" RefName=""RESTAURANTS"" PropMask=""items.(ItemIdent,GUIDString,Name,AltName,Status)"" />");
            str.AppendLine(@"</RK7Query>");

            return str.ToString();
        }

        public static string GetCurrencies()
        {
            StringBuilder str = new StringBuilder();
            str.AppendLine(@"<?xml version=""1.0"" encoding=""utf-8""?>");
            str.AppendLine(@"<RK7Query>");
            // The property names here are separated by comma and space, and NAME is upper case,
            // unlike the other masks.
            str.AppendLine(@"<RK7CMD CMD=""GetRefData"" RefName=""Currencies"" PropMask=""items.(Ident, AltName, NAME, Status, MainParentIdent)"" />");
            str.AppendLine(@"</RK7Query>");

            return str.ToString();
        }

        public static string GetWaiters()
        {
            StringBuilder str = new StringBuilder();
            str.AppendLine(@"<?xml version=""1.0"" encoding=""utf-8""?>");
            str.AppendLine(@"<RK7Query>");
            // XML allows spaces around the equals sign, so CMD = "GetRefData" parses the same as
            // the compact form.
            str.AppendLine(@"<RK7CMD CMD = ""GetRefData"" RefName=""EMPLOYEES"" OnlyActive=""1"" PropMask=""items.(Ident,Code,Name)""/>");
            str.AppendLine(@"</RK7Query>");

            return str.ToString();
        }

        public static string GetMXIKs()
        {
            StringBuilder str = new StringBuilder();
            str.AppendLine(@"<?xml version=""1.0"" encoding=""utf-8""?>");
            str.AppendLine(@"<RK7Query>");
            // The four requested fields match the last four properties of MenuPropData.
            str.AppendLine(@"<RK7CMD CMD=""GetRefData"" RefName=""GeneratedPropDatas"" OnlyActive=""1"" PropMask=""items.(ItemIdent, RKTypeIdent, ObjectIdent, PropertyVal)""/>");
            str.AppendLine(@"</RK7Query>");

            return str.ToString();
        }

        public static string GetMXIKTypeIdent()
        {
            StringBuilder str = new StringBuilder();
            str.AppendLine(@"<?xml version=""1.0"" encoding=""utf-8""?>");
            str.AppendLine(@"<RK7Query>");
            // The three requested fields match the properties of MenuPropDataType other than
            // Ident.
            str.AppendLine(@"<RK7CMD CMD=""GetRefData"" RefName=""GeneratedPropTypes"" OnlyActive=""1"" PropMask=""items.(ItemIdent, RKPropName, RKTypeName)""/>");
            str.AppendLine(@"</RK7Query>");

            return str.ToString();
        }

        public static string GetTaxDishTypes()
        {
            StringBuilder str = new StringBuilder();
            str.AppendLine(@"<?xml version=""1.0"" encoding=""utf-8""?>");
            str.AppendLine(@"<RK7Query>");
            str.AppendLine(@"<RK7CMD CMD=""GetRefData"" RefName=""TaxDishTypes"" PropMask=""items.(ItemIdent, Name)""/>");
            str.AppendLine(@"</RK7Query>");

            return str.ToString();
        }

        public static string ActiveMenuList()
        {
            StringBuilder str = new StringBuilder();
            str.AppendLine(@"<?xml version=""1.0"" encoding=""utf-8""?>");
            str.AppendLine(@"<RK7Query>");
            // OnlyActive limits the result to active items. MXIK, Tax, PackageCode and prices are
            // not requested here; GetPrices and GetMXIKs return them separately.
            str.AppendLine(@"<RK7CMD CMD=""GetRefData"" RefName=""MenuItems"" OnlyActive=""1"" PropMask=""items.(Code, ItemIdent, CategPath, Name, GUIDString, Status, UseStartSale, MainParentIdent,ModiScheme, SaleObjectType, ComboScheme, TaxDishType)""/>");
            str.AppendLine(@"</RK7Query>");
            return str.ToString();
        }

        public static string GetPrices()
        {
            StringBuilder str = new StringBuilder();
            str.AppendLine(@"<?xml version=""1.0"" encoding=""utf-8""?>");
            str.AppendLine(@"<RK7Query>");
            // Asks for prices of every kind in one request. MinTarifAmount and MaxTarifAmount are
            // included; ModifierItem.PriceItem has matching properties, and MenuItem keeps its own
            // pair of these fields.
            str.AppendLine(@"<RK7CMD CMD=""GetRefData"" RefName=""PRICES"" PropMask=""items.(Ident, ItemIdent, CategPath, SourceIdent, ObjectID, Species, PriceType, Modifiers, Value,MinTarifAmount,MaxTarifAmount)""/>");
            str.AppendLine(@"</RK7Query>");
            return str.ToString();
        }
    }
}
