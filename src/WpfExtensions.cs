/*
 * Registers dependency properties from a property-access lambda and attaches or detaches change
 * listeners on single instances. The three RegisterDependecyProperty overloads funnel into the one
 * taking an Action handler. That overload reads the property's name and type from the lambda. It
 * then wraps the handler in a PropertyChangedCallback that turns WPF's untyped old and new values
 * into a typed ValueChangeEventArgs. The hook methods subscribe plain EventHandler listeners to
 * one property of one instance through its DependencyPropertyDescriptor.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using TelteRo.Lambdas;

namespace TelteRo
{
	public static class WpfExtensions
	{
		public static DependencyProperty RegisterDependecyProperty<TOwner, TPropertyType>(Expression<Func<TOwner, TPropertyType>> lambdaProperty)
			where TOwner : DependencyObject
		{
			// The typed null local selects the Action overload, since a bare null literal would be
			// ambiguous between the Action and Func overloads.
			Action<TOwner, ValueChangeEventArgs<TPropertyType>> changedHandler = null;
			return RegisterDependecyProperty(lambdaProperty, changedHandler);
		}

		public static DependencyProperty RegisterDependecyProperty<TOwner, TPropertyType>(Expression<Func<TOwner, TPropertyType>> lambdaProperty, Func<TOwner, Action<ValueChangeEventArgs<TPropertyType>>> changedHandlerProvider)
			where TOwner : DependencyObject
		{
			Action<TOwner, ValueChangeEventArgs<TPropertyType>> changedHandler = null;
			if (changedHandlerProvider != null)
			{
				// The provider is called with the changed instance on every change, so it can hand
				// back that instance's own handler, and a null provider registers no callback.
				changedHandler = (TOwner sender, ValueChangeEventArgs<TPropertyType> args) => changedHandlerProvider(sender).IfDefined(h => h(args));
			}

			return RegisterDependecyProperty(lambdaProperty, changedHandler);
		}

		public static DependencyProperty RegisterDependecyProperty<TOwner, TPropertyType>(Expression<Func<TOwner, TPropertyType>> lambdaProperty, Action<TOwner, ValueChangeEventArgs<TPropertyType>> changedHandler)
			where TOwner : DependencyObject
		{
			Check.ThrowIfArgIsNull(lambdaProperty, "lambdaProperty");

			// The cast throws when the extracted member is not a PropertyInfo, for example when
			// the lambda names a field.
			var property = (PropertyInfo)lambdaProperty.ExtractTypeMemberInfo();

			PropertyChangedCallback callback = null;
			if (changedHandler != null)
			{
				callback = (sender, args) =>
					{
						// Changes on instances that are not TOwner are ignored, so the handler
						// only sees the owner type it was written for.
						var owner = sender as TOwner;
						if (owner != null)
						{
							// The old and new values are unboxed to the declared type. For
							// example, a bool property changing from false to true gives the
							// handler false and true.
							var oldVal = (TPropertyType)args.OldValue;
							var newVal = (TPropertyType)args.NewValue;
							var valueChangedArgs = new ValueChangeEventArgs<TPropertyType>(oldVal, newVal);
							changedHandler(owner, valueChangedArgs);
						}
					};
			}

			// Without a handler, no metadata is passed. In either case WPF rejects a second
			// registration of the same name on one owner type, so each property must be registered
			// once.
			return (callback == null) ?
				DependencyProperty.Register(property.Name, property.PropertyType, typeof(TOwner)) :
				DependencyProperty.Register(property.Name, property.PropertyType, typeof(TOwner), new PropertyMetadata(callback));
		}

		/// <summary>
		/// Attach handler for <see cref="EventHandler"/> to self parameter.
		/// </summary>
		/// <typeparam name="TInstance"><see cref="DependencyObject"/> type.</typeparam>
		/// <param name="self">Dependency object instance.</param>
		/// <param name="property">Dependency property.</param>
		/// <param name="handler">Event handler.</param>
		public static void HookDependencyPropertyChangedEvent<TInstance>(this TInstance self, DependencyProperty property, EventHandler handler)
			where TInstance : DependencyObject
		{
			Check.ThrowIfArgIsNull(self, nameof(self));
			Check.ThrowIfArgIsNull(property, nameof(property));
			Check.ThrowIfArgIsNull(handler, nameof(handler));

			var propDescriptor = DependencyPropertyDescriptor.FromProperty(property, property.OwnerType);
			// Pair each hook with an unhook, because the descriptor keeps the handler attached to
			// this instance until RemoveValueChanged is called.
			propDescriptor.AddValueChanged(self, handler);
		}

		/// <summary>
		/// Remove handler for <see cref="EventHandler"/> from self parameter.
		/// </summary>
		/// <typeparam name="TInstance"><see cref="DependencyObject"/> type.</typeparam>
		/// <param name="self">Dependency object instance.</param>
		/// <param name="property">Dependency property.</param>
		/// <param name="handler">Event handler.</param>
		public static void UnhookDependencyPropertyChangedEvent<TInstance>(this TInstance self, DependencyProperty property, EventHandler handler)
			where TInstance : DependencyObject
		{
			Check.ThrowIfArgIsNull(self, nameof(self));
			Check.ThrowIfArgIsNull(property, nameof(property));
			Check.ThrowIfArgIsNull(handler, nameof(handler));

			var propDescriptor = DependencyPropertyDescriptor.FromProperty(property, property.OwnerType);
			propDescriptor.RemoveValueChanged(self, handler);
		}

		/// <summary>
		/// Remove then add handler for <see cref="EventHandler"/> to self parameter.
		/// </summary>
		/// <typeparam name="TInstance"><see cref="DependencyObject"/> type.</typeparam>
		/// <param name="self">Dependency object instance.</param>
		/// <param name="property">Dependency property.</param>
		/// <param name="handler">Event handler.</param>
		public static void RehookDependencyPropertyChangedEvent<TInstance>(this TInstance self, DependencyProperty property, EventHandler handler)
			where TInstance : DependencyObject
		{
			Check.ThrowIfArgIsNull(self, nameof(self));
			Check.ThrowIfArgIsNull(property, nameof(property));
			Check.ThrowIfArgIsNull(handler, nameof(handler));

			var propDescriptor = DependencyPropertyDescriptor.FromProperty(property, property.OwnerType);
			// Removing the handler first means repeated calls leave a single subscription on this
			// instance.
			propDescriptor.RemoveValueChanged(self, handler);
			propDescriptor.AddValueChanged(self, handler);
		}
	}
}
