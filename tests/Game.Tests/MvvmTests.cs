using System;
using System.Globalization;
using System.Reflection;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Converters;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Bindings.Target;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Xunit;

[Collection("Mvx")]
public class MvvmTests
{
    public interface IClock { }
    public class Clock : IClock { }
    public class Alarm { public readonly IClock Clock; public Alarm(IClock clock) { Clock = clock; } }
    public class Ping : MvxMessage { public Ping(object sender) : base(sender) { } }

    public class Model : MvxViewModel
    {
        private int _coins; private string _name;
        public int Coins { get { return _coins; } set { _coins = value; RaisePropertyChanged(() => Coins); } }
        public string Name { get { return _name; } set { _name = value; RaisePropertyChanged("Name"); } }
    }

    public class Field { public event Action Edited; public string Text { get; set; } public void Type(string text) { Text = text; Edited(); } }

    public class FieldTextBinding : MvxPropertyInfoTargetBinding<Field>
    {
        public FieldTextBinding(object target, PropertyInfo property) : base(target, property) { }
        public override MvxBindingMode DefaultMode { get { return MvxBindingMode.TwoWay; } }
        public override void SubscribeToEvents() { View.Edited += () => FireValueChanged(View.Text); }
    }

    public class View : IMvxBindingContextOwner { public IMvxBindingContext BindingContext { get; set; } = new MvxBindingContext(); }

    public class Coins : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) { return string.Format((string)parameter, value); }
    }

    public MvvmTests()
    {
        MvxSingleton.ClearAllSingletons();
    }

    [Fact]
    public void IoCKeepsSingletonsBuildsLazilyAndResolvesConstructorArguments()
    {
        var built = 0;
        Mvx.RegisterSingleton<IClock>(() => { built++; return new Clock(); });
        Assert.Equal(0, built);
        Assert.Same(Mvx.Resolve<IClock>(), Mvx.Resolve<IClock>());
        Assert.Equal(1, built);

        var alarm = Mvx.IocConstruct<Alarm>();
        Assert.Same(Mvx.Resolve<IClock>(), alarm.Clock);
        Mvx.RegisterType<Alarm, Alarm>();
        Assert.NotSame(Mvx.Resolve<Alarm>(), Mvx.Resolve<Alarm>());

        Alarm missing;
        MvxSingleton.ClearAllSingletons();
        Assert.False(Mvx.CanResolve<IClock>());
        Assert.False(Mvx.TryResolve(out missing));
    }

    [Fact]
    public void MessengerDeliversByTypeUntilUnsubscribed()
    {
        var messenger = new MvxMessengerHub();
        var received = 0;
        var token = messenger.Subscribe<Ping>(m => received++);
        messenger.Publish(new Ping(this));
        Assert.Equal(1, received);
        token.Dispose();
        messenger.Publish(new Ping(this));
        Assert.Equal(1, received);
        Assert.False(messenger.HasSubscriptionsFor<Ping>());
    }

    [Fact]
    public void BindingSetMovesValuesThroughConverterAndBackForTwoWay()
    {
        var registry = new MvxTargetBindingFactoryRegistry();
        registry.RegisterPropertyInfoBindingFactory(typeof(FieldTextBinding), typeof(Field), "Text");
        Mvx.RegisterSingleton<IMvxTargetBindingFactoryRegistry>(registry);
        var names = new MvxBindingNameRegistry();
        names.AddOrOverwrite(typeof(Field), "Text");
        Mvx.RegisterSingleton<IMvxBindingNameLookup>(names);

        var view = new View();
        var coinsField = new Field();
        var nameField = new Field();
        var pageField = new Field();
        var set = view.CreateBindingSet<View, Model>();
        set.Bind(coinsField).For(f => f.Text).To(vm => vm.Coins).WithConversion(new Coins(), "{0} coins").OneWay();
        set.Bind(nameField).To(vm => vm.Name);
        set.Bind(pageField).For("Text").To("Format('{0} for {1}', Coins, Name)").OneWay();
        set.Apply();

        var model = new Model { Coins = 3, Name = "Ann" };
        view.BindingContext.DataContext = model;
        Assert.Equal("3 coins", coinsField.Text);
        Assert.Equal("Ann", nameField.Text);

        model.Coins = 12;
        Assert.Equal("12 coins", coinsField.Text);
        Assert.Equal("12 for Ann", pageField.Text);

        nameField.Type("Bea");
        Assert.Equal("Bea", model.Name);
    }
}
