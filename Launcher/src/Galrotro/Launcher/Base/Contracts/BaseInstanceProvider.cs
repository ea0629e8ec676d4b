/*
 * A lazily created, process-wide singleton that turns a requested interface type into an
 * implementation taken from BaseDependencyInjector.
 */
using System;
using Galrotro.Launcher.Base.Contracts;


namespace Galrotro.Launcher.Base.Contracts
{
    internal class BaseInstanceProvider
    {
        private static readonly object instanceLock = new object();
        private static BaseInstanceProvider instance = null;
        
        public static BaseInstanceProvider Instance
        {
            get
            {
                // The lock covers both the null check and the creation, so concurrent first reads
                // all get one instance.
                lock (instanceLock)
                {
                    if (null == instance)
                    {
                        instance = new BaseInstanceProvider();
                    }
                    return instance;
                }
            }
        }

        public T GetInstanceOf<T>()
        {
            Type type = typeof(T);
            // IDesktopShortcutMessage is the only type resolved here; any other T throws
            // ArgumentException with the type in its text.
            if (type == typeof(IDesktopShortcutMessage))
            {
                return (T)((IDesktopShortcutMessage)BaseDependencyInjector.GetDesktopShortcutMessage());
            }

            throw new ArgumentException("Required type not provided: " + type);
        }

    }
}
