// Stand-in for MvvmCross's default binding names (Cirrious.MvvmCross.Binding.BindingContext): the target
// property a Bind(..) without For(..) binds, by target type.
using System;
using System.Collections.Generic;

namespace Cirrious.MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingNameLookup
    {
        string DefaultFor(Type type);
    }

    public interface IMvxBindingNameRegistry
    {
        void AddOrOverwrite(Type type, string name);
    }

    public class MvxBindingNameRegistry : IMvxBindingNameLookup, IMvxBindingNameRegistry
    {
        private readonly Dictionary<Type, string> _names = new Dictionary<Type, string>();

        public void AddOrOverwrite(Type type, string name)
        {
            _names[type] = name;
        }

        /// <summary>The name given for the nearest type in the class chain, then for an interface; else null.</summary>
        public string DefaultFor(Type type)
        {
            string name;
            for (var current = type; current != null; current = current.BaseType)
            {
                if (_names.TryGetValue(current, out name))
                    return name;
            }
            foreach (var face in type.GetInterfaces())
            {
                if (_names.TryGetValue(face, out name))
                    return name;
            }
            return null;
        }
    }
}
