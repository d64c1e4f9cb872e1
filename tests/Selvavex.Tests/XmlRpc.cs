using System.Globalization;
using System.Xml.Linq;

namespace Selvavex.Tests;

/// <summary>
/// Writes XML-RPC calls from C# values (string, int, bool, DateTime, byte[], arrays,
/// dictionaries as structs) and returns the response's value element, or fails on a fault.
/// </summary>
public static class XmlRpc
{
    public static XElement Call(Browser browser, string url, string method, params object[] parameters)
    {
        var body = Response(browser, url, method, parameters);
        Assert.True(body.Element("fault") == null, "fault: " + body);
        return body.Descendants("value").First();
    }

    /// <summary>
    /// The whole methodResponse, a fault included.
    /// </summary>
    public static XElement Response(Browser browser, string url, string method, params object[] parameters)
    {
        var call = new XElement("methodCall", new XElement("methodName", method),
            new XElement("params", parameters.Select(p => new XElement("param", Value(p)))));
        return XElement.Parse(Browser.Text(browser.PostBody(url, call.ToString(), "text/xml")));
    }

    public static XElement Value(object value) => new XElement("value", value switch
    {
        string s => new XElement("string", s),
        int i => new XElement("int", i),
        bool b => new XElement("boolean", b ? 1 : 0),
        DateTime d => new XElement("dateTime.iso8601", d.ToString("yyyyMMddTHH:mm:ss", CultureInfo.InvariantCulture)),
        byte[] bytes => new XElement("base64", Convert.ToBase64String(bytes)),
        IDictionary<string, object> map => new XElement("struct",
            map.Select(m => new XElement("member", new XElement("name", m.Key), Value(m.Value)))),
        System.Collections.IEnumerable list => new XElement("array", new XElement("data", list.Cast<object>().Select(Value))),
        _ => throw new ArgumentException(value?.GetType().Name),
    });

    /// <summary>
    /// The member of a struct value.
    /// </summary>
    public static string Member(XElement structValue, string name) =>
        structValue.Descendants("member").First(m => m.Element("name").Value == name).Element("value").Value;

    /// <summary>
    /// The items of an array value.
    /// </summary>
    public static List<XElement> Items(XElement arrayValue) =>
        arrayValue.Element("array").Element("data").Elements("value").ToList();
}
