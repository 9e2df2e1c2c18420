/*
 * Wraps a parameterless action as a WPF command that is always enabled and runs the action on each
 * Execute, ignoring the parameter.
 */
using BelleNo;
using System;
using System.Windows.Input;

namespace BelleNo
{
    public class RelayCommand : ICommand
    {
        private readonly Action _handler;

        public RelayCommand(Action handler)
        {
            _handler = handler;
        }

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter)
        {
            _handler();
        }

        // 呼び出し警告を防止するために空の実装を残す
        public event EventHandler? CanExecuteChanged
        {
            // Handlers are discarded, so the event never fires and bound controls stay enabled.
            add { }
            remove { }
        }
    }
}
