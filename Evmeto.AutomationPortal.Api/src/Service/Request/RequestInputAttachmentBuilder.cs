/*
 * Turns the file-attachment answers of a new request into RequestAttachment records, and decodes
 * single attachment values for RequestInputDataBuilder. Each answer is resolved to its definition
 * through the base class, and its JSON text is deserialised into a FileAttachmentValueResource and
 * checked against a size limit. Accepted files are copied with the request Id and a UTC creation
 * time. The limit comes from the config cache when that constructor is used, and otherwise stays
 * at the 1024 MB default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Api.Service.Config;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.Request
{
    using Field = Evmeto.AutomationPortal.Common.Domain.Model.Field;
    public class RequestInputAttachmentBuilder : RequestInputDataBuilderBase
    {
        /// <summary>
        /// This is the default limit in megabytes, and it also serves as the 1024 multiplier that
        /// converts megabytes to bytes.
        /// </summary>
        public const int MaxAttachmentMbDefault = 1024;
        private readonly int _maxAttachmentMb = MaxAttachmentMbDefault;

        public RequestInputAttachmentBuilder(IList<Field> fields, ConfigCache configCache)
            : base(fields)
        {
            EnsureArg.IsNotNull(configCache, nameof(configCache));
            // The configured value replaces the default; a setting of zero makes any non-empty
            // content too large.
            _maxAttachmentMb = configCache.ConfigSettings.MaxRequestAttachmentMb;
        }

        /// <summary>
        /// Keeps the default limit of 1024 MB.
        /// </summary>
        public RequestInputAttachmentBuilder(IList<Field> fields) : base(fields)
        {
        }

        public List<RequestAttachment> BuildRequestAttachments(IEnumerable<NewFieldValueResource> fieldValues, int requestId)
        {
            var attachments = new List<RequestAttachment>();

            foreach (var newValue in fieldValues)
            {
                // GetField throws for an unknown or ambiguous field, which aborts the whole build
                // and not just that answer.
                var field = GetField(newValue);
                var fieldType = (FieldType)field.Type;

                // Answers for non-attachment fields and null or empty answers are skipped, as
                // RequestInputDataBuilder skips them.
                if (fieldType == FieldType.FileAttachment && !string.IsNullOrWhiteSpace(newValue.Value?.ToString()))
                {
                    // Null means the content was missing or empty, so no attachment is produced.
                    var file = GetFileAttachmentValue(newValue.Value.ToString(), field);
                    if (file == null)
                    {
                        continue;
                    }

                    // The content type passes through RequestAttachmentValidator, and Created is
                    // set to the current UTC time.
                    var attachment = new RequestAttachment
                    {
                        Name = file.Name,
                        Content = file.Content,
                        ContentType = new RequestAttachmentValidator().ValidateContentType(file.ContentType),
                        FieldId = field.Id,
                        RequestId = requestId,
                        Created = DateTime.UtcNow,
                    };

                    attachments.Add(attachment);
                }
            }

            return attachments;
        }

        public FileAttachmentValueResource GetFileAttachmentValue(string fieldValue, Field field)
        {
            // Only JsonException is translated below; the oversize FieldValueException and
            // EnsureThat's ArgumentException for empty input pass through unchanged.
            try
            {
                EnsureArg.IsNotNullOrEmpty(fieldValue);


                var jsonOptions = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true, // Ignore case differences on json props
                };

                // Property names bind case-insensitively, so "content" and "Content" both fill
                // Content.
                var valueResource = JsonSerializer.Deserialize<FileAttachmentValueResource>((string)fieldValue, jsonOptions);

                // Missing or empty content, or a JSON null that gives no resource, yields null
                // rather than an error.
                if (valueResource?.Content == null || valueResource.Content.Length == 0)
                {
                    return null;
                }

                // The cast to long keeps the product from overflowing int: 1024 MB gives
                // 1024*1024*1024 = 1,073,741,824 bytes, while 4096 MB gives 4,294,967,296, which
                // is beyond the int range.
                var maxBytes = (long)_maxAttachmentMb * MaxAttachmentMbDefault * MaxAttachmentMbDefault;
                // The limit is inclusive, so content of exactly maxBytes is accepted.
                if (valueResource.Content.Length > maxBytes)
                {
                    throw new FieldValueException(
                        string.Format(
                            CultureInfo.InvariantCulture, Resources.LargeAttachment, _maxAttachmentMb, field.Name));
                }

                return valueResource;
            }
            catch (JsonException jse)
            {
                // The value doesn't appear to contain a serialised FileAttachmentValueResource and
                // is garbage
                throw new FieldValueException(
                    string.Format(CultureInfo.InvariantCulture, Resources.InvalidAttachmentFieldValue, jse.Message, field.Name));
            }
        }
    }
}
