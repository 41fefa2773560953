/*
 * Validates a wiki item before it is created, using the ValidatorBase helpers. Name, description
 * and owner must be present and within the maximum length for WikiItem. The security group and the
 * text are checked only for presence, with no length limit. A parent id is optional. Text is
 * required only for items of the Document type.
 */
using EnsureThat;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.Wiki
{
    public class WikiItemValidator :
        ValidatorBase
    {
        public WikiItem ValidateNew(WikiItem wikiItem)
        {
            EnsureArg.IsNotNull(wikiItem, nameof(wikiItem));

            ValidateAdSecurityGroup(wikiItem.AdSecurityGroup);
            ValidateName(wikiItem.Name);
            ValidateDescription(wikiItem.Description);
            ValidateItemParentId(wikiItem.ItemParentId);
            ValidateOwner(wikiItem.Owner);

            // Items of other types skip the text check, so their Text may be empty.
            if (wikiItem.WikiItemType == WikiItemType.Document)
            {
                ValidateText(wikiItem.Text);
            }
            
            return wikiItem;
        }

        public string ValidateAdSecurityGroup(string adSecurityGroup)
        {
            // Returns the helper's result directly, while ValidateName returns its own argument
            // after the checks.
            return ValidateStringFieldRequired(nameof(WikiItem.AdSecurityGroup), adSecurityGroup);
        }

        public string ValidateName(string name)
        {
            ValidateStringFieldRequired(nameof(WikiItem.Name), name);
            ValidateStringFieldMaxLength<WikiItem>(nameof(WikiItem.Name), name);
            return name;
        }

        public string ValidateDescription(string description)
        {
            ValidateStringFieldRequired(nameof(WikiItem.Description), description);
            ValidateStringFieldMaxLength<WikiItem>(nameof(WikiItem.Description), description);
            return description;
        }

        public int? ValidateItemParentId(int? itemParentId)
        {
            // A missing parent id is accepted and returned as null. Only a present value goes on
            // to the greater-than-zero check, which for example receives 0 when the id is 0.
            if (itemParentId == null)
            {
                return null;
            }
            
            return ValidateIntFieldGtZero(nameof(WikiItem.ItemParentId), itemParentId.Value);
        }

        public string ValidateOwner(string owner)
        {
            ValidateStringFieldRequired(nameof(WikiItem.Owner), owner);
            ValidateStringFieldMaxLength<WikiItem>(nameof(WikiItem.Owner), owner);
            return owner;
        }

        public string ValidateText(string text)
        {
            return ValidateStringFieldRequired(nameof(WikiItem.Text), text);
        }
    }
}
