/*
 * Hooks a handler on each item as it enters, and unhooks it on replace, remove and clear. This way
 * ItemPropertyChangedObservable reports changes only from items still in the collection.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive.Subjects;

namespace Cards.Common.Tools
{
    /// <summary>
    /// An ObservableCollection that also tells when an item it holds raises PropertyChanged.
    /// </summary>
    public class ObservableCollectionProperty<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        private readonly Subject<PropertyChangedEventArgs> _itemPropertyChanged = new Subject<PropertyChangedEventArgs>();

        public IObservable<PropertyChangedEventArgs> ItemPropertyChangedObservable
        {
            get { return _itemPropertyChanged; }
        }

        protected override void InsertItem(int index, T item)
        {
            item.PropertyChanged += Item_PropertyChanged;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            // The old item is unhooked before base.SetItem replaces it, while this[index] still
            // returns it.
            this[index].PropertyChanged -= Item_PropertyChanged;
            item.PropertyChanged += Item_PropertyChanged;
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].PropertyChanged -= Item_PropertyChanged;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            // Unhooking runs before base.ClearItems, because after it the items can no longer be
            // enumerated here.
            foreach (var item in this)
                item.PropertyChanged -= Item_PropertyChanged;
            base.ClearItems();
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the event args are passed on, so subscribers learn which property changed but
            // not on which item.
            _itemPropertyChanged.OnNext(e);
        }
    }
}
