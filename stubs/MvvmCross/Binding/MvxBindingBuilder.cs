// Stand-in for MvvmCross's binding builder (Cirrious.MvvmCross.Binding): registers the binding services
// (target factories, default binding names) and lets the platform and the app fill them.
using System;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;

namespace Cirrious.MvvmCross.Binding
{
    public class MvxBindingBuilder
    {
        private readonly Action<IMvxTargetBindingFactoryRegistry> _fillTargetFactories;
        private readonly Action<IMvxBindingNameRegistry> _fillBindingNames;

        public MvxBindingBuilder(Action<IMvxTargetBindingFactoryRegistry> fillTargetFactories = null, Action<IMvxBindingNameRegistry> fillBindingNames = null)
        {
            _fillTargetFactories = fillTargetFactories;
            _fillBindingNames = fillBindingNames;
        }

        public virtual void DoRegistration()
        {
            var registry = new MvxTargetBindingFactoryRegistry();
            Mvx.RegisterSingleton<IMvxTargetBindingFactoryRegistry>(registry);
            Mvx.RegisterSingleton<IMvxTargetBindingFactory>(registry);
            FillTargetFactories(registry);

            var names = new MvxBindingNameRegistry();
            Mvx.RegisterSingleton<IMvxBindingNameRegistry>(names);
            Mvx.RegisterSingleton<IMvxBindingNameLookup>(names);
            FillDefaultBindingNames(names);
        }

        /// <summary>A platform builder registers its own factories, then calls this for the app's.</summary>
        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            if (_fillTargetFactories != null)
                _fillTargetFactories(registry);
        }

        protected virtual void FillDefaultBindingNames(IMvxBindingNameRegistry registry)
        {
            if (_fillBindingNames != null)
                _fillBindingNames(registry);
        }
    }
}
