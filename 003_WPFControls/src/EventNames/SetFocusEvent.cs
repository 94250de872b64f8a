/*
 * Prism event type whose payload is a single Boolean value.
 */
using Microsoft.Practices.Prism.Events;

namespace WPFControls.EventNames
{
    public class SetFocusEvent : CompositePresentationEvent<bool>
    {
    }
}
