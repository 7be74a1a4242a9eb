using System;
using System.Collections.Generic;


namespace GartaDex
{
    /// <summary>
    /// A singleton class all the application to talk to each other.
    /// </summary>
    internal class Mediator
    {
        #region Initialization

        /// <summary>
        /// Created lazily on first access with no locking, so two threads racing on the first call
        /// can each build an instance and reset the shared dictionaries.
        /// </summary>
        private static Mediator myInstance;

        public static Mediator Instance
        {
            get { return myInstance ?? (myInstance = new Mediator()); }
        }

        /// <summary>
        /// Static storage assigned in the instance constructor, so creating the singleton again
        /// would discard every registration.
        /// </summary>
        private static LargeDictionary<MediatorNotifications, List<WeakAction>> MessageActions { get; set; }
        private static LargeDictionary<MediatorNotifications, WeakAction> MessageFunctions { get; set; }

        // Required to instantiate your singleton
        private Mediator()
        {
            MessageActions = new LargeDictionary<MediatorNotifications, List<WeakAction>>();
            MessageFunctions = new LargeDictionary<MediatorNotifications, WeakAction>();
        }


        #endregion

        #region Registration

        /// <summary>
        /// Registers an action to be listen for a notification.
        /// </summary>
        /// <param name="notification">The notification the viewmodels should listen to.</param>
        /// <param name="action">The action listening to the notification.</param>
        public void RegisterAction(MediatorNotifications notification, object action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            // Creates the list only for the first action on a notification, then appends;
            // registering the same delegate twice adds it twice, so it is invoked twice.
            MessageActions.TryAdd(
                notification,
                () => new List<WeakAction>(),
                actions => actions.Add(new WeakAction((Delegate)action))
            );
        }

        /// <summary>
        /// Registers a function to be called for a notification.
        /// </summary>
        /// <param name="notification">The notification the viewmodels should listen to.</param>
        /// <param name="function">The function called by the notification.</param>
        public void RegisterFunction(MediatorNotifications notification, Func<object> function)
        {
            if (function == null)
                throw new ArgumentNullException(nameof(function));

            // Only one function per notification; a later registration replaces the earlier one.
            MessageFunctions[notification] = new WeakAction(function);
        }

        #endregion

        #region Unregistration

        public void UnregisterAction(MediatorNotifications notification, object target)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));

            if (MessageActions.TryGetValue(notification, out List<WeakAction> actions))
            {
                // Removes every action whose delegate target is the given object; an action whose
                // target was already collected is left for GetActions to prune.
                actions.RemoveAll(weakAction => weakAction.Target != null && weakAction.Target.Target == target);

                // Clean up dictionary since all actions were unregistered from the notification.
                if (actions.Count == 0)
                    MessageActions.Remove(notification);
            }
        }

        public void UnregisterFunction(MediatorNotifications notification)
        {
            if (MessageFunctions.ContainsKey(notification))
                MessageFunctions.Remove(notification);
        }

        #endregion

        #region Notification

        public void NotifyAction(MediatorNotifications notification)
        {
            // Each notify is matched to the delegate type, so an action registered as Action<int>
            // is not returned for a parameterless notify or a different arity.
            GetActions<Action>(notification).ForEach(action => action.DynamicInvoke());
        }

        public void NotifyAction<T>(MediatorNotifications notification, T parameter)
        {
            GetActions<Action<T>>(notification).ForEach(action => action.DynamicInvoke(parameter));
        }

        public void NotifyAction<T1, T2>(MediatorNotifications notification, T1 parameter1, T2 parameter2)
        {
            GetActions<Action<T1, T2>>(notification).ForEach(action => action.DynamicInvoke(parameter1, parameter2));
        }

        public void NotifyAction<T1, T2, T3>(MediatorNotifications notification, T1 parameter1, T2 parameter2,
                                             T3 parameter3)
        {
            GetActions<Action<T1, T2, T3>>(notification).ForEach(
                action => action.DynamicInvoke(parameter1, parameter2, parameter3));
        }

        public void NotifyAction<T1, T2, T3, T4, T5>(MediatorNotifications notification, T1 parameter1, T2 parameter2,
                                                     T3 parameter3, T4 parameter4, T5 parameter5)
        {
            GetActions<Action<T1, T2, T3, T4, T5>>(notification).ForEach(
                action => action.DynamicInvoke(parameter1, parameter2, parameter3, parameter4, parameter5));
        }

        /// <summary>
        /// Returns defaultValue when no function is registered, its target was collected, or the
        /// result is not a T (including null).
        /// </summary>
        public T NotifyFunction<T>(MediatorNotifications notification, T defaultValue = default(T))
        {
            if (MessageFunctions.ContainsKey(notification))
            {
                var result = NotifyFunction(notification);
                if (result is T t)
                    return t;
            }

            return defaultValue;
        }

        #endregion

        #region Other

        public void Clear()
        {
            MessageActions.Clear();
            MessageFunctions.Clear();
        }

        /// <summary>
        /// Find an action in a notification and return it.
        /// </summary>
        private IEnumerable<T> GetActions<T>(MediatorNotifications actionId) where T : class
        {
            List<T> actions = new List<T>();
            if (MessageActions.ContainsKey(actionId))
            {
                var weakActions = MessageActions[actionId];
                // Walks backward so removing a dead entry does not shift the indexes still to
                // visit.
                for (var x = weakActions.Count - 1; -1 < x; x--) // backward to make removing easy
                {
                    WeakAction weakAction = weakActions[x];
                    // A null result means the weak target was collected or the delegate is not of
                    // type T; both cases are removed from the list.
                    T item = weakAction.ToAction<T>();
                    if (item == null)
                        weakActions.Remove(weakAction);
                    else
                        actions.Add(item);
                }

                // Clean up dictionary since all actions were unregistered from the notification.
                if (weakActions.Count == 0) MessageActions.Remove(actionId);
            }
            // The list was filled backward, so reversing restores registration order for
            // invocation.
            actions.Reverse();
            return actions;
        }

        /// <summary>
        /// Find a function in a notification, call it, and return the value.
        /// </summary>
        private object NotifyFunction(MediatorNotifications notification)
        {
            // A dead function is removed and treated as unregistered, so NotifyFunction<T> then
            // falls back to its default value.
            Func<object> function = MessageFunctions[notification].ToAction<Func<object>>();
            if (function != null)
                return function();

            MessageFunctions.Remove(notification);
            return null;
        }

        #endregion

    }
}
