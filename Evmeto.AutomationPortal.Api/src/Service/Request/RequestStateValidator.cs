/*
 * Checks a requested new state against a fixed table of allowed moves from the request's current
 * state. It returns the new state when the move is allowed and throws PortalApiException when it
 * is not. The constructor captures the request, ValidateRequestState guards the input, and
 * Validate looks up the current state's row and tests whether the new state is in it.
 */
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Collections.Generic;
using System.Linq;

namespace Evmeto.AutomationPortal.Api.Service.Request
{
    public class RequestStateValidator : ValidatorBase
    {
        private readonly Common.Domain.Model.Request _request;

        private const string New = "New";
        private const string InProgress = "In Progress";
        private const string PendingApproval = "Pending Approval";
        private const string Approved = "Approved";
        private const string Rejected = "Rejected";
        private const string Closed = "Closed";
        private const string Complete = "Complete";
        private const string Failed = "Failed";
        private const string Any = "Any";
        
        /// <summary>
        /// A current state outside this list, including null or a differently cased spelling, is
        /// treated as Any, whose empty transition list rejects every new state.
        /// </summary>
        private static readonly ICollection<string> ValidStates = new List<string>
        {
            New,
            InProgress,
            PendingApproval,
            Approved,
            Rejected,
            Complete,
            Failed,
            Closed
        };

        /// <summary>
        /// Each entry maps a current state to the states it may move to. Every member of
        /// ValidStates and Any has exactly one entry, so the lookup in Validate always finds a row.
        /// Closed may only stay Closed, and only Pending Approval itself lists Pending Approval as
        /// a target.
        /// </summary>
        private static readonly ICollection<StateTransitions> ValidTransitions = new List<StateTransitions>
        {
           
            new StateTransitions(New, new List<string>()
            {
                New,
                InProgress,
                Complete,
                Failed,
                Closed
            }),
            new StateTransitions(InProgress, new List<string>()
            {
                InProgress,
                Complete,
                Failed,
                Closed
            }),
            new StateTransitions(PendingApproval, new List<string>()
            {
                PendingApproval, // on approval cancellation
                Approved,
                Rejected,
                Closed
            }),
            new StateTransitions(Approved, new List<string>()
            {
                InProgress,
                Approved, // if the approval level approved is below the total level
                Closed
            }),
            new StateTransitions(Rejected, new List<string>()
            {
                Rejected, // if the approval level rejected is below the total level
                Closed
            }),
            new StateTransitions(Complete, new List<string>()
            {
                Complete,
                Closed
            }),
            new StateTransitions(Failed, new List<string>()
            {
                Failed,
                Closed
            }),
            new StateTransitions(Closed, new List<string>()
            {
                Closed
            }),
            new StateTransitions(Any, new List<string>())
        };

        public RequestStateValidator(Common.Domain.Model.Request request)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            _request = request;
        }

        public string ValidateRequestState(string state)
        {
            EnsureArg.IsNotNullOrWhiteSpace(state, nameof(state));
            return Validate(state, ValidTransitions);
        }

        private string Validate(string state, ICollection<StateTransitions> validTransitions)
        {
            // The max-length check runs first, and its result is what gets matched against the
            // allowed list, while the original state argument is what gets returned.
            var validatedState = ValidateStringFieldMaxLength<Common.Domain.Model.Request>(nameof(Common.Domain.Model.Request.State), state);
            var oldState = ValidStates.Contains(_request.State) ? _request.State : Any;

            // Matching uses ordinal string equality, so "in progress" does not match "In
            // Progress". For example, a request in Approved that is asked to move to Complete
            // finds In Progress, Approved and Closed. The test fails, and the message names
            // Approved as the reason.
            var validNewStates = validTransitions.FirstOrDefault(t => t.OldState.Equals(oldState)).NewStates;

            if (validNewStates.Contains(validatedState))
            {
                return state;
            }

            // An unrecognised current state gets the message without a reason, so Any itself never
            // appears in the text.
            throw oldState == Any 
                ? new PortalApiException(string.Format(Resources.StateNotPermitted, validatedState, _request.Id))
                : new PortalApiException(string.Format(Resources.StateNotPermittedWithReason, validatedState, _request.Id, oldState));
        }

        /// <summary>
        /// Pairs one current state with its allowed next states and cannot be changed after
        /// construction. The constructor rejects a blank old state or a null list.
        /// </summary>
        private class StateTransitions
        {
            public StateTransitions(string oldState, ICollection<string> newStates)
            {
                EnsureArg.IsNotNullOrWhiteSpace(oldState, nameof(oldState));
                EnsureArg.IsNotNull(newStates, nameof(newStates));
                OldState = oldState;
                NewStates = newStates;
            }

            public string OldState { get; }

            public ICollection<string> NewStates { get; }
        }
    }
}
