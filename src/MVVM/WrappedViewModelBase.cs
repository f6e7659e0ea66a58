/*
 * Base for view models that wrap one source model. Assigning SourceModel stores it, raises
 * SourceModelChanged with old and new models, and raises PropertyChanged for SourceModel and then
 * for every property. Init subscribes the base itself to that event so derived classes can attach
 * to the new model and detach from the old through HookSourceModel and UnhookSourceModel.
 */
using System;

namespace TelteRo.MVVM
{
    public abstract class WrappedViewModelBase<TSourceModel> : ViewModelBase
    {
        public event EventHandler<ValueChangeEventArgs<TSourceModel>> SourceModelChanged;

        public WrappedViewModelBase()
        {
            Init();
        }

        public WrappedViewModelBase(TSourceModel sourceModel)
            : this()
        {
            SourceModel = sourceModel;
        }

        public TSourceModel SourceModel
        {
            get { return sourceModel; }
            set {
                // No equality check here, so assigning the current model again still raises
                // SourceModelChanged.
                SetPropertyField(ref sourceModel, value, OnSourceModelChanged);
                // An empty name makes bindings reread every property.
                OnPropertyChanged(string.Empty);
            }
        }

        public TResult FromSourceModel<TResult>(Func<TSourceModel, TResult> func)
        {
            Check.ThrowIfArgIsNull(func, nameof(func));

            return Extensions.IfDefined(SourceModel,
                (TSourceModel m) => func(m));
        }

        protected virtual void Init()
        {
            SourceModelChanged += WrappedViewModelBase_SourceModelChanged;
        }

        protected virtual void OnSourceModelChanged(ValueChangeEventArgs<TSourceModel> args)
        {
            EventHandlerExtensions.Raise(SourceModelChanged, this, args);
        }

        protected virtual void HookSourceModel(TSourceModel model)
        {}

        protected virtual void UnhookSourceModel(TSourceModel model)
        {}

        private void WrappedViewModelBase_SourceModelChanged(object sender, ValueChangeEventArgs<TSourceModel> args)
        {
            if (args == null) return;
            args.OldValue.IfDefined((v) => UnhookSourceModel(v));
            args.NewValue.IfDefined((v) => HookSourceModel(v));
        }

        private TSourceModel sourceModel;
    }
}
