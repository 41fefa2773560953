/*
 * Turns a request's stored field data into a list of FieldValueResource entries, using the field
 * definitions given to the constructor for each entry's name and type. BuildFieldData walks the
 * request fields in order, matches each one to a definition by Id and hands it to GetFieldValue.
 * GetFieldValue picks the secure-data lookup, the XML value or the JSON value, then passes it to a
 * type-specific converter. The XML path parses comma lists, booleans, times, attachments and table
 * XML into typed objects, while the JSON path only converts times and attachments.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain;
using Evmeto.AutomationPortal.Common.Domain.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Evmeto.AutomationPortal.Api.Service.Request
{
    using Field = Evmeto.AutomationPortal.Common.Domain.Model.Field;
    public class RequestOutputDataBuilder
    {
        private readonly IList<Field> _fields;

        public RequestOutputDataBuilder(IList<Field> fields)
        {
            _fields = fields;
        }

        /// <summary>
        /// Returns null, not an empty list, when there is no request data. Output order follows
        /// requestData.RequestFields, and a request field with no matching definition in _fields
        /// produces no entry. When secureRequestData is null, secure text box fields are left out
        /// entirely; when it is a list with no matching FieldId, they appear with a null Value.
        /// </summary>
        public IList<FieldValueResource> BuildFieldData(RequestData? requestData, List<SecureRequestData>? secureRequestData)
        {
            if (requestData == null)
            {
                return null;
            }

            var response = new List<FieldValueResource>();

            foreach (var requestField in requestData.RequestFields)
            {
                var field = _fields.FirstOrDefault(f => f.Id == requestField.Id);
                if (field == null)
                {
                    continue;
                }

                var fieldType = (FieldType)field.Type;

                if (fieldType == FieldType.Paragraph)
                {
                    continue;
                }
                else if (fieldType == FieldType.SecureTextBox && secureRequestData == null)
                {
                    continue;
                }

                var fieldResponse = new FieldValueResource()
                {
                    Id = field.Id,
                    Value = GetFieldValue(field, requestField, secureRequestData),
                    Name = field.Name,
                    TimezoneOffset = requestField.TimezoneOffset,
                    Type = fieldType.ToString()
                };

                response.Add(fieldResponse);
            }

            return response;
        }
        private static object? GetFieldValue(Field field, RequestDataField requestDataField, IEnumerable<SecureRequestData>? secureRequestData)
        {
            var fieldType = (FieldType)field.Type;

            // Secure text boxes take their value only from secureRequestData, matched on the
            // request field Id, so the field's own XML or JSON value is never read.
            if(fieldType == FieldType.SecureTextBox)
            {
                return GetSecureTextBoxValue(requestDataField, secureRequestData);
            }

            if (requestDataField is null)
            {
                return null;
            }

            if (requestDataField.XmlValue == null && requestDataField.JsonValue == null)
            {
                return null;
            }

            // When both values are set, XmlValue wins and JsonValue is ignored.
            if (requestDataField.XmlValue != null)
            {
                return GetFieldValueXml(requestDataField, fieldType);
            }
            else if (requestDataField.JsonValue != null)
            {
                return GetFieldValueJson(requestDataField, fieldType);
            }

            throw new PortalApiException("Invalid request field data.");
        }

        /// <summary>
        /// Returns the stored value as is, except that Time goes through GetTimeValue and
        /// FileAttachment through GetFileAttachmentValue; no list, checkbox or table parsing
        /// happens on this path.
        /// </summary>
        private static object? GetFieldValueJson(RequestDataField requestField, FieldType fieldType)
        {
            var fieldValue = requestField.JsonValue;

            if (fieldValue == null)
            {
                return null;
            }

            if (fieldType == FieldType.Time)
            {
                return GetTimeValue(fieldValue);
            }
            else if (fieldType == FieldType.FileAttachment)
            {
                return GetFileAttachmentValue(fieldValue);
            }

            return fieldValue;
        }

        private static object? GetFieldValueXml(RequestDataField requestField, FieldType fieldType)
        {
            string? fieldValue = requestField.XmlValue;

            if (fieldValue == null)
            {
                return null;
            }

            // This is tested before the blank-value check, so an empty string becomes an empty
            // array while a whitespace-only value such as "  " becomes a one-item array holding
            // that whitespace.
            if (fieldType == FieldType.ListMultipleSelection)
            {
                return GetListMultiSelectValueXml(fieldValue);
            }

            // Every other type with a blank value yields string.Empty rather than null, so blank
            // CheckBox and table values never reach their parsers.
            if (string.IsNullOrWhiteSpace(fieldValue))
            {
                return string.Empty;
            }

            if (fieldType == FieldType.Time)
            {
                return GetTimeValue(fieldValue);
            }
            else if (fieldType == FieldType.CheckBox)
            {
                // bool.Parse accepts only "true" or "false" in any case, with surrounding
                // whitespace allowed; anything else throws FormatException, which is not caught
                // here.
                return bool.Parse(fieldValue);
            }
            else if (fieldType == FieldType.TableSingleSelection)
            {
                return GetTableSingleSelectValueXml(fieldValue);
            }
            else if (fieldType == FieldType.TableMultipleSelection)
            {
                return GetTableMultiSelectValueXml(fieldValue);
            }
            else if (fieldType == FieldType.FileAttachment)
            {
                return GetFileAttachmentValue(fieldValue);
            }

            return fieldValue;
        }

        /// <summary>
        /// Returns the parsed seconds when TimeOfDaySeconds.TryParse succeeds, and otherwise the
        /// original value unchanged, so an unparseable time passes through rather than being
        /// rejected.
        /// </summary>
        private static object GetTimeValue(object fieldValue)
        {
            var success = TimeOfDaySeconds.TryParse(fieldValue.ToString(), out var seconds);
            return success ? seconds : fieldValue;
        }

        /// <summary>
        /// A non-blank string becomes a FileAttachmentValueResource carrying that name, and a blank
        /// string becomes string.Empty; a non-string value is returned as is.
        /// </summary>
        private static object GetFileAttachmentValue(object fieldValue)
        {
            switch (fieldValue)
            {
                case string attachmentName:
                    return string.IsNullOrWhiteSpace(attachmentName) ?
                                string.Empty :
                                new FileAttachmentValueResource { Name = attachmentName };
                default:
                    return fieldValue;
            }
        }

        private static object? GetSecureTextBoxValue(RequestDataField requestField, IEnumerable<SecureRequestData>? secureRequestData)
        {
            var itemRequest = secureRequestData?.FirstOrDefault(sd => sd.FieldId == requestField.Id);
            return itemRequest?.Value;
        }

        // Field values are stored as comma separated lists in the database. Using a comma separated list allows the ability to find 
        // item via a full-text search for a selected value. Splitting the values into an XML element led to no results being 
        // returned.
        private static object GetListMultiSelectValueXml(string xmlValue)
        {
            if (string.IsNullOrEmpty(xmlValue))
            {
                return new string[] { };
            }

            // Entries are neither trimmed nor dropped when empty, so "a, b,,c" gives "a", " b", ""
            // and "c".
            var items = xmlValue.Split(',');

            return items;
        }

        /// <summary>
        /// Only the first child of the root element is read, so any further rows are ignored. For
        /// "&lt;t&gt;&lt;r&gt;&lt;c1&gt;x&lt;/c1&gt;&lt;c2&gt;y&lt;/c2&gt;&lt;/r&gt;&lt;/t&gt;" the
        /// result is one list of two items, c1=x and c2=y, and a childless root gives an empty
        /// list.
        /// </summary>
        private static object GetTableSingleSelectValueXml(string xmlValue)
        {
            var xmlTable = GetXmlTable(xmlValue);
            if (xmlTable == null)
            {
                return null;
            }

            if (xmlTable.ChildNodes.Count == 0)
            {
                return new List<TableFieldValue>();
            }

            var xmlRow = xmlTable.ChildNodes[0];

            var row = CreateRow(xmlRow);
            return row;
        }

        /// <summary>
        /// Each child of the root element becomes one row list, in document order, and a root with
        /// no children gives an empty outer list.
        /// </summary>
        private static object GetTableMultiSelectValueXml(string xmlValue)
        {
            var xmlTable = GetXmlTable(xmlValue);
            if (xmlTable == null)
            {
                return null;
            }

            var rows = new List<List<TableFieldValue>>();

            if (xmlTable.ChildNodes.Count == 0)
            {
                return rows;
            }

            foreach (XmlNode xmlRow in xmlTable.ChildNodes)
            {
                var row = CreateRow(xmlRow);
                rows.Add(row);
            }

            return rows;
        }

        /// <summary>
        /// Returns null only for a null or empty string, and malformed XML makes LoadXml throw
        /// XmlException. The root element's name is not checked.
        /// </summary>
        private static XmlElement? GetXmlTable(string xmlValue)
        {
            if (string.IsNullOrEmpty(xmlValue))
            {
                return null;
            }

            // Load XML
            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xmlValue);

            var xmlTable = xmlDocument.DocumentElement;

            return xmlTable;
        }

        /// <summary>
        /// The foreach casts every child node to XmlElement, so a row is expected to hold only
        /// element children. Each column keeps the element name and its InnerText, which joins any
        /// nested text.
        /// </summary>
        private static List<TableFieldValue> CreateRow(XmlNode xmlRow)
        {
            var row = new List<TableFieldValue>();

            foreach (XmlElement xmlColumn in xmlRow.ChildNodes)
            {
                var column = new TableFieldValue()
                {
                    Name = xmlColumn.Name,
                    Value = xmlColumn.InnerText
                };

                row.Add(column);
            }

            return row;
        }
    }
}
