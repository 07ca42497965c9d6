// Stand-in for MvvmCross's commands (Cirrious.MvvmCross.ViewModels): IMvxCommand, MvxCommand and MvxCommand<T>.
using System;
using System.Windows.Input;

namespace Cirrious.MvvmCross.ViewModels
{
    public interface IMvxCommand : ICommand
    {
        void RaiseCanExecuteChanged();
        void Execute();
        bool CanExecute();
    }

    public abstract class MvxCommandBase
    {
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public bool CanExecute()
        {
            return CanExecute(null);
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                _execute();
        }

        public void Execute()
        {
            Execute(null);
        }
    }

    /// <summary>The parameter is passed through when it is a T (or null); anything else is converted to T.</summary>
    public class MvxCommand<T> : MvxCommandBase, IMvxCommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(ToT(parameter));
        }

        public bool CanExecute()
        {
            return CanExecute(null);
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                _execute(ToT(parameter));
        }

        public void Execute()
        {
            Execute(null);
        }

        private static T ToT(object parameter)
        {
            if (parameter == null)
                return default(T);
            if (parameter is T)
                return (T)parameter;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
                return (T)Enum.Parse(type, parameter.ToString());
            return (T)Convert.ChangeType(parameter, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
