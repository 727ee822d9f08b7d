/*
 * Newtonsoft.Json converter that writes a DateTime as text in the format string passed to its
 * constructor, using the invariant culture so separators and digits do not vary by machine.
 */
using System;
using Newtonsoft.Json;

namespace CaldaFen.Helpers
{
    public class DateFormatConverter : JsonConverter
    {
        private string _dateFormat;
        /// <summary>
        /// The format comes from the second argument of the JsonConverter attribute, such as
        /// "yyyy-MM-dd HH:mm:ss" on the Time properties.
        /// </summary>
        public DateFormatConverter(string dateFormat)
        {
            _dateFormat = dateFormat;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is DateTime d)
            {
                writer.WriteValue(d.ToString(_dateFormat, System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime);
        }
    }
}
