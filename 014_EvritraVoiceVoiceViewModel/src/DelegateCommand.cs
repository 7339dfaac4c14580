/*
 * Adapts two delegates to ICommand so that view-model logic can be bound to controls. CanExecute
 * also raises CanExecuteChanged whenever its result changes.
 */
using System;
using System.Windows.Input;

namespace Evritra.Voice.VoiceViewModel
{
    public class DelegateCommand : ICommand
    {
        public Func<object, bool> _canExecute;
        private Action<object> _exeCuteAction;
        private bool _canExecuteCache;

        public DelegateCommand(Action<object> exeCuteAction, Func<object, bool> canExecute)
        {
            this._canExecute = canExecute;
            this._exeCuteAction = exeCuteAction;
        }

        #region ICommand 成员

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Calls the predicate on every check and compares the result with the cached one, which
        /// starts false. The event fires only on a change, so false then true raises it once. A
        /// null predicate throws here.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            bool temp = _canExecute(parameter);
            if (_canExecuteCache != temp)
            {
                _canExecuteCache = temp;
                if (CanExecuteChanged != null)
                {
                    CanExecuteChanged(this, new EventArgs());
                }
            }
            return _canExecuteCache;
        }

        public void Execute(object parameter)
        {
            _exeCuteAction(parameter);
        }

        #endregion
    }
}
