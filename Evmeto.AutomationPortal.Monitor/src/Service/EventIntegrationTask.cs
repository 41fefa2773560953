/*
 * Pairs a list of event integration triggers with an Integrations object, and rejects a null list
 * or a null Integrations at construction.
 */
using System.Collections.Generic;
using EnsureThat;
using Evmeto.AutomationPortal.Monitor.Domain.Service;

namespace Evmeto.AutomationPortal.Monitor.Service;

public class EventIntegrationTask
{
    public EventIntegrationTask(IList<EventIntegrationTrigger> eventIntegrationTriggers, Integrations integrations)
    {
        EnsureArg.IsNotNull(eventIntegrationTriggers);
        EnsureArg.IsNotNull(integrations);

        EventIntegrationTriggers = eventIntegrationTriggers;
        Integrations = integrations;
    }

    /// <summary>
    /// Wraps the single trigger in a new one-element list and passes it to the list constructor.
    /// </summary>
    public EventIntegrationTask(EventIntegrationTrigger eventIntegrationTrigger, Integrations integrations)
        : this(new List<EventIntegrationTrigger>() { eventIntegrationTrigger }, integrations)
    {
    }
    
    /// <summary>
    /// Holds the caller's own list, not a copy.
    /// </summary>
    public IList<EventIntegrationTrigger> EventIntegrationTriggers { get; }

    public Integrations Integrations { get; set; }
}
