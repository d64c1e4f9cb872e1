/*
 * Stand-in for CookComputing.XmlRpc.XmlRpcService (XML-RPC.NET), written for this project: an
 * IHttpHandler that reads an XML-RPC methodCall, calls the method of the derived class whose
 * [XmlRpcMethod] name matches (on the method or on the interface method it implements) and writes
 * the methodResponse, or a fault when anything fails. Fault codes other than those of an
 * XmlRpcFaultException follow the common interop set: -32700 bad XML, -32600 not a methodCall,
 * -32601 unknown method, -32602 bad parameters, -32500 the method threw.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Linq;

namespace CookComputing.XmlRpc
{
    public abstract class XmlRpcService : IHttpHandler
    {
        private static readonly ConcurrentDictionary<Type, Dictionary<string, MethodInfo>> MethodTables =
            new ConcurrentDictionary<Type, Dictionary<string, MethodInfo>>();

        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            // In this stub, a GET or any other non-POST request gets only a fixed plain-text line.
            // XML-RPC.NET instead answers a GET with a generated HTML page that documents the
            // service's methods, unless its auto-documentation is switched off.
            if (context.Request.HttpMethod != "POST")
            {
                context.Response.ContentType = "text/plain";
                context.Response.Write("This is an XML-RPC endpoint: POST an XML-RPC methodCall to it.");
                return;
            }
            byte[] response = Invoke(context.Request.InputStream);
            context.Response.ContentType = "text/xml";
            context.Response.ContentEncoding = Encoding.UTF8;
            context.Response.OutputStream.Write(response, 0, response.Length);
        }

        /// <summary>
        /// Handles one methodCall read from the stream and returns the UTF-8 methodResponse.
        /// </summary>
        public byte[] Invoke(Stream methodCall)
        {
            object result;
            MethodInfo method;
            try
            {
                method = Dispatch(methodCall, out result);
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                var fault = e as XmlRpcFaultException ?? new XmlRpcFaultException(-32500, e.Message);
                return WriteResponse(w => WriteFault(w, fault));
            }
            return WriteResponse(w =>
            {
                w.WriteStartElement("params");
                w.WriteStartElement("param");
                XmlRpcSerializer.Write(w, result, method.ReturnType);
                w.WriteEndElement();
                w.WriteEndElement();
            });
        }

        private MethodInfo Dispatch(Stream methodCall, out object result)
        {
            XDocument request;
            try
            {
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (XmlReader reader = XmlReader.Create(methodCall, settings))
                    request = XDocument.Load(reader);
            }
            catch (XmlException e)
            {
                throw new XmlRpcFaultException(-32700, "Request is not well-formed XML: " + e.Message);
            }
            XElement methodName = request.Root.Element("methodName");
            if (request.Root.Name != "methodCall" || methodName == null)
                throw new XmlRpcFaultException(-32600, "Request is not an XML-RPC methodCall");

            string name = methodName.Value.Trim();
            MethodInfo method;
            if (!MethodTables.GetOrAdd(GetType(), BuildMethodTable).TryGetValue(name, out method))
                throw new XmlRpcFaultException(-32601, "Unknown method " + name);

            XElement[] values = request.Root.Elements("params").Elements("param").Select(p => p.Element("value")).ToArray();
            ParameterInfo[] parameters = method.GetParameters();
            if (values.Length != parameters.Length || values.Contains(null))
                throw new XmlRpcFaultException(XmlRpcSerializer.InvalidParams,
                    name + " takes " + parameters.Length + " parameters, the request has " + values.Length);
            var arguments = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
                arguments[i] = XmlRpcSerializer.Parse(values[i], parameters[i].ParameterType, "parameter " + (i + 1));

            result = method.Invoke(this, arguments);
            return method;
        }

        // Maps XML-RPC method names to the public instance methods of the service type. A method's
        // name comes from its own [XmlRpcMethod] or from that of the interface method it implements.
        private static Dictionary<string, MethodInfo> BuildMethodTable(Type type)
        {
            var interfaceNames = new Dictionary<RuntimeMethodHandle, string>();
            foreach (Type contract in type.GetInterfaces())
            {
                InterfaceMapping map = type.GetInterfaceMap(contract);
                for (int i = 0; i < map.InterfaceMethods.Length; i++)
                {
                    var attribute = map.InterfaceMethods[i].GetCustomAttribute<XmlRpcMethodAttribute>();
                    if (attribute != null) interfaceNames[map.TargetMethods[i].MethodHandle] = attribute.Method;
                }
            }
            var table = new Dictionary<string, MethodInfo>();
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                var attribute = method.GetCustomAttribute<XmlRpcMethodAttribute>();
                string name;
                if (attribute != null) name = attribute.Method;
                else if (!interfaceNames.TryGetValue(method.MethodHandle, out name)) continue;
                if (!table.ContainsKey(name)) table.Add(name, method);
            }
            return table;
        }

        private static byte[] WriteResponse(Action<XmlWriter> writeBody)
        {
            var buffer = new MemoryStream();
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false) };
            using (XmlWriter writer = XmlWriter.Create(buffer, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("methodResponse");
                writeBody(writer);
                writer.WriteEndElement();
            }
            return buffer.ToArray();
        }

        private static void WriteFault(XmlWriter writer, XmlRpcFaultException fault)
        {
            writer.WriteStartElement("fault");
            var members = new { faultCode = fault.FaultCode, faultString = fault.FaultString ?? "" };
            XmlRpcSerializer.Write(writer, members, members.GetType());
            writer.WriteEndElement();
        }
    }
}
