// Stand-in helper: makes an object of a Visual Studio interface whose called members are answered
// by a plain class of this folder, member by member of the same name. A member the class lacks was
// never called and is not part of the stand-in.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Stubs
{
    public class Fake : DispatchProxy
    {
        private static readonly ConcurrentDictionary<(Type, MethodInfo), MethodInfo> sMethods = new ConcurrentDictionary<(Type, MethodInfo), MethodInfo>();

        /// <summary>The plain object that answers the calls.</summary>
        public object Target { get; private set; }

        public static T Of<T>(object target) where T : class
        {
            T proxy = Create<T, Fake>();
            ((Fake)(object)proxy).Target = target;
            return proxy;
        }

        /// <summary>The plain object behind a stand-in made by Of.</summary>
        public static T TargetOf<T>(object proxy) where T : class => (proxy as Fake)?.Target as T;

        protected override object Invoke(MethodInfo method, object[] args)
        {
            MethodInfo impl = sMethods.GetOrAdd((Target.GetType(), method), key => Find(key.Item1, key.Item2));
            if (impl == null)
                throw new NotSupportedException($"{method.DeclaringType.Name}.{method.Name} is not part of the stand-in");
            try
            {
                return impl.Invoke(Target, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private static MethodInfo Find(Type type, MethodInfo method)
        {
            Type[] parameters = method.GetParameters().Select(p => p.ParameterType).ToArray();
            foreach (MethodInfo candidate in type.GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == method.Name))
            {
                MethodInfo impl = candidate;
                if (method.IsGenericMethod != candidate.IsGenericMethod)
                    continue;
                if (method.IsGenericMethod)
                    impl = candidate.MakeGenericMethod(method.GetGenericArguments());
                if (impl.GetParameters().Select(p => p.ParameterType).SequenceEqual(parameters))
                    return impl;
            }
            return null;
        }
    }
}
