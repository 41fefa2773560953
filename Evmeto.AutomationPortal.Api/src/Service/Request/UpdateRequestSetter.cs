/*
 * Applies a partial update onto an existing request held by the setter. Each field in the update
 * is compared with the request's current value, and only fields that differ are trimmed, validated
 * and written. A new state is checked against the current request and then turned into a state
 * entity by a synchronous repository lookup. When anything changed, the Updated time is set to the
 * current UTC time and true is returned, which tells the caller whether there is anything to save.
 */
using System;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Api.Service.Config;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.Request
{
    public class UpdateRequestSetter
    {
        private readonly Common.Domain.Model.Request _request;
        private readonly IRequestRepository _requestRepository;
        private readonly ConfigCache _configCache;
        private readonly RequestValidator _validator;
        private readonly RequestStateValidator _stateValidator;

        public UpdateRequestSetter(Common.Domain.Model.Request request, IRequestRepository requestRepository, ConfigCache configCache)
        {
            EnsureThat.EnsureArg.IsNotNull(request, nameof(request));
            EnsureThat.EnsureArg.IsNotNull(requestRepository, nameof(requestRepository));
            EnsureThat.EnsureArg.IsNotNull(configCache, nameof(configCache));

            _request = request;
            _requestRepository = requestRepository;
            _configCache = configCache;
            _validator = new RequestValidator();
            // The state validator is built around this request, so each setter works on a single
            // request.
            _stateValidator = new RequestStateValidator(request);
        }

        public bool SetModifiedRequestFields(UpdateRequestResource updateRequest)
        {
            EnsureThat.EnsureArg.IsNotNull(updateRequest, nameof(updateRequest));

            var hasDirtyData = false;
            // State is handled first, so a failed state lookup throws before any other field of
            // the request has been written.
            if (IsDirtyRequestState(updateRequest))
            {
                // The state text is trimmed, passed to the state validator and then looked up, and
                // the request receives the entity the repository returns rather than the text.
                _request.RequestState = GetRequestState(_stateValidator.ValidateRequestState(updateRequest.State.Trim()));
                hasDirtyData = true;
            }
            if (IsDirtyRequestStateReason(updateRequest))
            {
                _request.StateReason = _validator.ValidateStateReason(updateRequest.StateReason.Trim());
                hasDirtyData = true;
            }

            if (IsDirtyRequestMessage(updateRequest))
            {
                _request.Message = _validator.ValidateMessage(updateRequest.Message.Trim());
                hasDirtyData = true;
            }

            if (IsDirtyRunbookOwner(updateRequest))
            {
                _request.RunbookOwner = _validator.ValidateRunbookOwner(updateRequest.RunbookOwner.Trim());
                hasDirtyData = true;
            }

            if (hasDirtyData)
            {
                // Updated is left alone when nothing changed, so sending the current values again
                // does not move the timestamp.
                _request.Updated = DateTime.UtcNow;
            }

            return hasDirtyData;
        }

        private RequestState GetRequestState(string state)
        {
            try
            {
                var queryResult = _requestRepository.GetRequestState(state);
                // GetAwaiter().GetResult() blocks until the lookup finishes and rethrows the
                // original exception instead of an AggregateException, so the catch below still
                // sees ResourceNotFoundException.
                return queryResult.GetAwaiter().GetResult().Resource;
            } 
            catch (ResourceNotFoundException ex)
            {
                // transpose to portal exception as requested via API
                throw new PortalApiException(ex.Message);
            }
        }

        private bool IsDirtyRequestState(UpdateRequestResource updateRequest)
        {
            if (string.IsNullOrEmpty(updateRequest.State))
                return false;

            // The comparison ignores case, so "rejected" against a stored "Rejected" is not a
            // change. It runs before trimming, so surrounding spaces make the values differ.
            return !updateRequest.State.Equals(_request.State, StringComparison.OrdinalIgnoreCase);
        }

        private bool IsDirtyRequestStateReason(UpdateRequestResource updateRequest)
        {
            // With the reject-reason setting off, a StateReason in the update is ignored.
            if (!_configCache.ConfigSettings.EnableRejectReason)
                return false;

            if (string.IsNullOrEmpty(updateRequest.State))
                return false;

            // Only track the reject reason
            if (!updateRequest.State.Equals("Rejected", StringComparison.OrdinalIgnoreCase))
                return false;

            // Null means the reason was not sent. An empty string is a value, so it can replace an
            // existing reason.
            if (updateRequest.StateReason == null)
                return false;

            // Unlike the state, the reason is compared case-sensitively.
            return !updateRequest.StateReason.Equals(_request.StateReason, StringComparison.Ordinal);
        }

        private bool IsDirtyRequestMessage(UpdateRequestResource updateRequest)
        {
            // Null means the field was not sent. An empty string is taken as a new message, so a
            // message can be cleared.
            if (updateRequest.Message == null)
                return false;
            
            return !updateRequest.Message.Equals(_request.Message, StringComparison.Ordinal);
        }

        private bool IsDirtyRunbookOwner(UpdateRequestResource updateRequest)
        {
            // An empty RunbookOwner counts as not sent, so an update cannot clear the owner, and
            // owners are compared without regard to case.
            if (string.IsNullOrEmpty(updateRequest.RunbookOwner))
                return false;
            
            return !updateRequest.RunbookOwner.Equals(_request.RunbookOwner, StringComparison.OrdinalIgnoreCase);
        }
    }
}
