/*
 * Gives static access to an Autofac container: Start must run before GetService, which throws when
 * no container is set and wraps resolution failures in an exception naming the type; Stop clears
 * the container.
 */
using Autofac;
using System;

namespace Ellenia.Core.Services.Model
{
    public static class ServiceLocator
    {
        private static IContainer _container;

        public static T GetService<T>()
        {
            if (_container == null)
                throw new Exception("Container is not initialized");

            try
            {
                return _container.Resolve<T>();
            }
            catch (Exception ex)
            {
                throw new Exception("Cannot resolve type [" + typeof(T).ToString() + "]", ex);
            }
        }

        public static void Start(IContainer container)
        {
            _container = container;
        }

        public static void Stop()
        {
            _container = null;
        }
    }
}
