/*
 * Parses the reply text with XDocument, takes the first element at any depth whose local name is
 * Order or Items (so namespaces do not matter), and builds models from it by reflection. convert
 * creates each object through its parameterless constructor. It fills properties from attributes
 * through parse, and recurses into child elements for class and list properties. An attribute or
 * element with no matching public property is skipped. So is a value parse cannot read. Either way
 * the property keeps whatever the constructor gave it.
 */
using BraviniaLibrary.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace BraviniaLibrary.Converter
{
    /// <summary>
    /// Reads the r_keeper XML interface's replies into the models: each attribute goes to the
    /// property of the same name (case ignored), each child element to the property named after it,
    /// a list property collecting every child of that name.
    /// </summary>
    public static class RkXmlConverter
    {
        /// <summary>
        /// The Order element of a GetOrder reply, or null when the reply has none.
        /// </summary>
        public static OrderModel ConvertOrderModel(string xml)
        {
            var order = XDocument.Parse(xml).Descendants().FirstOrDefault(e => e.Name.LocalName == "Order");
            return order == null ? null : (OrderModel)convert(order, typeof(OrderModel));
        }

        /// <summary>
        /// The items of a GetRefData reply.
        /// </summary>
        public static List<T> ConvertToList<T>(string xml)
        {
            var items = XDocument.Parse(xml).Descendants().FirstOrDefault(e => e.Name.LocalName == "Items");
            // A reply without an Items element gives an empty list, not null.
            return (items?.Elements() ?? Enumerable.Empty<XElement>()).Select(e => (T)convert(e, typeof(T))).ToList();
        }

        private static object convert(XElement element, Type type)
        {
            var result = Activator.CreateInstance(type);
            foreach (var attribute in element.Attributes())
            {
                var property = find(type, attribute.Name.LocalName);
                // A Nullable property such as int? is parsed as its underlying int, so the same
                // rules cover both.
                var value = property == null ? null : parse(attribute.Value, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
                // A null result is never assigned, so a property's initial value survives an
                // unreadable or unsupported attribute.
                if (value != null)
                    property.SetValue(result, value);
            }
            foreach (var child in element.Elements())
            {
                var property = find(type, child.Name.LocalName);
                // String and value-type properties are filled only from attributes; a child
                // element with such a name is ignored.
                if (property == null || property.PropertyType == typeof(string) || property.PropertyType.IsValueType)
                    continue;
                if (typeof(IList).IsAssignableFrom(property.PropertyType))
                {
                    // A list the constructor already made is reused. Otherwise one is created from
                    // the property's own type, which must therefore be a concrete class; an
                    // interface type would throw in Activator.CreateInstance.
                    var list = (IList)property.GetValue(result);
                    if (list == null)
                        property.SetValue(result, list = (IList)Activator.CreateInstance(property.PropertyType));
                    // The item type is the list type's first generic argument, so the list
                    // property must be generic, such as List<T>.
                    list.Add(convert(child, property.PropertyType.GetGenericArguments()[0]));
                }
                else
                    property.SetValue(result, convert(child, property.PropertyType));
            }
            return result;
        }

        private static PropertyInfo find(Type type, string name) =>
            type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

        private static object parse(string text, Type type)
        {
            if (type == typeof(string))
                return text;
            if (type == typeof(bool))
                return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
            if (type == typeof(DateTime))
                return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : (object)null;
            if (type == typeof(int) || type == typeof(long))
                return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var number) ? Convert.ChangeType(Math.Truncate(number), type) : null;
            // Any other property type, such as decimal or an enum, is never filled from an
            // attribute.
            return null;
        }
    }
}
