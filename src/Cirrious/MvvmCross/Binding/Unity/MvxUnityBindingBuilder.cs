/*
 * Fills the two binding registries for the engine widgets. FillTargetFactories maps a target type
 * and property name to the binding object that handles it. FillDefaultBindingNames gives each
 * widget type the property used when a binding names none. Both methods add the engine entries
 * first and call the base last.
 */
using System;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;
using Cirrious.MvvmCross.Binding.Unity.Target;
using Cirrious.MvvmCross.Binding.Unity.Views;
using UnityEngine;

namespace Cirrious.MvvmCross.Binding.Unity
{
    /// <summary>
    /// Registers the engine port's target bindings and default binding names (label text, button
    /// click and enabled state, object active state, widget events, input and progress values,
    /// collection items), then the app's own.
    /// </summary>
    public class MvxUnityBindingBuilder : MvxBindingBuilder
    {
        /// <summary>
        /// Each name is registered twice below, for a Component target and for a GameObject target,
        /// so these widget events can be bound on either.
        /// </summary>
        private static readonly string[] EventNames =
        {
            "onSubmit", "onClick", "onDoubleClick", "onHover", "onPress", "onSelect", "onScroll",
            "onDragStart", "onDrag", "onDragOver", "onDragOut", "onDrop", "onKey", "onTooltip"
        };

        public MvxUnityBindingBuilder(Action<IMvxTargetBindingFactoryRegistry> fillTargetFactories = null, Action<IMvxBindingNameRegistry> fillBindingNames = null)
            : base(fillTargetFactories, fillBindingNames)
        {
        }

        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            registry.RegisterCustomBindingFactory<UILabel>("text", label => new MvxUILabelTextTargetBinding(label));
            registry.RegisterCustomBindingFactory<UIButton>("isEnabled", button => new MvxUIButtonIsEnabledTargetBinding(button));
            registry.RegisterCustomBindingFactory<GameObject>("active", gameObject => new MvxGameObjectActiveTargetBinding(gameObject));
            foreach (var eventName in EventNames)
            {
                // The loop variable is copied so each lambda captures its own name. In C# versions
                // before 5, a foreach variable was shared across iterations, and every factory
                // would see the last name.
                var name = eventName;
                registry.RegisterCustomBindingFactory<Component>(name, component => new MvxComponentOnEventTargetBinding(component, name));
                registry.RegisterCustomBindingFactory<GameObject>(name, gameObject => new MvxGameObjectOnEventTargetBinding(gameObject, name));
            }
            // These three are built by reflection on the named property, so each binding class is
            // given the target and its PropertyInfo, as the toggle binding's constructor takes
            // them.
            registry.RegisterPropertyInfoBindingFactory(typeof(MvxUIInputTextTargetBinding), typeof(UIInput), "value");
            registry.RegisterPropertyInfoBindingFactory(typeof(MvxUIProgressBarValueTargetBinding), typeof(UIProgressBar), "value");
            registry.RegisterPropertyInfoBindingFactory(typeof(MvxUIToggleValueTargetBinding), typeof(UIToggle), "value");

            base.FillTargetFactories(registry);
        }

        protected override void FillDefaultBindingNames(IMvxBindingNameRegistry registry)
        {
            // Example: a UIButton bound with no property name binds onClick, and a GameObject
            // binds active. AddOrOverwrite lets a later entry for the same type, such as one added
            // in the base call below, replace these.
            registry.AddOrOverwrite(typeof(UILabel), "text");
            registry.AddOrOverwrite(typeof(UIButton), "onClick");
            registry.AddOrOverwrite(typeof(GameObject), "active");
            registry.AddOrOverwrite(typeof(UIInput), "value");
            registry.AddOrOverwrite(typeof(UIProgressBar), "value");
            registry.AddOrOverwrite(typeof(UIToggle), "value");
            registry.AddOrOverwrite(typeof(UISprite), "spriteName");
            registry.AddOrOverwrite(typeof(MvxCollectionViewSource), "ItemsSource");

            base.FillDefaultBindingNames(registry);
        }
    }
}
