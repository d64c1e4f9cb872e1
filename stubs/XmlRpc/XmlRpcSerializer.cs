/*
 * Stand-in for CookComputing.XmlRpc (XML-RPC.NET), written for this project: turns an XML-RPC
 * <value> into a .NET value of a given type and writes a .NET value back as a <value>.
 * A conversion that cannot be made throws an XmlRpcFaultException with code -32602.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace CookComputing.XmlRpc
{
    /// <summary>
    /// Converts between XML-RPC &lt;value&gt; elements and .NET values, keeping no state beyond the
    /// date pattern. Parse dispatches on the requested type and the element's type tag, recursing
    /// into array items and struct members, and reports any failed conversion as an
    /// XmlRpcFaultException with code -32602 and a path such as "p.items[2]". Structs are built by
    /// creating the type and filling public fields and writable properties by name;
    /// XmlRpcMissingMapping decides whether an absent member is skipped or a fault. Write picks the
    /// tag from the runtime type, writes null as an empty value of the declared kind, and recurses
    /// through arrays and struct members.
    /// </summary>
    internal static class XmlRpcSerializer
    {
        public const int InvalidParams = -32602;

        private static readonly Regex IsoDate = new Regex(
            @"^(\d{4})-?(\d\d)-?(\d\d)T(\d\d):?(\d\d):?(\d\d)(\.\d+)?(Z|[+-]\d\d:?\d\d)?$");

        // Reading

        public static object Parse(XElement value, Type type, string where)
        {
            // A <value> without a type element holds a string.
            XElement typed = value.Elements().FirstOrDefault();
            string kind = typed == null ? "string" : typed.Name.LocalName;
            string text = typed == null ? value.Value : typed.Value;

            if (type == typeof(string))
            {
                // Lenient: a scalar of another type given for a string becomes its text.
                if (kind == "array" || kind == "struct" || kind == "base64") throw Mismatch(where, type, kind, text);
                return text;
            }
            if (type == typeof(int))
            {
                int i;
                if ((kind == "int" || kind == "i4" || kind == "string")
                    && int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                    return i;
                throw Mismatch(where, type, kind, text);
            }
            if (type == typeof(bool))
            {
                string t = text.Trim();
                bool b;
                if (kind != "boolean" && kind != "string") throw Mismatch(where, type, kind, text);
                if (t == "1" || t == "0") return t == "1";
                if (bool.TryParse(t, out b)) return b;
                throw Mismatch(where, type, kind, text);
            }
            if (type == typeof(double))
            {
                double d;
                if ((kind == "double" || kind == "int" || kind == "i4" || kind == "string")
                    && double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    return d;
                throw Mismatch(where, type, kind, text);
            }
            if (type == typeof(DateTime))
            {
                if (kind != "dateTime.iso8601" && kind != "string") throw Mismatch(where, type, kind, text);
                return ParseDateTime(text.Trim(), where);
            }
            if (type == typeof(byte[]))
            {
                if (kind != "base64") throw Mismatch(where, type, kind, text);
                try { return Convert.FromBase64String(Regex.Replace(text, @"\s", "")); }
                catch (FormatException) { throw Fault(where + ": invalid base64 data"); }
            }
            if (type.IsArray)
            {
                if (kind != "array") throw Mismatch(where, type, kind, text);
                XElement[] items = typed.Elements("data").Elements("value").ToArray();
                Array array = Array.CreateInstance(type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++)
                    array.SetValue(Parse(items[i], type.GetElementType(), where + "[" + i + "]"), i);
                return array;
            }
            if (kind != "struct" || type.IsPrimitive) throw Mismatch(where, type, kind, text);
            return ParseStruct(typed, type, where);
        }

        private static object ParseStruct(XElement xmlStruct, Type type, string where)
        {
            var members = xmlStruct.Elements("member")
                .GroupBy(m => ((string)m.Element("name") ?? "").Trim())
                .ToDictionary(g => g.Key, g => g.Last().Element("value"));
            object result = Activator.CreateInstance(type);   // a struct is filled in its box
            foreach (MemberInfo member in MappedMembers(type, true))
            {
                XElement value;
                if (!members.TryGetValue(member.Name, out value) || value == null)
                {
                    if (MissingAction(member, type) == MappingAction.Ignore) continue;
                    throw Fault(where + ": struct member '" + member.Name + "' is missing");
                }
                var field = member as FieldInfo;
                if (field != null)
                    field.SetValue(result, Parse(value, field.FieldType, where + "." + member.Name));
                else
                {
                    var property = (PropertyInfo)member;
                    property.SetValue(result, Parse(value, property.PropertyType, where + "." + member.Name), null);
                }
            }
            return result;
        }

        private static MappingAction MissingAction(MemberInfo member, Type type)
        {
            // The member's own attribute wins over the type's; without either a missing member is an error.
            var attribute = member.GetCustomAttribute<XmlRpcMissingMappingAttribute>()
                ?? type.GetCustomAttribute<XmlRpcMissingMappingAttribute>();
            return attribute == null ? MappingAction.Error : attribute.Action;
        }

        private static DateTime ParseDateTime(string text, string where)
        {
            Match m = IsoDate.Match(text);
            if (!m.Success) throw Fault(where + ": invalid dateTime.iso8601 '" + text + "'");
            Func<int, int> n = g => int.Parse(m.Groups[g].Value, CultureInfo.InvariantCulture);
            DateTime result;
            try { result = new DateTime(n(1), n(2), n(3), n(4), n(5), n(6)); }
            catch (ArgumentOutOfRangeException) { throw Fault(where + ": invalid dateTime.iso8601 '" + text + "'"); }
            if (m.Groups[7].Success)
                result = result.AddTicks((long)Math.Round(double.Parse("0" + m.Groups[7].Value, CultureInfo.InvariantCulture) * TimeSpan.TicksPerSecond));
            string zone = m.Groups[8].Value;
            if (zone == "") return result;   // no zone: taken as given (Kind Unspecified)
            if (zone != "Z")
            {
                // An offset is converted to UTC: local time minus the offset.
                string digits = zone.Replace(":", "");
                var offset = new TimeSpan(int.Parse(digits.Substring(1, 2)), int.Parse(digits.Substring(3, 2)), 0);
                result = zone[0] == '+' ? result - offset : result + offset;
            }
            return DateTime.SpecifyKind(result, DateTimeKind.Utc);
        }

        private static XmlRpcFaultException Mismatch(string where, Type expected, string kind, string text)
        {
            if (text.Length > 40) text = text.Substring(0, 40) + "...";
            string got = kind == "array" || kind == "struct" ? "an " + kind : "<" + kind + ">" + text + "</" + kind + ">";
            return Fault(where + ": cannot convert " + got + " to " + expected.Name);
        }

        private static XmlRpcFaultException Fault(string message)
        {
            return new XmlRpcFaultException(InvalidParams, message);
        }

        // Writing

        public static void Write(XmlWriter writer, object value, Type declared)
        {
            writer.WriteStartElement("value");
            if (value == null)
            {
                // null is written as an empty value of the declared kind.
                if (declared == typeof(byte[])) Element(writer, "base64", "");
                else if (declared.IsArray) WriteArray(writer, new object[0], typeof(object));
                else Element(writer, "string", "");
            }
            else if (value is string) Element(writer, "string", (string)value);
            else if (value is int || value is short || value is byte)
                Element(writer, "int", Convert.ToInt32(value).ToString(CultureInfo.InvariantCulture));
            else if (value is bool) Element(writer, "boolean", (bool)value ? "1" : "0");
            else if (value is double || value is float || value is decimal)
                Element(writer, "double", Convert.ToDouble(value).ToString("0.0###############", CultureInfo.InvariantCulture));
            else if (value is DateTime)
                Element(writer, "dateTime.iso8601", ((DateTime)value).ToString("yyyyMMdd'T'HH':'mm':'ss", CultureInfo.InvariantCulture));
            else if (value is byte[]) Element(writer, "base64", Convert.ToBase64String((byte[])value));
            else if (value is IEnumerable)
                WriteArray(writer, (IEnumerable)value, declared.IsArray ? declared.GetElementType() : typeof(object));
            else
            {
                writer.WriteStartElement("struct");
                foreach (MemberInfo member in MappedMembers(value.GetType(), false))
                {
                    var field = member as FieldInfo;
                    var property = member as PropertyInfo;
                    writer.WriteStartElement("member");
                    Element(writer, "name", member.Name);
                    if (field != null) Write(writer, field.GetValue(value), field.FieldType);
                    else Write(writer, property.GetValue(value, null), property.PropertyType);
                    writer.WriteEndElement();
                }
                writer.WriteFullEndElement();
            }
            writer.WriteEndElement();
        }

        // Always <x></x>, never <x />: some blog clients read responses rather naively.
        private static void Element(XmlWriter writer, string name, string text)
        {
            writer.WriteStartElement(name);
            writer.WriteString(text);
            writer.WriteFullEndElement();
        }

        private static void WriteArray(XmlWriter writer, IEnumerable items, Type elementType)
        {
            writer.WriteStartElement("array");
            writer.WriteStartElement("data");
            foreach (object item in items)
                Write(writer, item, item == null ? elementType : item.GetType());
            writer.WriteFullEndElement();
            writer.WriteEndElement();
        }

        // Public instance fields, then properties (readable ones for writing, writable ones for
        // reading), each in declaration order.
        private static MemberInfo[] MappedMembers(Type type, bool forReading)
        {
            var fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Where(f => !f.IsInitOnly || !forReading).OrderBy(f => f.MetadataToken);
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && (forReading ? p.CanWrite : p.CanRead))
                .OrderBy(p => p.MetadataToken);
            return fields.Cast<MemberInfo>().Concat(properties).ToArray();
        }
    }
}
