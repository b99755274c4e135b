using System;
using System.Collections;
using System.Collections.Generic;

namespace Obroria.Collections
{
    /// <summary>
    /// Collection extende los eventos de la clase <b>System.Collection.ObjectModel.Collection</b> <see cref="System.Collections.ObjectModel"/>.
    /// </summary>
    [Serializable]
    public class Collection2<T> : System.Collections.ObjectModel.Collection<T>
    {
        /// <summary>
        /// Nesting depth of SuspendEvents calls. Events fire only while it is zero, so every
        /// SuspendEvents must be matched by one ResumeEvents.
        /// </summary>
        int _suspended;

        public Collection2()
            : base()
        { }

        /// <summary>
        /// base.Add goes through InsertItem, but no handler can be attached yet, so the events
        /// raised here reach only overrides of the On* hooks.
        /// </summary>
        public Collection2(IEnumerable<T> enumerable)
        {
            foreach (T value in enumerable)
            {
                base.Add(value);
            }
        }

        /// <summary>
        /// Se produce cuando una representación de los elementos de la colección esta cambiado.
        /// <seealso cref="System.Collections.ObjectModel.Collection"/>
        /// </summary>
        public event EventHandler CollectionChanging;
        /// <summary>
        /// Se produce cuando una representación de los elementos de la colección está cambiado.
        /// <seealso cref="System.Collections.ObjectModel.Collection"/>
        /// </summary>
        public event EventHandler CollectionChanged;

        /// <summary>
        /// Gets a value indicating whether the events are suspended.
        /// </summary>
        /// <value>
        /// <c>true</c> if \events are suspended; otherwise, <c>false</c>.
        /// </value>
        protected bool EventsSuspended
        {
            get { return this._suspended > 0; }
        }

        /// <summary>
        /// Agrega los elementos del array a la colección.
        /// </summary>
        /// <param name="items"></param>
        /// <exception cref="ArgumentNullException"><paramref name="items"/> is <see langword="null"/>.</exception>
        public void AddRange(T[] items)
        {
            // A null array throws, while an empty one returns without raising any event.
            if (items == null)
            {
                throw new ArgumentNullException();
            }

            if (items.Length == 0)
            {
                return;
            }

            // A batch raises one CollectionChanging and one OnInsert for the whole range. The
            // index is -1 and the item is default(T), because no single element applies.
            if (!this.EventsSuspended)
            {
                this.OnCollectionChanging();
                this.OnInsert(-1, default(T));
            }

            // Suspending keeps the per-item InsertItem calls from raising their own events during
            // the batch.
            this.SuspendEvents();

            foreach (T value in items)
            {
                base.Add(value);
            }

            this.ResumeEvents();

            // This is checked again after resuming. If a caller had already suspended events, the
            // batch stays silent here too.
            if (!this.EventsSuspended)
            {
                this.OnInsertComplete(-1, default(T));
                this.OnCollectionChanged();
            }
        }

        /// <summary>
        /// Toma los elementos de la colección y los guarda en un array
        /// </summary>
        /// <returns>Devuelve un array con los items de la colección</returns>
        public T[] ToArray()
        {
            // The array is sized to Count and filled in enumeration order, so it is a snapshot
            // that later changes to the collection do not affect.
            T[] array = new T[this.Count];
            int counter = 0;

            foreach (T item in this)
                array[counter++] = item;

            return array;
        }

        #region Metodos

        /// <summary>
        /// Suspends the events.
        /// </summary>
        protected void SuspendEvents()
        {
            this._suspended++;
        }

        /// <summary>
        /// Resumes the events.
        /// </summary>
        protected void ResumeEvents()
        {
            this._suspended--;
        }

        #endregion

        #region Metodos de colección genéricos
        /// <summary>
        /// Each mutator keeps the same order: CollectionChanging, the pre-hook, the base operation,
        /// the completion hook, then CollectionChanged. Nothing is raised while events are
        /// suspended.
        /// </summary>
        protected override void ClearItems()
        {
            if (!this.EventsSuspended)
            {
                this.OnCollectionChanging();
                this.OnClear();
            }

            base.ClearItems();

            if (!this.EventsSuspended)
            {
                this.OnClearComplete();
                this.OnCollectionChanged();
            }
        }

        protected override void RemoveItem(int index)
        {
            // The item is read before removal so that both hooks receive the removed value. An
            // invalid index throws here before any event fires.
            T target = base[index];

            if (!this.EventsSuspended)
            {
                this.OnCollectionChanging();
                this.OnRemove(index, target);
            }

            base.RemoveItem(index);

            if (!this.EventsSuspended)
            {
                this.OnRemoveComplete(index, target);
                this.OnCollectionChanged();
            }
        }

        protected override void InsertItem(int index, T item)
        {
            if (!this.EventsSuspended)
            {
                this.OnCollectionChanging();
                this.OnInsert(index, item);
            }

            base.InsertItem(index, item);

            if (!this.EventsSuspended)
            {
                this.OnInsertComplete(index, item);
                this.OnCollectionChanged();
            }
        }

        protected override void SetItem(int index, T item)
        {
            if (!this.EventsSuspended)
            {
                this.OnCollectionChanging();
                this.OnSet(index, item);
            }

            base.SetItem(index, item);

            if (!this.EventsSuspended)
            {
                this.OnSetComplete(index, item);
                this.OnCollectionChanged();
            }
        }

        #endregion

        #region Métodos de notificación de colección

        protected virtual void OnCollectionChanging()
        {
            EventsHelper.Raise(this.CollectionChanging, this, EventArgs.Empty);
        }

        protected virtual void OnCollectionChanged()
        {
            EventsHelper.Raise(this.CollectionChanged, this, EventArgs.Empty);
        }

        #endregion

        #region Eventos de colección

        protected virtual void OnClear() { }

        protected virtual void OnClearComplete() { }

        protected virtual void OnRemove(int index, T item) { }

        protected virtual void OnRemoveComplete(int index, T item) { }

        protected virtual void OnInsert(int index, T item) { }

        protected virtual void OnInsertComplete(int index, T item) { }

        protected virtual void OnSet(int index, T item) { }

        protected virtual void OnSetComplete(int index, T item) { }

        #endregion
    }

    /// <summary>
    /// Index defaults to -1, the value the batch notifications use when no single position applies.
    /// </summary>
    public class CollectionChangedEventArgs<T> : EventArgs
    {
        int _index = -1;
        T _item;

        /// <summary>
        /// Inicializa una equivalencia de la clase <c>CollectionChangedEventArgs</c> con los parametros dados.
        /// </summary>
        /// <param name="index">Indice del item</param>
        /// <param name="item">El objeto</param>
        public CollectionChangedEventArgs(int index, T item)
        {
            _index = index;
            _item = item;
        }

        public int Index { get { return _index; } }
        public T Item { get { return _item; } }
    }
}
