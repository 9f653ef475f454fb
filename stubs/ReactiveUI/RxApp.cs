// Stand-in for ReactiveUI's RxApp: only the scheduler the program sets.
using System.Reactive.Concurrency;

namespace ReactiveUI
{
    public static class RxApp
    {
        /// <summary>
        /// Where ReactiveCommand raises CanExecuteChanged.
        /// </summary>
        public static IScheduler MainThreadScheduler { get; set; } = CurrentThreadScheduler.Instance;
    }
}
