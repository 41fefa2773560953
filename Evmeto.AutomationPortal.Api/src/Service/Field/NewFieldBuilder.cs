/*
 * Maps a NewFieldResource to a new Field with the injected AutoMapper mapper, then stamps
 * timestamps and a not-deleted flag. It adjusts a few properties by type and read-only state and
 * finally runs FieldValidator.ValidateNew, which returns the same object or throws
 * FieldValueException.
 */
using System;
using System.Collections.Generic;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using AutoMapper;

namespace Evmeto.AutomationPortal.Api.Service.Field
{
    /// <summary>
    /// Builds a new <see cref="Evmeto.AutomationPortal.Common.Domain.Model.Field"/>
    /// </summary>
    public class NewFieldBuilder
    {
        private readonly IMapper _mapper;

        public NewFieldBuilder(IMapper mapper)
        {
            _mapper = mapper;
        }

        /// <summary>
        /// Build a new <see cref="Evmeto.AutomationPortal.Common.Domain.Model.Field"/>, and validate its values
        /// </summary>
        /// <param name="fieldResource"> <see cref="NewFieldResource"/> to build</param>
        /// <returns>New <see cref="Evmeto.AutomationPortal.Common.Domain.Model.Field"/> </returns>
        public Evmeto.AutomationPortal.Common.Domain.Model.Field BuildFieldForCreate(NewFieldResource fieldResource)
        {
            // One timestamp is read once and reused, so Created and Updated are identical on a new
            // field.
            var now = DateTime.UtcNow;
            var field = _mapper.Map<NewFieldResource, Evmeto.AutomationPortal.Common.Domain.Model.Field>(fieldResource);
            field.Created = now;
            field.Updated = now;
            field.Deleted = false;

            // Single-selection list fields are stored as not required, whatever the request asked
            // for.
            if (field.Type == (int)FieldType.ListSingleSelection)
            {
                field.Required = false;
            }

            // Read-only fields lose any regex before validation, which mirrors the clearing done
            // on update in UpdateFieldSetter.
            if (field.ReadOnly)
            {
                field.RegEx = null;
                field.RegExFlags = null;
            }

            var validator = new FieldValidator();
            // For a read-only TextBox or ListSingleSelection field with a blank default, this
            // throws instead of returning.
            return validator.ValidateNew(field);
        }
    }
}
