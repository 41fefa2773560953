/*
 * Converts RequestData to XML or to JSON and parses either format back. XML is written without a
 * declaration or namespace attributes, and JSON is wrapped in a RequestDataRoot object.
 * Deserialize picks the parser from the first non-whitespace character. Both parsers pass their
 * result through ConvertListMultiSelect, so string or null multiple-selection values come back as
 * string arrays.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml;
using System.Xml.Serialization;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.Request
{
    public class RequestDataSerializer
    {
        public RequestDataSerializer() { }

        public string SerializeToXml(RequestData requestData)
        {
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings { OmitXmlDeclaration = true };
            // A namespace set holding only the empty qualified name stops XmlSerializer from
            // adding its default xmlns:xsi and xmlns:xsd declarations to the root element.
            XmlSerializerNamespaces xmlSerialiserNamespaces = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });

            // The default serialiser defines the root element as xmlns:xsi and xmlns:xsd - include but make them empty.
            using (var sw = new StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(sw, xmlWriterSettings))
                {
                    var xmlSerializer = new XmlSerializer(typeof(RequestData));
                    xmlSerializer.Serialize(xmlWriter, requestData, xmlSerialiserNamespaces);
                    var xml = sw.ToString();

                    return xml;
                }
            }
        }

        public string SerializeToJson(RequestData requestData)
        {
            // The data is nested under a RequestDataRoot so the JSON has an outer object;
            // DeserializeFromJson expects this same wrapper.
            var requestDataRoot = new RequestDataRoot
            {
                RequestData = requestData  
            };

            var json = JsonSerializer.Serialize(requestDataRoot);
            return json;
        }

        public RequestData Deserialize(string requestData)
        {
            // Null or empty input yields null rather than an error, but whitespace-only text
            // matches neither format check and reaches the exception below.
            if (string.IsNullOrEmpty(requestData))
            {
                return null;
            }

            // Incoming request data can be either JSON or XML.

            if (IsJson(requestData))
            {
                return DeserializeFromJson(requestData);
            }
            else if (IsXml(requestData))
            {
                return DeserializeFromXml(requestData);
            }

            throw new PortalApiException("Invalid JSON or XML request data specified for deserialization.");
        }

        private static bool IsXml(string value)
        {
            // Detection looks only at the leading character after trimming. For example, "
            // <RequestData>" counts as XML, while text starting with a letter matches neither
            // check.
            return value.Trim().StartsWith("<");
        }

        private static bool IsJson(string value)
        {
            return value.Trim().StartsWith("{") || value.Trim().StartsWith("[");
        }

        private static RequestData DeserializeFromJson(string json)
        {
            var requestDataRoot = JsonSerializer.Deserialize<RequestDataRoot>(json);
            var requestData = requestDataRoot.RequestData;

            return ConvertListMultiSelect(requestData);
        }

        private static RequestData DeserializeFromXml(string xml)
        {
            using (var textReader = new StringReader(xml))
            {
                var xmlSerializer = new XmlSerializer(typeof(RequestData));
                var requestData = (RequestData)xmlSerializer.Deserialize(textReader);

                return ConvertListMultiSelect(requestData);
            }
        }

        /// <summary>
        /// Ensure that multiple selection values held as null or as a comma separated string are converted to string arrays for easier manipulation and comparison.
        /// </summary>
        private static RequestData ConvertListMultiSelect (RequestData requestData)
        {
            // Field types are matched case-insensitively, so a field typed "listmultipleselection"
            // is converted too.
            var multipleSelectFields = requestData.RequestFields.Where(fd => fd.Type.Equals("ListMultipleSelection", StringComparison.OrdinalIgnoreCase));

            foreach (var field in multipleSelectFields)
            {
                // The string "a,b" becomes ["a","b"], and the parts are not trimmed, so "a, b"
                // gives "a" and " b". Empty or null becomes an empty array, and any other value,
                // such as an existing array, is kept. Fields are changed in place on the same
                // instance that is returned.
                field.JsonValue = field.JsonValue switch
                {
                    string value => string.IsNullOrEmpty(value) ? Array.Empty<string>() : value.Split(','),
                    null => Array.Empty<string>(),
                    _ => field.JsonValue
                };
            }

            return requestData;
        }
    }
}
