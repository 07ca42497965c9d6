// Stand-in for MvvmCross's MvxConditionalConventionalAttribute (Cirrious.CrossCore.IoC).
using System;

namespace Cirrious.CrossCore.IoC
{
    [AttributeUsage(AttributeTargets.Class)]
    public abstract class MvxConditionalConventionalAttribute : Attribute
    {
        public abstract bool IsConditionSatisfied { get; }
    }
}
