/*
 * INotifyPropertyChanged base for view models. Handlers are kept in one private delegate field
 * whose add and remove go through virtual Core methods, and notifications pass through the virtual
 * OnPropertyChangedCore. The setter helpers differ in when they write: SetPropertyField always
 * assigns, ChangePropertyField assigns only if the value differs, and TrySetPropertyField lets a
 * changing callback cancel. Each one that writes assigns the field first, then calls the typed
 * changed callback with old and new values, then raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

using TelteRo.Lambdas;

namespace TelteRo.MVVM
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Custom accessors route subscriptions into propertyChangedEvent so derived classes
            // can change how handlers are stored through the Core overrides; null handlers are
            // ignored.
            add {
                AddPropertyChangedHandler(value);
            }
            remove {
                RemovePropertyChangedHandler(value);
            }
        }

        public void OnPropertyChanged<T>(Expression<Func<T>> lambdaProperty)
        {
            // If no member can be extracted the name is empty, which WPF reads as every property
            // having changed.
            string propertyName = LambdaExtractor
                .ExtractTypeMemberInfo(lambdaProperty)?
                .Name ?? string.Empty;
            OnPropertyChanged(propertyName);
        }

        public void OnPropertyChanged(string propertyName)
        {
            // Copying the field first means a handler removed by another thread between the null
            // test and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = propertyChangedEvent;
            if (handler == null) return;
            OnPropertyChangedCore(handler, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void AddPropertyChangedHandlerCore(
            ref PropertyChangedEventHandler eventField,
            PropertyChangedEventHandler handler)
        {
            eventField = (PropertyChangedEventHandler)Delegate.Combine(eventField, handler);
        }

        protected virtual bool ChangePropertyField<T>(
            ref T field,
            T value,
            [CallerMemberName] string propertyName = null)
        {
            return ChangePropertyField(ref field, value, (Action<ValueChangeEventArgs<T>>)null, propertyName);
        }

        protected virtual bool ChangePropertyField<T>(
            ref T field,
            T value,
            Action<ValueChangeEventArgs<T>> raiseChangedEvent,
            [CallerMemberName] string propertyName = null)
        {
            // object.Equals handles nulls on either side and uses the type's Equals override, so
            // an equal value raises nothing and returns false.
            if(Equals(field, value)) {
                return false;
            }

            SetPropertyField(ref field, value, raiseChangedEvent, propertyName);
            return true;
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChangedEventHandler handler = propertyChangedEvent;
            if (handler == null) return;
            OnPropertyChangedCore(handler, args);
        }

        /// <summary>
        /// Every notification funnels through here, so an override can change how handlers are
        /// invoked.
        /// </summary>
        protected virtual void OnPropertyChangedCore(PropertyChangedEventHandler handler, PropertyChangedEventArgs args)
        {
            handler(this, args);
        }

        protected virtual void RemovePropertyChangedHandlerCore(
            ref PropertyChangedEventHandler eventField,
            PropertyChangedEventHandler handler)
        {
            eventField = (PropertyChangedEventHandler)Delegate.Remove(eventField, handler);
        }

        protected virtual void SetPropertyField<TField>(
            ref TField field,
            TField value,
            [CallerMemberName] string propertyName = null)
        {
            field = value;
            OnPropertyChanged(propertyName);
        }

        protected virtual void SetPropertyField<TField>(
            ref TField field,
            TField value,
            Action<EventArgs> raiseChangedEvent,
            [CallerMemberName] string propertyName = null)
        {
            // Adapts an untyped callback to the typed overload; null stays null so no callback
            // runs. The lambda compiles because ValueChangeEventArgs is an EventArgs.
            Action<ValueChangeEventArgs<TField>> validRaiseChangedEvent = (raiseChangedEvent == null) ? null :
                new Action<ValueChangeEventArgs<TField>>((args) => raiseChangedEvent(args));

            SetPropertyField(ref field, value, validRaiseChangedEvent, propertyName);
        }

        protected virtual void SetPropertyField<TField>(
            ref TField field,
            TField value,
            Action<ValueChangeEventArgs<TField>> raiseChangedEvent,
            [CallerMemberName] string propertyName = null)
        {
            TField oldValue = field;
            field = value;

            // Example: changing 1 to 2 passes old 1 and new 2 to the callback before
            // PropertyChanged fires.
            raiseChangedEvent?.Invoke(new ValueChangeEventArgs<TField>(oldValue, value));
            OnPropertyChanged(propertyName);
        }

        protected virtual bool TrySetPropertyField<TField>(
            ref TField field,
            TField value,
            Action<CancelableValueChangeEventArgs<TField>> raiseChangingEvent,
            Action<ValueChangeEventArgs<TField>> raiseChangedEvent,
            [CallerMemberName] string propertyName = null)
        {
            TField oldValue = field;

            if (raiseChangingEvent != null) {
                CancelableValueChangeEventArgs<TField> args =
                    new CancelableValueChangeEventArgs<TField>(oldValue, value);

                // The callback can set Cancel to veto; then the field is untouched and neither
                // change notification is raised.
                raiseChangingEvent(args);

                if (args.Cancel) {
                    return false;
                }
            }

            field = value;

            raiseChangedEvent?.Invoke(new ValueChangeEventArgs<TField>(oldValue, value));
            OnPropertyChanged(propertyName);

            return true;
        }

        private void AddPropertyChangedHandler(PropertyChangedEventHandler handler)
        {
            if (handler == null) return;
            AddPropertyChangedHandlerCore(ref propertyChangedEvent, handler);
        }

        private void RemovePropertyChangedHandler(PropertyChangedEventHandler handler)
        {
            if (handler == null) return;
            RemovePropertyChangedHandlerCore(ref propertyChangedEvent, handler);
        }

        private PropertyChangedEventHandler propertyChangedEvent;
    }
}
