/*
 * Extends ObservableCollection with console logging of its own changes. The constructor subscribes
 * two handlers. One prints the name of each changed property, and the other prints the type of
 * each added or removed item, plus the Name of any item that is exactly a GroupVM.
 * AddCustomerCollectionChanged subscribes the same two handlers again. Each call therefore adds
 * another copy of every log line per change.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using lanlaLia.ViewModel;

namespace lanlaLia
{
    [Serializable]
    public class ViewableCollection<T> : ObservableCollection<T>
    {
        private void CustomerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Console.WriteLine(e.PropertyName + " has been changed.");
        }

        private void CustomerCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Console.WriteLine("Collection has been changed: {0}", sender.GetType().ToString());
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    Console.WriteLine("New item: {0}", item.GetType().ToString());
                    // Compares exact runtime types, so an item whose class derives from GroupVM is
                    // logged only by its type name.
                    if (item.GetType() == typeof(GroupVM))
                    {
                        var groupVM = item as GroupVM;
                        Console.WriteLine("New group: {0}", groupVM.Name);
                    }
                }
            }
            // On a replace, both lists are set, so the new and old items are both logged.
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    Console.WriteLine("Old item: {0}", item.GetType().ToString());
                    if (item.GetType() == typeof(GroupVM))
                    {
                        var groupVM = item as GroupVM;
                        Console.WriteLine("Old group: {0}", groupVM.Name);
                    }
                }
            }
        }

        public ViewableCollection()
        {
            PropertyChanged += CustomerPropertyChanged;
            CollectionChanged += CustomerCollectionChanged;
        }

        public void AddCustomerCollectionChanged()
        {
            // Subscribes again on top of the constructor's subscription, so after one call each
            // change is written twice.
            PropertyChanged += CustomerPropertyChanged;
            CollectionChanged += CustomerCollectionChanged;
        }
    }
}
