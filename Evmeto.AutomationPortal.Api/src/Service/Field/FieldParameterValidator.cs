/*
 * Validates a FieldParameter's ParameterName and FieldName with the base class's required and
 * max-length checks, and every method returns its input unchanged so a caller can validate and
 * assign in one expression.
 */
using EnsureThat;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.Field;

public class FieldParameterValidator : ValidatorBase
{
    public FieldParameter ValidateNew(FieldParameter fieldParameter)
    {
        // A null parameter throws here, before either name is checked.
        EnsureArg.IsNotNull(fieldParameter, nameof(fieldParameter));

        ValidateParameterName(fieldParameter.ParameterName);
        ValidateFieldName(fieldParameter.FieldName);
        return fieldParameter;
    }

    public string ValidateParameterName(string name)
    {
        string attribute = nameof(FieldParameter.ParameterName);
        ValidateStringFieldRequired(attribute, name);
        ValidateStringFieldMaxLength<FieldParameter>(attribute, name);
        return name;
    }

    public string ValidateFieldName(string name)
    {
        string attribute = nameof(FieldParameter.FieldName);
        ValidateStringFieldRequired(attribute, name);
        ValidateStringFieldMaxLength<FieldParameter>(attribute, name);
        return name;
    }
}
