// Stand-in for Unity's UnityEngine.Events (UnityAction, UnityEvent): runtime listeners plus stand-in-only persistent
// listeners (scene/prefab wiring) that Instantiate copies through CloneRemapped.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase
    {
        private class PersistentCall
        {
            public Object target;
            public MethodInfo method;
            public bool hasArgument;
            public object argument;
        }

        [NonSerialized] private List<PersistentCall> persistentCalls = new List<PersistentCall>();
        [NonSerialized] private List<Delegate> runtimeCalls = new List<Delegate>();

        // Stand-in only: a serialised (scene/prefab) listener. The call must be a method group on a UnityEngine.Object.
        public void AddPersistentListener(UnityAction call)
        {
            addPersistent(call, false, null);
        }

        public void AddPersistentListener<TArgument>(UnityAction<TArgument> call, TArgument argument)
        {
            addPersistent(call, true, argument);
        }

        protected void addPersistent(Delegate call, bool hasArgument, object argument)
        {
            Object target = call.Target as Object;
            if ((object)target == null)
            {
                throw new ArgumentException("A persistent listener must be a method on a UnityEngine.Object");
            }
            persistentCalls.Add(new PersistentCall { target = target, method = call.Method, hasArgument = hasArgument, argument = argument });
        }

        public int GetPersistentEventCount()
        {
            return persistentCalls.Count;
        }

        public Object GetPersistentTarget(int index)
        {
            return persistentCalls[index].target;
        }

        public string GetPersistentMethodName(int index)
        {
            return persistentCalls[index].method.Name;
        }

        // Stand-in only, called by Instantiate: a copy of this event (same type) with its persistent listeners; remap
        // returns the object to use for each target/argument (the copy when inside the copied hierarchy, else the original).
        public UnityEventBase CloneRemapped(Func<Object, Object> remap)
        {
            UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (PersistentCall call in persistentCalls)
            {
                object argument = call.argument;
                if (argument is Object argumentObject)
                {
                    argument = remapObject(remap, argumentObject);
                }
                copy.persistentCalls.Add(new PersistentCall { target = remapObject(remap, call.target), method = call.method, hasArgument = call.hasArgument, argument = argument });
            }
            return copy;
        }

        private static Object remapObject(Func<Object, Object> remap, Object original)
        {
            Object mapped = remap(original);
            return (object)mapped == null ? original : mapped;
        }

        protected void addRuntime(Delegate call)
        {
            runtimeCalls.Add(call);
        }

        /// <summary>
        /// This removes only the first equal delegate, whereas Unity's RemoveListener removes every
        /// runtime listener with the same target and method.
        /// </summary>
        protected void removeRuntime(Delegate call)
        {
            runtimeCalls.Remove(call);
        }

        public void RemoveAllListeners()
        {
            runtimeCalls.Clear();
        }

        private static bool allowInvoke(object target)
        {
            Object targetObject = target as Object;
            return (object)targetObject == null || targetObject != null;
        }

        protected void invokeAll(object[] arguments, Action<Delegate> invokeRuntime)
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
            {
                if (!allowInvoke(call.target))
                {
                    continue;
                }
                int parameterCount = call.method.GetParameters().Length;
                object[] callArguments = call.hasArgument ? new object[] { call.argument } : parameterCount == 0 ? new object[0] : arguments;
                call.method.Invoke(call.target, BindingFlags.DoNotWrapExceptions, null, callArguments, null);
            }
            foreach (Delegate call in runtimeCalls.ToArray())
            {
                if (allowInvoke(call.Target))
                {
                    invokeRuntime(call);
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { addRuntime(call); }
        public void RemoveListener(UnityAction call) { removeRuntime(call); }
        public void Invoke() { invokeAll(new object[0], call => ((UnityAction)call)()); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { addRuntime(call); }
        public void RemoveListener(UnityAction<T0> call) { removeRuntime(call); }
        public void AddPersistentListener(UnityAction<T0> call) { addPersistent(call, false, null); }
        public void Invoke(T0 arg0) { invokeAll(new object[] { arg0 }, call => ((UnityAction<T0>)call)(arg0)); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { addRuntime(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { removeRuntime(call); }
        public void AddPersistentListener(UnityAction<T0, T1> call) { addPersistent(call, false, null); }
        public void Invoke(T0 arg0, T1 arg1) { invokeAll(new object[] { arg0, arg1 }, call => ((UnityAction<T0, T1>)call)(arg0, arg1)); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { addRuntime(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { removeRuntime(call); }
        public void AddPersistentListener(UnityAction<T0, T1, T2> call) { addPersistent(call, false, null); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { invokeAll(new object[] { arg0, arg1, arg2 }, call => ((UnityAction<T0, T1, T2>)call)(arg0, arg1, arg2)); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) { addRuntime(call); }
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) { removeRuntime(call); }
        public void AddPersistentListener(UnityAction<T0, T1, T2, T3> call) { addPersistent(call, false, null); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) { invokeAll(new object[] { arg0, arg1, arg2, arg3 }, call => ((UnityAction<T0, T1, T2, T3>)call)(arg0, arg1, arg2, arg3)); }
    }
}
