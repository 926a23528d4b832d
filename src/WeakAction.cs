/*
 * Holds a method reference without keeping its target alive: instance methods keep only a weak
 * reference to the target, static methods keep their declaring type, and GetMethod rebuilds a
 * delegate of the stored type by method name on each call.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace KIWIMonitor
{
    public class WeakAction
    {
        private readonly WeakReference _target;
        private readonly Type _ownerType;
        private readonly Type _actionType;
        private readonly string _methodName;
 
        public WeakAction(object target, Type actionType, MethodBase mi)
        {
            if (target == null) {
                // A null target is accepted only for a static method; the assertion runs in debug
                // builds only.
                Debug.Assert(mi.IsStatic);
                _ownerType = mi.DeclaringType;
            } else {
                _target = new WeakReference(target);
            }
            _methodName = mi.Name;
            _actionType = actionType;
        }        
        public Type ActionType => _actionType;
        /// <summary>
        /// A static action never counts as collected; an instance action counts once its target is
        /// gone.
        /// </summary>
        public bool HasBeenCollected => _ownerType == null && (_target == null || !_target.IsAlive);
        public Delegate GetMethod()
        {
            if (_ownerType != null) {
                return Delegate.CreateDelegate(_actionType, _ownerType, _methodName);
            }
            if (_target != null && _target.IsAlive) {
                // The target is read into a local and checked again because it can be collected
                // between IsAlive and this read; the local keeps it alive while the delegate is
                // built, and null is returned once it is gone.
                object target = _target.Target;
                if (target != null) {
                    return Delegate.CreateDelegate(_actionType, target, _methodName);
                }
            }
            return null;
        }
    }
}
