/*
 * Prism event type whose payload is an observable collection of NodeModel instances.
 */
using Business.BusinessModel;
using Microsoft.Practices.Prism.Events;
using System.Collections.ObjectModel;

namespace WPFControls.EventNames
{
    public class AddSelectedNode : CompositePresentationEvent<ObservableCollection<NodeModel>>   
    {
    }
}
