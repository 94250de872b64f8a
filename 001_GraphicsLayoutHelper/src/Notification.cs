using System;

namespace GraphicsLayoutHelper
{
    // The actual message
    // Will hold everything in client-specific implementation
    public class Notification
    {
        public Enum Type { get; set; }
        public object[] Params { get; set; }
        public object Target { get; set; }
    }

    // Observable Attribute - allows to add markup methods as observers
    [AttributeUsage(AttributeTargets.Method)]
    public class Subscribe : Attribute
    {
        /// <summary>
        /// Any object is accepted here, but GetSubscription casts it to Enum. A non-enum argument
        /// therefore throws InvalidCastException when it is read.
        /// </summary>
        protected object m_Type { get; set; }
        public Subscribe(object type)
        {
            m_Type = type;
        }
        public Enum GetSubscription()
        {
            return (Enum)m_Type;
        }
    }
}
