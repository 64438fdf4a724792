/*
 * Keeps an observable in-memory list, or a single object, in step with a LINQ to SQL table reached
 * through NesEntriesContext. Each add or remove changes DataCollection first, so bound views
 * update, then queues the matching insert or delete on the table for T and submits at once. The
 * refresh methods reload entities from the database while keeping local edits, then submit.
 */
using System.Collections.Generic;
using vneslightmangopublic1.DB;
using System.Collections.ObjectModel;

namespace vneslightmangopublic1.Model
{
    public class DatabaseCache<T> : System.ComponentModel.INotifyPropertyChanged where T : class
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public ObservableCollection<T> DataCollection { get; private set; }
        public T Data { get; private set; }
        private NesEntriesContext _dataContext;

        /// <summary>
        /// With a null collection DataCollection stays null; create true adds the items and also
        /// inserts them into the database, while false only copies them into the list without
        /// writing anything.
        /// </summary>
        public DatabaseCache(IEnumerable<T> collection, NesEntriesContext dataContext, bool create = false)
        {
            _dataContext = dataContext;

            if (collection != null)
            {
                if (create)
                {
                    DataCollection = new ObservableCollection<T>();
                    AddRange(collection);
                }


                else
                    DataCollection = new ObservableCollection<T>(collection);
            }
        }

        /// <summary>
        /// Passes a null collection, so a cache built this way has Data but no DataCollection.
        /// </summary>
        public DatabaseCache(T data, NesEntriesContext dataContext) :
            this((IEnumerable<T>)null, dataContext)
        {
            Data = data;
        }



        /// <summary>
        /// Needs DataCollection, so it works only on a cache built from a non-null collection;
        /// items is enumerated twice, once here and once by InsertAllOnSubmit.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            foreach (var d in items)
                DataCollection.Add(d);

            var table = _dataContext.GetTable<T>();
            table.InsertAllOnSubmit(items);
            _dataContext.SubmitChanges();
        }

        public void RemoveRange(IEnumerable<T> items)
        {
            foreach (var d in items)
                DataCollection.Remove(d);

            var table = _dataContext.GetTable<T>();
            table.DeleteAllOnSubmit(items);
            _dataContext.SubmitChanges();
        }

        public void Add(T item)
        {
            DataCollection.Add(item);

            var table = _dataContext.GetTable<T>();
            table.InsertOnSubmit(item);
            _dataContext.SubmitChanges();
        }

        public void Remove(T item)
        {
            DataCollection.Remove(item);

            var table = _dataContext.GetTable<T>();
            table.DeleteOnSubmit(item);
            _dataContext.SubmitChanges();
        }

        public void RefreshSingle()
        {
            // KeepChanges reloads database values for Data but keeps any property edited locally,
            // and the following submit writes those edits back.
            _dataContext.Refresh(System.Data.Linq.RefreshMode.KeepChanges, Data);
            _dataContext.SubmitChanges();
        }

        public void Refresh(T item, bool submit = true)
        {
            _dataContext.Refresh(System.Data.Linq.RefreshMode.KeepChanges, item);

            if (submit)
                _dataContext.SubmitChanges();
        }

        public void RefreshAll()
        {
            // Each item is refreshed without submitting, then one submit covers them all.
            foreach(var d in DataCollection)
                Refresh(d, false);

            _dataContext.SubmitChanges();
        }

        public void RefreshRange(IEnumerable<T> items)
        {
            foreach (var d in items)
                _dataContext.Refresh(System.Data.Linq.RefreshMode.KeepChanges, d);

            _dataContext.SubmitChanges();
        }
    }
}
