/*
 * Validates FileContent fields with the ValidatorBase helpers and returns the checked value, so a
 * setter can assign the result directly; content also has a fixed size limit.
 */
using System.Globalization;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.FileContent;
using FileContent = Evmeto.AutomationPortal.Common.Domain.Model.FileContent;

public class FileContentValidator : ValidatorBase
{
    public string ValidateFileName(string value)
    {
        string field = nameof(FileContent.FileName);
        ValidateStringFieldRequired(field, value);
        ValidateStringFieldMaxLength<FileContent>(field, value);
        return value;
    }

    public string ValidateContentType(string value)
    {
        string field = nameof(FileContent.ContentType);
        ValidateStringFieldRequired(field, value);
        ValidateStringFieldMaxLength<FileContent>(field, value);
        return value;
    }

    public byte[] ValidateContent(byte[] value)
    {
        string field = nameof(FileContent.Content);
        ValidateByteArrayFieldRequired(field, value);

        // 1024 * 1000 = 1,024,000 bytes. The check is strict, so exactly 1,024,000 bytes passes
        // and 1,024,001 bytes throws.
        const int largeContent = 1024 * 1000;
        if (value.Length > largeContent)
        {
            // The message receives the limit divided by 1024, which is 1000.
            throw new PortalApiException(string.Format(CultureInfo.InvariantCulture,
                Resources.LargeContent, largeContent / 1024));
        }

        return value;
    }
}
