// Stand-in for Prism.Forms' Prism.Behaviors.EventToCommandBehavior: runs a command when the element raises the named event.
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Prism.Behaviors
{
    public class EventToCommandBehavior : Behavior<VisualElement>, IDynamicResourceHandler
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));
        public static readonly BindableProperty EventArgsParameterPathProperty = BindableProperty.Create(nameof(EventArgsParameterPath), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty EventArgsConverterProperty = BindableProperty.Create(nameof(EventArgsConverter), typeof(IValueConverter), typeof(EventToCommandBehavior));
        public static readonly BindableProperty EventArgsConverterParameterProperty = BindableProperty.Create(nameof(EventArgsConverterParameter), typeof(object), typeof(EventToCommandBehavior));

        private VisualElement element;
        private EventInfo eventInfo;
        private Delegate handler;
        private string converterKey;

        public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public string EventArgsParameterPath { get => (string)GetValue(EventArgsParameterPathProperty); set => SetValue(EventArgsParameterPathProperty, value); }
        public IValueConverter EventArgsConverter { get => (IValueConverter)GetValue(EventArgsConverterProperty); set => SetValue(EventArgsConverterProperty, value); }
        public object EventArgsConverterParameter { get => GetValue(EventArgsConverterParameterProperty); set => SetValue(EventArgsConverterParameterProperty, value); }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            element = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnElementBindingContextChanged;
            eventInfo = bindable.GetType().GetRuntimeEvent(EventName)
                ?? throw new ArgumentException($"EventToCommandBehavior: {bindable.GetType().Name} has no event {EventName}.");
            handler = typeof(EventToCommandBehavior).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic).CreateDelegate(eventInfo.EventHandlerType, this);
            eventInfo.AddEventHandler(bindable, handler);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            eventInfo.RemoveEventHandler(bindable, handler);
            bindable.BindingContextChanged -= OnElementBindingContextChanged;
            BindingContext = null;
            element = null;
            base.OnDetachingFrom(bindable);
        }

        // A behavior is no Element, so Forms never resolves a {DynamicResource} on it: the converter's key is looked up
        // from the element's resources (then the app's) when the event comes.
        void IDynamicResourceHandler.SetDynamicResource(BindableProperty property, string key)
        {
            if (property == EventArgsConverterProperty) converterKey = key;
        }

        private IValueConverter Converter()
        {
            if (EventArgsConverter != null || converterKey == null) return EventArgsConverter;
            for (Element e = element; e != null; e = e.Parent)
                if (e is VisualElement v && v.Resources.TryGetValue(converterKey, out var found) || e is Application a && a.Resources.TryGetValue(converterKey, out found))
                    return found as IValueConverter;
            return null;
        }

        private void OnElementBindingContextChanged(object sender, EventArgs e) => BindingContext = element.BindingContext;

        private void OnEvent(object sender, EventArgs args)
        {
            var command = Command;
            if (command == null) return;
            var parameter = CommandParameter;
            var converter = Converter();
            if (parameter == null && converter != null)
                parameter = converter.Convert(args, typeof(object), EventArgsConverterParameter, CultureInfo.CurrentUICulture);
            if (parameter == null && !string.IsNullOrEmpty(EventArgsParameterPath))
            {
                parameter = args;
                foreach (var name in EventArgsParameterPath.Split('.'))
                    parameter = parameter?.GetType().GetRuntimeProperty(name)?.GetValue(parameter);
            }
            // A behaviour given a CommandParameter (one whose binding has no value yet, as while a list
            // cell is being bound) hands over that parameter, null included, never the event args.
            if (!IsSet(CommandParameterProperty)) parameter ??= args;
            if (command.CanExecute(parameter)) command.Execute(parameter);
        }
    }
}
