/*
 * Wraps a delegate as an ICommand for view bindings, with an optional predicate that enables or
 * disables it. Without a predicate the command is always enabled. CanExecuteChanged fires only
 * when UpdateCanExecuteChanged is called, so callers must call it whenever the predicate's answer
 * may change.
 */
using System;
using System.Windows.Input;

namespace SulsimConverterGUI
{
    public class SulsimCommand : ICommand
    {
        #region Private Fields
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;
        #endregion

        #region Constructor
        /// <summary>
        /// Generic command without fine control
        /// </summary>
        public SulsimCommand(Action<object> execute)
        {
            _execute = execute;
            _canExecute = null;
        }

        /// <summary>
        /// Generic command with an execute predicate
        /// </summary>
        public SulsimCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        #endregion

        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            // A null predicate means the command is always enabled.
            return _canExecute == null ? true : _canExecute(parameter);
        }

#pragma warning disable 67
        public event EventHandler CanExecuteChanged;
#pragma warning restore 67

        public void Execute(object parameter)
        {
            // A null action makes Execute do nothing.
            if (_execute != null)
                _execute(parameter);
        }

        #endregion

        public void UpdateCanExecuteChanged()
        {
            // Bound controls re-query CanExecute only when this is called.
            this.CanExecuteChanged?.Invoke(this, new EventArgs());
        }
    }
}
