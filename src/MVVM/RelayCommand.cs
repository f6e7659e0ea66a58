using System;
using System.Diagnostics;
using System.Windows.Input;

namespace TelteRo.MVVM
{
    /// <summary>
    /// A transport between model and view using command, which is generic with typed parameter.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        /// <summary>
        /// Predikát, který určuje, jestli lze dané jádro spustit.
        /// </summary>
        private readonly Predicate<T> canExecute;
        /// <summary>
        /// Výraz, který se provede, když je zavolán <see cref="Execute"/>.
        /// </summary>
        private readonly Action<T> execute;

        /// <summary>
        /// Inicializuje instanci
        /// </summary>
        /// <param name="execute"> Výraz, který se provede, když je zavolán metoda <see cref="Execute"/> <see cref="RelayCommand"/>. </param>
        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Inicializuje novou instanci třídy <see cref="RelayCommand"/>.
        /// </summary>
        /// <param name="action"> Výraz, který se provede, když je zavolán metoda <see cref="Execute"/> <see cref="RelayCommand"/>. </param>
        /// <param name="predicate"> Očekávaný predikát pro volání metody <see cref="RelayCommand"/>. Pokud tato hodnota je null, lze vykonat jádro vždy. </param>
        public RelayCommand(Action<T> action, Predicate<T> predicate)
        {
            // The action is required. A null predicate means the command can always execute.
            Check.ThrowIfArgIsNull(action, "action");
            this.execute = action;
            this.canExecute = predicate;
        }

        /// <summary>
        /// Událost, která nastane, pokud se může změnit vykonatelnost příkazu.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Forwarded to CommandManager.RequerySuggested, so WPF re-queries CanExecute after
            // input events without a manual raise. That event holds handlers weakly, so
            // subscribers must keep their own reference.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Metoda vrací hodnotu, zda je daný příkaz vykonatelný.
        /// </summary>
        /// <param name="parameter"> Data vstupující do vykonatelného jádra příkazu.</param>
        /// <returns> <c>true</c> pokud tento příkaz může být proveden, jinak <c>false</c>. </returns>
        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // The cast throws when the parameter is not a T, and also when it is null and T is a
            // value type.
            return this.canExecute == null ? true : this.canExecute((T)parameter);
        }

        /// <summary>
        /// Vykoná <see cref="execute"/> s daným parametrem.
        /// </summary>
        /// <param name="parameter"> Data vstupující do vykonatelného jádra příkazu. </param>
        public void Execute(object parameter)
        {
            // The same cast rule as CanExecute applies here.
            this.execute((T)parameter);
        }
    }

    /// <summary>
    /// A transport between model and view using command.
    /// Delegates <see cref="Execute"/> and <see cref="CanExecute"/> to an invoked delegate. 
    /// </summary>
    public class RelayCommand : ICommand
    {
        #region Fields
        /// <summary>
        /// A null canExecute means the command is always executable.
        /// </summary>
        private readonly Func<bool> canExecute;
        private readonly Action execute;
        #endregion

        #region Instantiation
        public RelayCommand(Action execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// The command parameter is ignored by both Execute and CanExecute.
        /// </summary>
        public RelayCommand(Action executeAction, Func<bool> canExecutionFunction)
        {
            Check.ThrowIfArgIsNull(executeAction, "executeAction");

            this.execute = executeAction;
            this.canExecute = canExecutionFunction;
        }
        #endregion

        #region Methods
        #region Events
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        #endregion

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return this.canExecute == null ? true : this.canExecute();
        }

        public void Execute(object parameter)
        {
            this.execute();
        }
        #endregion
    }
}
