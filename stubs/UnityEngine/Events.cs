// Stand-in for UnityEngine.Events. Listeners added while the host builds a scene or a prefab
// stand for the Inspector's persistent listeners: they count in GetPersistentEventCount, survive
// RemoveAllListeners and are copied by Instantiate (a lambda, the Inspector's call with a static
// argument, is copied with the objects it names mapped as its target is).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        readonly List<Delegate> persistent = new List<Delegate>();
        readonly List<Delegate> runtime = new List<Delegate>();

        public int GetPersistentEventCount() => persistent.Count;
        public void RemoveAllListeners() => runtime.Clear();

        protected void Add(Delegate listener) => (Loop.IsBuilding ? persistent : runtime).Add(listener);
        protected Delegate[] Listeners => persistent.Concat(runtime).ToArray();

        internal void CopyPersistent(UnityEventBase from, Func<object, object> map)
        {
            persistent.Clear();
            foreach (var d in from.persistent)
            {
                var target = d.Target is Object ? map(d.Target) : Closure(d.Target, map);
                persistent.Add(target != d.Target ? Delegate.CreateDelegate(d.GetType(), target, d.Method) : d);
            }
        }

        /// <summary>A lambda's captured values with each object mapped, or the target itself.</summary>
        static object Closure(object target, Func<object, object> map)
        {
            if (target == null || !target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false)) return target;
            var copy = RuntimeHelpers.GetUninitializedObject(target.GetType());
            foreach (var f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                f.SetValue(copy, f.GetValue(target) is Object o ? map(o) : f.GetValue(target));
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void Invoke()
        {
            foreach (UnityAction a in Listeners) a();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in Listeners) a(arg0);
        }
    }
}
