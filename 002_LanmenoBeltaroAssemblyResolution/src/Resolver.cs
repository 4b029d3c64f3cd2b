/*
 * Holds one process-wide lookup delegate and casts its result to the requested type.
 * SetRegistration must run before Get.
 */
using System;

namespace Lanmeno.Beltaro.AssemblyResolution
{
    public static class Resolver
    {
        private static Func<Type, object>? registration;

        public static void SetRegistration(Func<Type, object> serviceLocator)
        {
            registration = serviceLocator;
        }

        public static T Get<T>() where T : class
        {
            if (registration is null) throw new InvalidOperationException($"{nameof(registration)} is null.");

            return (T)registration(typeof(T));
        }
    }
}
