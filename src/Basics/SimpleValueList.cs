namespace LANNOLOR.Flooding.DataModule.Basics
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;

    using LANNOLOR.Flooding.Interface.DataModule;

    using UMan = LANNOLOR.UndoRedoManager.UndoRedoManager;

    /// <summary>
    ///     The simple list.
    /// </summary>
    /// <typeparam name="T">
    /// </typeparam>
    public class SimpleValueList<T> : ISimpleValueList<T>
        where T : new()
    {
        #region Fields

        /// <summary>
        /// The _refresh root.
        /// </summary>
        private readonly object _refreshRoot;

        /// <summary>
        /// </summary>
        private readonly List<T> _dataList;

        #endregion

        #region Properties

        /// <summary>
        /// </summary>
        protected INotificationDelegator Parent { get; set; }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleValueList{T}" /> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="refreshRoot">The refresh root.</param>
        public SimpleValueList(INotificationDelegator parent, object refreshRoot)
        {
            this.Parent = parent;
            this._refreshRoot = refreshRoot;

            this._dataList = new List<T>();
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// </summary>
        /// <param name="sender">
        /// </param>
        /// <param name="args">
        /// </param>
        public void FireDataContentChanged(object sender, FloodingDataChangedEventArgs args)
        {
            // With no parent, changes are dropped quietly, because this list declares no event of
            // its own.
            if (this.Parent != null)
            {
                if (ReferenceEquals(sender, this))
                {
                    this.Parent.FireDataContentChanged(this, args);
                }
                else
                {
                    // Only the list itself may report a change, since its items are values and
                    // cannot notify it.
                    throw new InvalidDataException("SimpleValueList can not have reference type item");
                }
            }
        }

        /// <summary>
        ///     The add new.
        /// </summary>
        /// <returns>
        ///     The <see cref="T" />.
        /// </returns>
        public T AddNew()
        {
            // For value types this adds the default value, such as 0 for numeric types.
            T item = new T();
            this.Add(item);
            return item;
        }

        /// <summary>
        ///     The add.
        /// </summary>
        /// <param name="item">
        ///     The item.
        /// </param>
        public void Add(T item)
        {
            // Undo removes the first element equal to the item, which with repeated values need
            // not be the one that was added.
            UMan.Instance().Push(it => this.Remove(it), item);
            this._dataList.Add(item);

            if (!UMan.Instance().IsDisableUndoRecord && UMan.Instance().CurTransaction == null)
            {
                this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Add, item, null));
                TypeDescriptor.Refresh(this._refreshRoot ?? this);
            }
        }

        /// <summary>
        ///     The remove.
        /// </summary>
        /// <param name="item">
        ///     The item.
        /// </param>
        /// <returns>
        ///     The <see cref="bool" />.
        /// </returns>
        public bool Remove(T item)
        {
            // Undo adds the value back at the end of the list; it is recorded only when the value
            // was removed.
            bool result = this._dataList.Remove(item);
            if (result)
            {
                UMan.Instance().Push(this.Add, item);
            }

            if (!UMan.Instance().IsDisableUndoRecord && UMan.Instance().CurTransaction == null)
            {
                this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Remove, item, null));
                TypeDescriptor.Refresh(this._refreshRoot ?? this);
            }

            return result;
        }

        /// <summary>
        ///     The this.
        /// </summary>
        /// <param name="index">
        ///     The index.
        /// </param>
        /// <returns>
        ///     The <see cref="T" />.
        /// </returns>
        public T this[int index]
        {
            get
            {
                return this._dataList[index];
            }

            set
            {
                // Replaces the value directly, with no undo entry and no notification.
                this._dataList[index] = value;
            }
        }

        /// <summary>
        ///     The count.
        /// </summary>
        public int Count
        {
            get
            {
                return this._dataList.Count;
            }
        }

        /// <summary>
        /// Checks whether the list contains a object with the specific name or id
        /// </summary>
        /// <param name="item">
        /// The item to locate in the list
        /// </param>
        /// <returns>
        /// True if the list contains the specified item
        /// </returns>
        public bool Contains(T item)
        {
            return this._dataList.Contains(item);
        }

        /// <summary>
        ///     The assign.
        /// </summary>
        /// <param name="items">
        ///     The items.
        /// </param>
        public void Assign(IList<T> items)
        {
            // A copy of the old contents goes on the undo stack, so undoing Assign restores them
            // in their old order.
            List<T> innerItemList = new List<T>(this._dataList);
            UMan.Instance().Push(this.Assign, innerItemList);

            this._dataList.Clear();
            if (items != null)
            {
                this._dataList.AddRange(items);
            }

            if (!UMan.Instance().IsDisableUndoRecord && UMan.Instance().CurTransaction == null)
            {
                this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.ModificationOfEntireInstance, null, null));
                TypeDescriptor.Refresh(this._refreshRoot ?? this);
            }
        }

        /// <summary>
        ///     The to list.
        /// </summary>
        /// <returns>
        ///     The <see cref="IList{ T}" />.
        /// </returns>
        public IList<T> ToList()
        {
            return new List<T>(this._dataList);
        }

        /// <summary>
        ///     Clears all data of this familie
        /// </summary>
        public void Clear()
        {
            List<T> innerItemList = new List<T>(this._dataList);
            // Undo goes through Restore, and Restore's own undo entry clears the list again.
            UMan.Instance().Push(this.Restore, innerItemList);

            this._dataList.Clear();
            if (!UMan.Instance().IsDisableUndoRecord && UMan.Instance().CurTransaction == null)
            {
                this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.ModificationOfEntireInstance, null, null));
                TypeDescriptor.Refresh(this._refreshRoot ?? this);
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="items">
        /// </param>
        public void Restore(List<T> items)
        {
            // The undo entry is a plain Clear, whatever argument it is called with.
            UMan.Instance().Push<SimpleValueList<T>>(
                item =>
                    {
                        this.Clear();
                        return;
                    }, 
                this);
            this._dataList.Clear();
            this._dataList.AddRange(items);

            if (!UMan.Instance().IsDisableUndoRecord && UMan.Instance().CurTransaction == null)
            {
                this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.ModificationOfEntireInstance, null, null));
                TypeDescriptor.Refresh(this._refreshRoot ?? this);
            }
        }

        /// <summary>
        ///     The get enumerator.
        /// </summary>
        /// <returns>
        ///     The <see cref="IEnumerator{ T}" />.
        /// </returns>
        public IEnumerator<T> GetEnumerator()
        {
            return this._dataList.GetEnumerator();
        }

        /// <summary>
        ///     The get enumerator.
        /// </summary>
        /// <returns>
        ///     The <see cref="IEnumerator" />.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }
}
