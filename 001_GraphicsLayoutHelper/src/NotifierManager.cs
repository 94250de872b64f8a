/*
 * Declares the wizard step values and, outside the namespace, the INotifier contract for
 * registering receivers per enum type and sending data to them.
 */
using System;

namespace GraphicsLayoutHelper
{
    public enum WizardStates
    {
        None,
        Start,
        Connect,
        Confirm,
        End
    }
}


public interface INotifier
{
    void Awake();
    void Sleep();
    void Add(Enum type, Action<GraphicsLayoutHelper.Notification> receiver);
    void Remove(Enum type);
    void RemoveAll();
    void Send(Enum type, params object[] datas);
    void Destory();
}
