// A small replacement for XML-RPC.NET (namespace CookComputing.XmlRpc), written for Welveno; it is
// not the original library. This file holds the client side: it writes the methodCall, posts it
// over HTTP and reads the methodResponse.
//
// Values map as: int <-> i4/int, string <-> string (an untyped value is read as a string),
// bool <-> boolean, double <-> double, DateTime <-> dateTime.iso8601, byte[] <-> base64,
// Hashtable/XmlRpcStruct <-> struct, Array <-> array. An array is read as a typed array (int[],
// string[], XmlRpcStruct[], ...) when all its elements have one type, otherwise as object[].

using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace CookComputing.XmlRpc
{
    /// <summary>
    /// The base class of the objects XmlRpcProxyGen.Create returns; it holds the connection settings.
    /// </summary>
    public class XmlRpcClientProtocol
    {
        private static readonly string[] dateFormats = new string[] {
            "yyyyMMdd'T'HH:mm:ss", "yyyyMMdd'T'HH:mm:ss'Z'",
            "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd'T'HH:mm:ss'Z'" };

        private string url;
        private WebHeaderCollection headers = new WebHeaderCollection();
        private bool keepAlive = true;

        public XmlRpcClientProtocol()
        {
        }

        /// <summary>The address every call is posted to.</summary>
        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        /// <summary>Extra HTTP headers sent with every call (for example Authorization).</summary>
        public WebHeaderCollection Headers
        {
            get { return headers; }
        }

        /// <summary>Whether the HTTP connection is kept open after a call.</summary>
        public bool KeepAlive
        {
            get { return keepAlive; }
            set { keepAlive = value; }
        }

        /// <summary>
        /// Calls methodName on the server with args and returns the result as returnType.
        /// A fault from the server is thrown as XmlRpcFaultException.
        /// </summary>
        protected object Invoke(string methodName, Type returnType, object[] args)
        {
            if (url == null || url.Length == 0)
                throw new InvalidOperationException("XmlRpcClientProtocol.Url is not set");

            byte[] body = BuildRequest(methodName, args);

            // Only the URL, method, content type, keep-alive, Expect100Continue, extra headers and
            // content length are set on the request, so HttpWebRequest's defaults apply to
            // timeout, credentials, proxy and user agent; XML-RPC.NET's client protocol lets
            // callers set these through properties.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/xml";
            request.KeepAlive = keepAlive;
            // Post the body at once instead of waiting for "100 Continue", which many servers never send.
            request.ServicePoint.Expect100Continue = false;
            foreach (string name in headers.AllKeys)
            {
                request.Headers.Add(name, headers[name]);
            }
            request.ContentLength = body.Length;
            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(body, 0, body.Length);
            }

            object result;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream responseStream = response.GetResponseStream())
            {
                result = ReadResponse(responseStream);
            }

            if (returnType == typeof(void))
                return null;
            return ConvertResult(result, returnType);
        }

        // ---- request ----

        private static byte[] BuildRequest(string methodName, object[] args)
        {
            MemoryStream buffer = new MemoryStream();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);
            using (XmlWriter w = XmlWriter.Create(buffer, settings))
            {
                w.WriteStartDocument();
                w.WriteStartElement("methodCall");
                w.WriteElementString("methodName", methodName);
                w.WriteStartElement("params");
                if (args != null)
                {
                    foreach (object arg in args)
                    {
                        w.WriteStartElement("param");
                        WriteValue(w, arg);
                        w.WriteEndElement();
                    }
                }
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndDocument();
            }
            return buffer.ToArray();
        }

        private static void WriteValue(XmlWriter w, object value)
        {
            if (value == null)
                throw new ArgumentException("XML-RPC has no null value; a null cannot be sent");

            w.WriteStartElement("value");
            if (value is string)
            {
                w.WriteElementString("string", (string)value);
            }
            else if (value is int)
            {
                w.WriteElementString("i4", ((int)value).ToString(CultureInfo.InvariantCulture));
            }
            else if (value is bool)
            {
                w.WriteElementString("boolean", (bool)value ? "1" : "0");
            }
            else if (value is double)
            {
                w.WriteElementString("double", ((double)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is DateTime)
            {
                w.WriteElementString("dateTime.iso8601",
                    ((DateTime)value).ToString("yyyyMMdd'T'HH:mm:ss", CultureInfo.InvariantCulture));
            }
            else if (value is byte[])
            {
                w.WriteElementString("base64", Convert.ToBase64String((byte[])value));
            }
            else if (value is IDictionary)
            {
                w.WriteStartElement("struct");
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    w.WriteStartElement("member");
                    w.WriteElementString("name", entry.Key.ToString());
                    WriteValue(w, entry.Value);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            else if (value is Array)
            {
                w.WriteStartElement("array");
                w.WriteStartElement("data");
                foreach (object item in (Array)value)
                {
                    WriteValue(w, item);
                }
                w.WriteEndElement();
                w.WriteEndElement();
            }
            else
            {
                throw new ArgumentException("A value of type " + value.GetType().FullName
                    + " cannot be sent as XML-RPC");
            }
            w.WriteEndElement();
        }

        // ---- response ----

        private static object ReadResponse(Stream stream)
        {
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;   // keeps whitespace inside <string> values
            doc.XmlResolver = null;
            doc.Load(stream);

            XmlElement root = doc.DocumentElement;
            if (root == null || root.Name != "methodResponse")
                throw new XmlException("The response is not an XML-RPC methodResponse");

            XmlElement first = FirstElement(root);
            if (first != null && first.Name == "fault")
            {
                XmlRpcStruct fault = ParseValue(FirstElement(first)) as XmlRpcStruct;
                if (fault == null)
                    throw new XmlException("The XML-RPC fault does not hold a struct");
                int code = fault["faultCode"] == null ? 0 : Convert.ToInt32(fault["faultCode"], CultureInfo.InvariantCulture);
                string text = fault["faultString"] == null ? "" : Convert.ToString(fault["faultString"], CultureInfo.InvariantCulture);
                throw new XmlRpcFaultException(code, text);
            }
            if (first == null || first.Name != "params")
                throw new XmlException("The XML-RPC response has neither params nor fault");

            XmlElement param = FirstElement(first);
            if (param == null)
                return null;
            return ParseValue(FirstElement(param));
        }

        private static object ParseValue(XmlElement value)
        {
            if (value == null || value.Name != "value")
                throw new XmlException("Expected an XML-RPC <value> element");

            XmlElement typed = FirstElement(value);
            if (typed == null)
                return value.InnerText;   // untyped value: a string

            string text = typed.InnerText;
            switch (typed.Name)
            {
                case "i4":
                case "int":
                    return int.Parse(text.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
                case "string":
                    return text;
                case "boolean":
                    string b = text.Trim();
                    if (b == "1" || b == "true")
                        return true;
                    if (b == "0" || b == "false")
                        return false;
                    throw new XmlException("Bad XML-RPC boolean: " + b);
                case "double":
                    return double.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
                case "dateTime.iso8601":
                    return DateTime.ParseExact(text.Trim(), dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None);
                case "base64":
                    return Convert.FromBase64String(text.Trim());
                case "struct":
                    return ParseStruct(typed);
                case "array":
                    return ParseArray(typed);
                default:
                    throw new XmlException("Unsupported XML-RPC type: " + typed.Name);
            }
        }

        private static XmlRpcStruct ParseStruct(XmlElement element)
        {
            XmlRpcStruct result = new XmlRpcStruct();
            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement member = node as XmlElement;
                if (member == null || member.Name != "member")
                    continue;
                XmlElement name = member["name"];
                if (name == null)
                    throw new XmlException("XML-RPC struct member without a name");
                result[name.InnerText] = ParseValue(member["value"]);
            }
            return result;
        }

        private static Array ParseArray(XmlElement element)
        {
            ArrayList items = new ArrayList();
            XmlElement data = element["data"];
            if (data != null)
            {
                foreach (XmlNode node in data.ChildNodes)
                {
                    XmlElement value = node as XmlElement;
                    if (value != null)
                        items.Add(ParseValue(value));
                }
            }

            // Typed array (int[], string[], XmlRpcStruct[], ...) when every element has one type.
            Type common = null;
            foreach (object item in items)
            {
                if (common == null)
                    common = item.GetType();
                else if (item.GetType() != common)
                {
                    common = null;
                    break;
                }
            }
            if (common == null)
                return items.ToArray();
            return items.ToArray(common);
        }

        private static XmlElement FirstElement(XmlNode parent)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node is XmlElement)
                    return (XmlElement)node;
            }
            return null;
        }

        // Makes the parsed value fit the method's return type, e.g. an empty object[] or an
        // object[] of structs into XmlRpcStruct[].
        private static object ConvertResult(object value, Type type)
        {
            if (value == null)
            {
                if (type.IsValueType)
                    throw new InvalidCastException("The XML-RPC response has no value for " + type.FullName);
                return null;
            }
            if (type.IsInstanceOfType(value))
                return value;
            if (type.IsArray && value is Array)
            {
                Array source = (Array)value;
                Type elementType = type.GetElementType();
                Array result = Array.CreateInstance(elementType, source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    result.SetValue(ConvertResult(source.GetValue(i), elementType), i);
                }
                return result;
            }
            throw new InvalidCastException("An XML-RPC " + value.GetType().FullName
                + " cannot be returned as " + type.FullName);
        }
    }
}
