/*
 * Applies a partial update to one FileContent, mutating the entity passed to the constructor in
 * place. File name, content type and content are each validated and set only when supplied
 * (non-null) and different from the current value. SetModifiedFields reports whether anything
 * changed, so the caller can skip saving.
 */
using EnsureThat;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.FileContent;
using FileContent = Evmeto.AutomationPortal.Common.Domain.Model.FileContent;

public class UpdateFileContentSetter
{
    private readonly FileContent _fileContent;
    private readonly FileContentValidator _fileContentValidator;

    public UpdateFileContentSetter(FileContent fileContent)
    {
        EnsureArg.IsNotNull(fileContent, nameof(fileContent));

        _fileContent = fileContent;
        _fileContentValidator = new FileContentValidator();
    }

    public bool SetModifiedFields(UpdateFileContentResource fileContentResource)
    {
        EnsureArg.IsNotNull(fileContentResource, nameof(fileContentResource));

        bool fileContentChanged = false;

        // The non-short-circuiting |= runs every setter even after an earlier one reports a
        // change, so all supplied fields are applied.
        fileContentChanged |= SetFileName(fileContentResource.FileName);
        fileContentChanged |= SetContentType(fileContentResource.ContentType);
        fileContentChanged |= SetContent(fileContentResource.Content);

        return fileContentChanged;
    }

    private bool SetFileName(string? newValue)
    {
        if (newValue == null)
        {
            return false;
        }

        // Comparison uses the raw input while the stored value is trimmed: stored "a.png" and
        // input "a.png " differ, so the field is rewritten as "a.png" and true is returned.
        if (newValue.Equals(_fileContent.FileName, StringComparison.Ordinal))
        {
            return false;
        }

        _fileContent.FileName = _fileContentValidator.ValidateFileName(newValue).Trim();
        return true;
    }

    private bool SetContentType(string? newValue)
    {
        if (newValue == null)
        {
            return false;
        }

        if (newValue.Equals(_fileContent.ContentType, StringComparison.Ordinal))
        {
            return false;
        }

        _fileContent.ContentType = _fileContentValidator.ValidateContentType(newValue).Trim();
        return true;
    }

    private bool SetContent(byte[]? newValue)
    {
        if (newValue == null)
        {
            return false;
        }

        // Compared byte by byte, not by reference; a stored null Content with a supplied array
        // counts as different.
        if (ByteArraysAreEquivalent(_fileContent.Content, newValue))
        {
            return false;
        }

        // The content is validated but not trimmed, and the entity keeps the given array itself.
        _fileContent.Content = _fileContentValidator.ValidateContent(newValue);
        return true;
    }

    private static bool ByteArraysAreEquivalent(IEnumerable<byte>? first, IEnumerable<byte>? second)
    {
        if (first != null && second != null)
        {
            return first.SequenceEqual(second);
        }

        // Reached only when at least one side is null; the two count as equal only when both are
        // null.
        return first == null && second == null;
    }
}
