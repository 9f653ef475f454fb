// Stand-in for ReactiveUI's property observation (ObservableForProperty, WhenAnyValue), built on
// INotifyPropertyChanged and System.Reactive.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive.Linq;

namespace ReactiveUI
{
    public interface IObservedChange<out TSender, out TValue>
    {
        TValue Value { get; }
    }

    public static class PropertyObservation
    {
        private class ObservedChange<TSender, TValue> : IObservedChange<TSender, TValue>
        {
            public TValue Value { get; set; }
        }

        /// <summary>
        /// Pushes the property's new value each time it changes, never its current value. The
        /// change is heard through INotifyPropertyChanged of the object owning the last member
        /// of the chain, read once at subscription: x => x.Recipients.Count listens to Recipients.
        /// </summary>
        public static IObservable<IObservedChange<TSender, TValue>> ObservableForProperty<TSender, TValue>(
            this TSender item, Expression<Func<TSender, TValue>> property)
        {
            var member = (MemberExpression)property.Body;
            var getValue = property.Compile();
            var getOwner = Expression.Lambda(member.Expression, property.Parameters).Compile();

            return Observable.Defer(() =>
            {
                var owner = (INotifyPropertyChanged)getOwner.DynamicInvoke(item);
                return Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                        h => owner.PropertyChanged += h, h => owner.PropertyChanged -= h)
                    .Where(e => string.IsNullOrEmpty(e.EventArgs.PropertyName) || e.EventArgs.PropertyName == member.Member.Name)
                    .Select(_ => (IObservedChange<TSender, TValue>)new ObservedChange<TSender, TValue> { Value = getValue(item) });
            });
        }

        /// <summary>
        /// Pushes the selector's result for the current values first, then again on each change
        /// of either property.
        /// </summary>
        public static IObservable<TRet> WhenAnyValue<TSender, T1, T2, TRet>(this TSender item,
            Expression<Func<TSender, T1>> property1, Expression<Func<TSender, T2>> property2, Func<T1, T2, TRet> selector)
        {
            var get1 = property1.Compile();
            var get2 = property2.Compile();

            return Observable.Defer(() =>
                item.ObservableForProperty(property1).Select(x => x.Value).StartWith(get1(item))
                    .CombineLatest(item.ObservableForProperty(property2).Select(x => x.Value).StartWith(get2(item)), selector));
        }
    }
}
