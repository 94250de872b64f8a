/*
 * Prism string event, kept as its own type so subscribers stay separate.
 */
using Microsoft.Practices.Prism.Events;

namespace WPFControls.EventNames
{
    public class SendNodeState : CompositePresentationEvent<string>
    {
    }
}
