/*
 * Prism event type that passes one Associate object to its subscribers.
 */
using Business.JsonData;
using Microsoft.Practices.Prism.Events;

namespace WPFControls.EventNames
{
    public class AssociateEvent:CompositePresentationEvent<Associate>
    {
    }
}
