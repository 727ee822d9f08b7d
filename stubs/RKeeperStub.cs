// Stand-in for the r_keeper XML interface (HTTPS POST /rk7api/v0/xmlinterface.xml, Basic login
// checked): answers GetOrder and the GetRefData queries of RkQuery from a small menu and the orders
// that the run puts in with POST /stub/orders. TillStub plays the till that sends payment XML.
using System.Collections.Concurrent;
using System.Security;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace Stubs
{
    public static class RKeeperStub
    {
        public const string Login = "rk", Password = "rk-pass";

        record Dish(long Ident, string Code, string Name, long Price, string TaxDishType, string Mxik, string PackageCode, string SaleObjectType = "sotMenuItem");

        /// <summary>
        /// The menu is fixed at these three items, and every reference answer and every order built
        /// through /stub/orders comes from them, whereas a real r_keeper reads its reference data
        /// from its own database.
        /// </summary>
        static readonly Dish[] menu =
        {
            new(1001, "1", "Tea", 500, "1", "10101001001000000", "1500"),
            new(1002, "2", "Bread", 300, "2", "10202002002000000", null),
            new(1003, "3", "Lunch", 2000, "1", null, null, "sotComboMenuItem")
        };

        static readonly Dictionary<string, Func<IEnumerable<XElement>>> references = new(StringComparer.OrdinalIgnoreCase)
        {
            ["MenuItems"] = () => menu.Select(d => item(d.Ident, ("Code", d.Code), ("Name", d.Name), ("Status", "rsActive"), ("SaleObjectType", d.SaleObjectType), ("TaxDishType", d.TaxDishType), ("MainParentIdent", "1"))),
            ["PRICES"] = () => menu.Select(d => item(d.Ident + 5000, ("ObjectID", d.Ident.ToString()), ("Species", "psDish"), ("PriceType", "1"), ("Value", d.Price.ToString()), ("Modifiers", "[]"))),
            ["GeneratedPropTypes"] = () => new[] { item(1, ("RKPropName", "MXIK code"), ("RKTypeName", "MXIK")), item(2, ("RKPropName", "Package code"), ("RKTypeName", "PC")) },
            ["GeneratedPropDatas"] = () => menu.Where(d => d.Mxik != null).Select(d => item(d.Ident + 7000, ("RKTypeIdent", "1"), ("ObjectIdent", d.Ident.ToString()), ("PropertyVal", d.Mxik)))
                .Concat(menu.Where(d => d.PackageCode != null).Select(d => item(d.Ident + 8000, ("RKTypeIdent", "2"), ("ObjectIdent", d.Ident.ToString()), ("PropertyVal", d.PackageCode)))),
            ["TaxDishTypes"] = () => new[] { item(1, ("Name", "VAT 12%")), item(2, ("Name", "No VAT 0%")) },
            ["Currencies"] = () => new[] { item(1, ("Name", "Cash"), ("Status", "rsActive"), ("MainParentIdent", "100")), item(5, ("Name", "QR Rahmat"), ("Status", "rsActive"), ("MainParentIdent", "101")) },
            ["EMPLOYEES"] = () => new[] { item(11, ("Code", "11"), ("Name", "Cashier")) },
            ["RESTAURANTS"] = () => new[] { item(1, ("Name", "Stub restaurant"), ("Status", "rsActive")) }
        };

        static readonly ConcurrentDictionary<string, XElement> orders = new();

        static XElement item(long ident, params (string name, string value)[] values) =>
            new("Item", new XAttribute("Ident", ident), new XAttribute("ItemIdent", ident), values.Where(v => v.value != null).Select(v => new XAttribute(v.name, v.value)));

        static string reply(string cmd, object content) =>
            new XDocument(new XElement("RK7QueryResult", new XAttribute("Status", "Ok"), new XElement("CommandResult", new XAttribute("CMD", cmd), new XAttribute("Status", "Ok"), content))).ToString();

        /// <summary>
        /// An order from {guid, dishes: [{id, quantity}], pays: [{id, amount}]}; quantity is in
        /// thousandths, as r_keeper counts.
        /// </summary>
        static XElement order(JsonObject body)
        {
            var guid = (string)body["guid"];
            var dishes = ((JsonArray)body["dishes"] ?? new JsonArray()).Select(d =>
            {
                var dish = menu.Single(m => m.Ident == (long)d["id"]);
                var quantity = (long)d["quantity"];
                return new XElement(dish.SaleObjectType == "sotComboMenuItem" ? "Combo" : "Dish", new XAttribute("id", dish.Ident), new XAttribute("code", dish.Code), new XAttribute("name", dish.Name),
                    new XAttribute("price", dish.Price), new XAttribute("quantity", quantity), new XAttribute("amount", dish.Price * quantity / 1000));
            }).ToList();
            var pays = ((JsonArray)body["pays"] ?? new JsonArray()).Select(p => new XElement("Pay", new XAttribute("id", (string)p["id"]), new XAttribute("amount", (long)p["amount"]))).ToList();
            var sum = dishes.Sum(d => (long)d.Attribute("amount"));
            return new XElement("Order", new XAttribute("guid", guid), new XAttribute("seqNumber", orders.Count + 1), new XAttribute("orderSum", sum),
                new XAttribute("unpaidSum", sum - pays.Sum(p => (long)p.Attribute("amount"))), new XAttribute("discountSum", 0), new XAttribute("totalPieces", dishes.Count),
                new XAttribute("paid", 0), new XAttribute("finished", 0), new XAttribute("openTime", DateTime.Now.ToString("s")),
                new XElement("Waiter", new XAttribute("id", "11"), new XAttribute("code", "11"), new XAttribute("name", "Cashier")),
                new XElement("Table", new XAttribute("id", "3"), new XAttribute("code", "3"), new XAttribute("name", "Table 3")),
                new XElement("Station", new XAttribute("id", "1"), new XAttribute("code", "1"), new XAttribute("name", "Till 1")),
                new XElement("Guests", new XAttribute("count", 1), new XElement("Guest", new XAttribute("guestLabel", "1"))),
                new XElement("Session", new XAttribute("uni", 1), new XAttribute("sessionID", 1), new XAttribute("remindTime", DateTime.Now.ToString("s")), dishes, pays));
        }

        public static void Map(RouteGroupBuilder routes)
        {
            routes.MapPost("/rk7api/v0/xmlinterface.xml", async (HttpContext http) =>
            {
                var auth = http.Request.Headers.Authorization.ToString();
                if (auth != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Login + ":" + Password)))
                {
                    http.Response.Headers.WWWAuthenticate = "Basic realm=\"rk7\"";
                    return Results.Unauthorized();
                }
                var query = XDocument.Parse(await new StreamReader(http.Request.Body).ReadToEndAsync()).Root.Elements().First();
                var cmd = (string)query.Attribute("CMD");
                if (cmd == "GetOrder")
                {
                    var guid = (string)query.Element("Order")?.Attribute("guid");
                    return orders.TryGetValue(guid ?? "", out var found)
                        ? Results.Content(reply(cmd, found), "application/xml")
                        : Results.Content(new XElement("RK7QueryResult", new XAttribute("Status", "Query Error"), new XAttribute("ErrorText", "Order " + SecurityElement.Escape(guid) + " not found")).ToString(), "application/xml");
                }
                // Only CMD, RefName and, for GetOrder, the order guid are read from the query.
                // Options that a real GetRefData takes, such as OnlyActive, change nothing here.
                var name = (string)query.Attribute("RefName");
                // Any command other than GetOrder and GetRefData, and any reference name not in
                // the table above, gets a Query Error, although r_keeper's XML interface has many
                // more commands.
                return cmd == "GetRefData" && name != null && references.TryGetValue(name, out var items)
                    ? Results.Content(reply(cmd, new XElement("RK7Reference", new XAttribute("Name", name), new XElement("Items", items()))), "application/xml")
                    : Results.Content(new XElement("RK7QueryResult", new XAttribute("Status", "Query Error"), new XAttribute("ErrorText", "Unknown query " + cmd + " " + name)).ToString(), "application/xml");
            });
            routes.MapPost("/stub/orders", (JsonObject body) =>
            {
                var made = order(body);
                orders[(string)made.Attribute("guid")] = made;
                return Results.Content(made.ToString(), "application/xml");
            });
        }
    }
}
