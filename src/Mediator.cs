/*
 * Relays messages by key. Register scans an object's methods for MediatorMessageSink attributes
 * and stores one weak entry per attribute under its key. NotifyColleagues looks up the key, prunes
 * dead entries and invokes the rest with the argument. Every access to the shared table holds a
 * lock on it, while handlers run outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace KIWIMonitor
{
    /// <summary>
    /// Класс-ретранслятор сообщений между объектами. Register находит методы объекта, отмеченные
    /// [MediatorMessageSink("ключ")]; NotifyColleagues вызывает все методы с этим ключом. Ссылки на
    /// объекты слабые (WeakAction), собранные сборщиком мусора получатели удаляются.
    /// </summary>
    public sealed class Mediator
    {
        public static Mediator Instance { get; } = new Mediator();

        private readonly Dictionary<object, List<WeakAction>> invocationList = new Dictionary<object, List<WeakAction>>();

        public void Register(object colleague)
        {
            var methods = colleague.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (MethodInfo mi in methods)
            {
                foreach (MediatorMessageSinkAttribute att in mi.GetCustomAttributes(typeof(MediatorMessageSinkAttribute), true))
                {
                    ParameterInfo[] pars = mi.GetParameters();
                    // A sink takes no parameter or one. With one, the delegate type follows that
                    // parameter, and NotifyColleagues must pass an arg assignable to it or
                    // DynamicInvoke throws.
                    Type actionType = pars.Length == 0 ? typeof(Action) : typeof(Action<>).MakeGenericType(pars[0].ParameterType);
                    object key = att.MessageKey ?? mi.Name;
                    lock (invocationList)
                    {
                        if (!invocationList.TryGetValue(key, out List<WeakAction> actions))
                            invocationList[key] = actions = new List<WeakAction>();
                        // Registering the same object twice adds its methods again, so each
                        // message then calls them twice.
                        actions.Add(new WeakAction(mi.IsStatic ? null : colleague, actionType, mi));
                    }
                }
            }
        }

        public void NotifyColleagues<T>(string message, T arg)
        {
            List<WeakAction> actions;
            lock (invocationList)
            {
                if (!invocationList.TryGetValue(message, out actions)) return;
                actions.RemoveAll(a => a.HasBeenCollected);
                // Handlers run on a copy taken under the lock, so a handler that registers more
                // sinks does not alter the list being walked.
                actions = actions.ToList();
            }
            foreach (WeakAction action in actions)
            {
                Delegate method = action.GetMethod();
                if (method == null) continue;
                if (action.ActionType == typeof(Action))
                    method.DynamicInvoke();
                else
                    method.DynamicInvoke(arg);
            }
        }
    }
}
