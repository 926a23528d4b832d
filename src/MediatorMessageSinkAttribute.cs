/*
 * Attribute for marking methods with an optional message key; the parameterless constructor leaves
 * MessageKey null.
 */
using System;

namespace KIWIMonitor
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MediatorMessageSinkAttribute: Attribute
    {
        public MediatorMessageSinkAttribute(string messageKey)
        {
            MessageKey = messageKey;
        }
        public MediatorMessageSinkAttribute()
        {
            MessageKey = null;
        }
        /// <summary>
        /// Typed object, though these constructors only ever store a string or null.
        /// </summary>
        public object MessageKey { get; private set; }        
    }
}
