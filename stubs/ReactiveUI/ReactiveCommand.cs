// Stand-in for ReactiveUI's old non-generic ReactiveCommand, which no served ReactiveUI version
// has: an ICommand whose executions are pushed to its subscribers.
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;

namespace ReactiveUI
{
    public class ReactiveCommand : ICommand, IObservable<object>
    {
        private readonly Subject<object> _executed = new Subject<object>();
        private bool _canExecute;

        /// <summary>
        /// Can execute initialCondition until canExecute pushes a value; CanExecuteChanged is
        /// raised on RxApp.MainThreadScheduler for each value that differs from the current one.
        /// </summary>
        public ReactiveCommand(IObservable<bool> canExecute = null, bool initialCondition = true)
        {
            _canExecute = initialCondition;
            if (canExecute == null)
                return;

            canExecute.ObserveOn(RxApp.MainThreadScheduler).Subscribe(value =>
            {
                if (value == _canExecute)
                    return;
                _canExecute = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            });
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute;
        }

        /// <summary>
        /// Does nothing while the command cannot execute.
        /// </summary>
        public void Execute(object parameter)
        {
            if (_canExecute)
                _executed.OnNext(parameter);
        }

        public IDisposable Subscribe(IObserver<object> observer)
        {
            return _executed.Subscribe(observer);
        }
    }
}
