/*
 * Prism event type that passes one string payload to subscribers.
 */
using Microsoft.Practices.Prism.Events;

namespace WPFControls.EventNames
{
    public class SendLatex : CompositePresentationEvent<string>
    {
    }
}
