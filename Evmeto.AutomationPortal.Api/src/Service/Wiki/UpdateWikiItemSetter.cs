using System;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.Wiki
{
    /// <summary>
    /// Applies a partial update to one wiki item; a null field in the request is left unchanged.
    /// </summary>
    public class UpdateWikiItemSetter
    {
        private readonly WikiItem _wikiItem;
        private readonly WikiItemValidator _wikiItemValidator;

        public UpdateWikiItemSetter(WikiItem wikiItem)
        {
            EnsureArg.IsNotNull(wikiItem, nameof(wikiItem));

            _wikiItem = wikiItem;
            _wikiItemValidator = new WikiItemValidator();
        }

        /// <summary>
        /// Unlike the field setters, a change here stamps Updated straight away.
        /// </summary>
        public bool SetDeleted(bool deleted)
        {
            if (_wikiItem.Deleted == deleted)
            {
                return false;
            }

            _wikiItem.Deleted = deleted;
            _wikiItem.Updated = DateTime.UtcNow;
            return true;
        }

        public bool SetModifiedFields(UpdateWikiItemResource updateWikiItem)
        {
            EnsureArg.IsNotNull(updateWikiItem, nameof(updateWikiItem));

            // |= keeps every setter running. The type is set before the text, because whether
            // text is required depends on the type.
            var changed = false;
            changed |= SetName(updateWikiItem.Name);
            changed |= SetDescription(updateWikiItem.Description);
            changed |= SetAdSecurityGroup(updateWikiItem.AdSecurityGroup);
            changed |= SetActive(updateWikiItem.Active);
            changed |= SetItemParentId(updateWikiItem.FolderId);
            changed |= SetWikiItemType(updateWikiItem.WikiItemType);
            changed |= SetText(updateWikiItem.Text);

            // Updated is stamped once, and only when at least one field changed.
            if (changed)
            {
                _wikiItem.Updated = DateTime.UtcNow;
            }

            return changed;
        }

        private bool SetName(string newValue)
        {
            // The compare happens before trimming, so a name that differs only by surrounding
            // spaces counts as a change and is stored trimmed.
            if (newValue == null || newValue.Equals(_wikiItem.Name, StringComparison.Ordinal))
            {
                return false;
            }

            // The validator gets the trimmed name, and its return value is what gets stored.
            _wikiItem.Name = _wikiItemValidator.ValidateName(newValue.Trim());
            return true;
        }

        private bool SetDescription(string newValue)
        {
            if (newValue == null || newValue.Equals(_wikiItem.Description, StringComparison.Ordinal))
            {
                return false;
            }

            _wikiItem.Description = _wikiItemValidator.ValidateDescription(newValue.Trim());
            return true;
        }

        private bool SetAdSecurityGroup(string newValue)
        {
            if (newValue == null || newValue.Equals(_wikiItem.AdSecurityGroup, StringComparison.Ordinal))
            {
                return false;
            }

            _wikiItem.AdSecurityGroup = _wikiItemValidator.ValidateAdSecurityGroup(newValue.Trim());
            return true;
        }

        /// <summary>
        /// Active has no validator; any non-null value that differs is taken as it is.
        /// </summary>
        private bool SetActive(bool? newValue)
        {
            if (newValue == null || newValue == _wikiItem.Active)
            {
                return false;
            }

            _wikiItem.Active = newValue.Value;
            return true;
        }

        /// <summary>
        /// FolderId from the request becomes the item's parent id, after passing the validator.
        /// </summary>
        private bool SetItemParentId(int? newValue)
        {
            if (newValue == null || newValue == _wikiItem.ItemParentId)
            {
                return false;
            }

            _wikiItem.ItemParentId = _wikiItemValidator.ValidateItemParentId(newValue);
            return true;
        }

        private bool SetWikiItemType(WikiItemType? newValue)
        {
            if (newValue == null || newValue == _wikiItem.WikiItemType)
            {
                return false;
            }

            // No validation is done here; the new type takes effect before SetText runs.
            _wikiItem.WikiItemType = newValue.Value;
            return true;
        }

        /// <summary>
        /// Text is stored untrimmed, as on create, and is required only for Item entries.
        /// </summary>
        private bool SetText(string newValue)
        {
            if (newValue == null || newValue.Equals(_wikiItem.Text, StringComparison.Ordinal))
            {
                return false;
            }

            // This reads the type as already updated, so a request that changes both the type and
            // the text validates the text against the new type: Document text is validated, and
            // any other type stores it as sent.
            _wikiItem.Text = _wikiItem.WikiItemType == WikiItemType.Document
                ? _wikiItemValidator.ValidateText(newValue)
                : newValue;
            return true;
        }
    }
}
