using System;
using System.Text.RegularExpressions;

namespace Selvavex.Framework.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Fills each {Name} placeholder of the template with the value of the object's property of
        /// that name; a placeholder that names no property stays as it is.
        /// </summary>
        public static string RegexFormat(this string template, object source)
        {
            Type type = source.GetType();
            return Regex.Replace(template, @"\{(\w+)\}", match =>
            {
                var property = type.GetProperty(match.Groups[1].Value);
                if (property == null)
                {
                    return match.Value;
                }
                object value = property.GetValue(source, null);
                return value == null ? "" : value.ToString();
            });
        }
    }
}
