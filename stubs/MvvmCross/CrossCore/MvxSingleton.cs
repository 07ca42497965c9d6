// Stand-in for MvvmCross's MvxSingleton / MvxSingleton<T> (Cirrious.CrossCore.Core): one live instance a type,
// all of them cleared together.
using System;
using System.Collections.Generic;

namespace Cirrious.CrossCore.Core
{
    public abstract class MvxSingleton : IDisposable
    {
        private static readonly List<MvxSingleton> Singletons = new List<MvxSingleton>();

        protected MvxSingleton()
        {
            lock (Singletons) Singletons.Add(this);
        }

        public static void ClearAllSingletons()
        {
            List<MvxSingleton> all;
            lock (Singletons)
            {
                all = new List<MvxSingleton>(Singletons);
                Singletons.Clear();
            }
            foreach (var singleton in all)
                singleton.Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool isDisposing)
        {
        }
    }

    public abstract class MvxSingleton<TInterface> : MvxSingleton where TInterface : class
    {
        public static TInterface Instance { get; private set; }

        /// <summary>The newest instance becomes Instance.</summary>
        protected MvxSingleton()
        {
            // Here a second instance quietly replaces Instance, unlike MvvmCross's MvxSingleton,
            // which throws an MvxException when a second instance is created.
            Instance = this as TInterface;
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && ReferenceEquals(Instance, this))
                Instance = null;
            base.Dispose(isDisposing);
        }
    }
}
