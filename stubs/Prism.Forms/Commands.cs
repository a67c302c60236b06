// Stand-in for Prism.Core's Prism.Commands: commands that run their action whenever Xamarin.Forms executes them.
using System;
using System.Globalization;
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        private readonly Action execute;

        public DelegateCommand(Action executeMethod) => execute = executeMethod;

        public event EventHandler CanExecuteChanged { add { } remove { } }

        /// <summary>
        /// Always true, and CanExecuteChanged drops its handlers; Prism's DelegateCommand can take
        /// a canExecute method and raise that event.
        /// </summary>
        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => execute();
    }

    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        public DelegateCommand(Action<T> executeMethod) => execute = executeMethod;

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => execute(Cast(parameter));

        // XAML hands over strings (CommandParameter="3") or objects; T gets what it can hold.
        private static T Cast(object parameter)
        {
            if (parameter == null) return default;
            if (parameter is T value) return value;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum) return (T)Enum.Parse(type, parameter.ToString());
            if (type == typeof(string)) return (T)(object)parameter.ToString();
            return (T)System.Convert.ChangeType(parameter, type, CultureInfo.InvariantCulture);
        }
    }
}
