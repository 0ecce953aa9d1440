namespace LANNOLOR.Flooding.DataModule.Basics
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    using LANNOLOR.Flooding.Interface.DataModule;
    using LANNOLOR.UndoRedoManager.Interface;

    using UMan = LANNOLOR.UndoRedoManager.UndoRedoManager;

    /// <summary>
    ///  The simple list.
    /// </summary>
    /// <typeparam name="T">
    /// </typeparam>
    public abstract class SimpleList<T> : ISimpleList<T>
        where T : IHasId
    {
        #region Fields

        /// <summary>
        /// The refresh root.
        /// </summary>
        protected readonly object RefreshRoot;

        /// <summary>
        ///     The innerList
        /// </summary>
        protected readonly List<T> DataList;

        /// <summary>
        /// The _next item count.
        /// </summary>
        private int _nextItemCount;

        #endregion

        #region Events

        /// <summary>
        /// </summary>
        public event EventHandler<FloodingDataChangedEventArgs> ListDataChanged;

        #endregion

        #region Properties

        /// <summary>
        /// </summary>
        protected INotificationDelegator Parent { get; set; }

        /// <summary>
        /// Gets the validation errors.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> ValidationErrors
        {
            // Builds a fresh map on every read, keyed by item id, holding only the first error
            // group of each item that currently has errors.
            get
            {
                Dictionary<string, Dictionary<string, string>> result = new Dictionary<string, Dictionary<string, string>>();

                foreach (T item in this)
                {
                    IValidatable validatable = item as IValidatable;
                    if (validatable == null)
                    {
                        continue;
                    }

                    // An item without errors is dropped from the result; since the map starts
                    // empty, this only matters if two items share one id.
                    if (validatable.ValidationErrors.Count == 0)
                    {
                        result.Remove(item.Id);
                    }
                    else
                    {
                        // Only the first entry of the item's own error dictionary is kept, so
                        // further error groups of the same item are not reported here.
                        result[item.Id] = validatable.ValidationErrors.First().Value;
                    }
                }

                return result;
            }
        }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     The simple list.
        /// </summary>
        /// <param name="parent">
        ///     The parent.
        /// </param>
        /// <param name="refreshRoot">
        ///     The refresh Root.
        /// </param>
        protected SimpleList(INotificationDelegator parent, object refreshRoot)
        {
            // A null parent makes this list the top of the notification chain, so changes are
            // raised through ListDataChanged instead of being forwarded.
            this.Parent = parent;
            this.RefreshRoot = refreshRoot;

            this.DataList = new List<T>();
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     create new item.
        /// </summary>
        /// <param name="id">
        ///     The id.
        /// </param>
        /// <returns>
        ///     The <see cref="T" />.
        /// </returns>
        public abstract T CreateItemObj(string id = null);

        /// <summary>
        /// Pushes the transaction end notification.
        /// </summary>
        /// <param name="info">The information.</param>
        public void PushTransactionEndNotification(string info = "Transaction")
        {
            // Registers this method with the undo manager, so undoing or redoing the transaction
            // schedules a new end notification as well.
            UMan.Instance().Push<string>(this.PushTransactionEndNotification, info);
            UMan.Instance().CurTransaction.TransactionInfo = info;
            // The handler removes itself once it has run, so each call gives exactly one
            // TransactionEnd notification.
            UMan.Instance().CurTransaction.TransactionEnd += this.OnTransactionEnd;
        }

        /// <summary>
        /// Notifies listeners at the end of the current transaction.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnTransactionEnd(object sender, UndoEventArgs<string> e)
        {
            // The transaction info text is passed on as the changed data, so listeners can tell
            // which transaction finished.
            FloodingDataChangedEventArgs args = new FloodingDataChangedEventArgs(FloodingDataChangedAction.TransactionEnd, this, e.Data, null);
            this.FireDataContentChanged(this, args);
            UMan.Instance().CurTransaction.TransactionEnd -= this.OnTransactionEnd;
        }

        /// <summary>
        /// </summary>
        /// <param name="sender">
        /// </param>
        /// <param name="args">
        /// </param>
        public void FireDataContentChanged(object sender, FloodingDataChangedEventArgs args)
        {
            // Without a parent the list is the root and raises its own event; with a parent every
            // change is validated and then handed upward.
            if (this.Parent == null)
            {
                EventHandler<FloodingDataChangedEventArgs> eventDelegate = this.ListDataChanged;
                if (eventDelegate != null)
                {
                    // Changes raised by the list itself go out unchanged; changes from an item are
                    // wrapped as Changed, carrying the item's id and the original arguments as the
                    // inner change.
                    if (ReferenceEquals(sender, this))
                    {
                        this.UpdateValidations(args);
                        eventDelegate(this, args);
                    }
                    else
                    {
                        // The sender must implement IHasId here, or the cast throws.
                        FloodingDataChangedEventArgs alteredArgs = new FloodingDataChangedEventArgs(FloodingDataChangedAction.Changed, sender, ((IHasId)sender).Id, args);
                        eventDelegate(this, alteredArgs);
                    }
                }
            }
            else
            {
                // The whole list is validated before every change is forwarded to the parent,
                // whatever kind of change it is.
                this.ValidateData();
                if (ReferenceEquals(sender, this))
                {
                    this.Parent.FireDataContentChanged(this, args);
                }
                else
                {
                    FloodingDataChangedEventArgs alteredArgs = new FloodingDataChangedEventArgs(FloodingDataChangedAction.Changed, sender, ((IHasId)sender).Id, args);
                    this.Parent.FireDataContentChanged(this, alteredArgs);
                }
            }
        }

        /// <summary>
        /// Updates the validations after a change.
        /// </summary>
        /// <param name="args">The change arguments.</param>
        private void UpdateValidations(FloodingDataChangedEventArgs args)
        {
            // At the root only an added item is validated on its own; after a transaction the
            // whole list is validated, because batched changes raise no single Add or Remove.
            switch (args.Action)
            {
                case FloodingDataChangedAction.Add:
                    IValidatable validatable = args.AffectedInstanceInfo.Instance as IValidatable;
                    if (validatable != null)
                    {
                        validatable.ValidateData();
                    }

                    break;
                case FloodingDataChangedAction.TransactionEnd:
                    this.ValidateData();
                    break;
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="prefix">
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        internal string CreateUniqueName(string prefix)
        {
            // The counter only moves forward and is not reset when items are removed. With
            // Coupling_0 and Coupling_1 present and the counter at 0, this returns Coupling_2 and
            // leaves the counter at 2.
            string result = prefix + this._nextItemCount;
            while (!this.IsUniqueName(result))
            {
                this._nextItemCount++;
                result = prefix + this._nextItemCount;
            }

            return result;
        }

        /// <summary>
        /// </summary>
        /// <param name="name">
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool IsUniqueName(string name)
        {
            // Items that do not implement IHasName never count as a clash, and the comparison is
            // case-sensitive.
            return this.DataList.Select(data => data as IHasName).All(namedItem => namedItem == null || namedItem.Name != name);
        }

        /// <summary>
        ///     The add new.
        /// </summary>
        /// <returns>
        ///     The <see cref="T" />.
        /// </returns>
        public T AddNew()
        {
            T item = this.CreateItemObj();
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
            // The inverse action goes on the undo stack before the list is changed, so undoing
            // removes the same instance again.
            UMan.Instance().Push(it => this.Remove(it), item);
            this.DataList.Add(item);

            // Notifications and the property grid refresh are skipped while recording is disabled
            // or a transaction is open; inside a transaction the caller relies on
            // PushTransactionEndNotification instead.
            if (!UMan.Instance().IsDisableUndoRecord && UMan.Instance().CurTransaction == null)
            {
                this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Add, item, null));
                TypeDescriptor.Refresh(this.RefreshRoot ?? this);
            }
        }

        /// <summary>
        /// Removes the specified instance.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>
        /// The <see cref="bool" />.
        /// </returns>
        public bool Remove(string id)
        {
            // Throws when no item has this id, instead of returning false.
            T removeItem = this.DataList.First(item => item.Id == id);
            return this.Remove(removeItem);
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
            // Undo adds the instance back at the end of the list, not at its old position; it is
            // recorded only when the item was removed.
            bool result = this.DataList.Remove(item);
            if (result)
            {
                UMan.Instance().Push(this.Add, item);
            }

            if (!UMan.Instance().IsDisableUndoRecord && UMan.Instance().CurTransaction == null)
            {
                this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Remove, item, null));
                TypeDescriptor.Refresh(this.RefreshRoot ?? this);
            }

            return result;
        }

        /// <summary>
        ///     The move up.
        /// </summary>
        /// <param name="index">
        ///     The index.
        /// </param>
        public void MoveUp(int index)
        {
            // Index 0 is ignored. Undo moves the item down again from its new position.
            if (index > 0)
            {
                UMan.Instance().Push(i => this.MoveDown(i), index - 1);
                T item = this.DataList[index];
                this.DataList.RemoveAt(index);
                this.DataList.Insert(index - 1, item);

                if (!UMan.Instance().IsDisableUndoRecord && UMan.Instance().CurTransaction == null)
                {
                    // The index sent is the position before the move; the item now sits at index -
                    // 1.
                    this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.MoveUp, index, null));
                }
            }
        }

        /// <summary>
        ///     The move down.
        /// </summary>
        /// <param name="index">
        ///     The index.
        /// </param>
        public void MoveDown(int index)
        {
            // The last index is ignored, and a negative index makes the indexer throw.
            if (index < this.DataList.Count - 1)
            {
                UMan.Instance().Push(i => this.MoveUp(i), index + 1);
                T item = this.DataList[index];
                this.DataList.RemoveAt(index);
                this.DataList.Insert(index + 1, item);

                if (!UMan.Instance().IsDisableUndoRecord && UMan.Instance().CurTransaction == null)
                {
                    this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.MoveDown, index, null));
                }
            }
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
                return this.DataList[index];
            }

            // Replaces the item directly, with no undo entry and no change notification.
            set
            {
                this.DataList[index] = value;
            }
        }

        /// <summary>
        ///     The this.
        /// </summary>
        /// <param name="id">
        ///     The index.
        /// </param>
        /// <returns>
        ///     The <see cref="T" />.
        /// </returns>
        public T this[string id]
        {
            get
            {
                // ReSharper disable once ConvertClosureToMethodGroup
                return this.DataList.First(location2D => location2D.Id == id);
            }
        }

        /// <summary>
        ///     The get index of.
        /// </summary>
        /// <param name="id">
        ///     The job name.
        /// </param>
        /// <returns>
        ///     The <see cref="int" />.
        /// </returns>
        public int GetIndexOf(string id)
        {
            // Returns -1 when no item has this id.
            return this.DataList.FindIndex(item => item.Id == id);
        }

        /// <summary>
        /// Gets the indices of.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <returns>
        /// The <see cref="List{int}" />.
        /// </returns>
        public List<int> GetIndicesOf(List<string> list)
        {
            // Ids that are not found are skipped, so the result can be shorter than the input and
            // its positions need not line up with it.
            var result = new List<int>(list.Count);

            // ReSharper disable once ForCanBeConvertedToForeach
            // ReSharper disable once LoopCanBeConvertedToQuery
            for (int i = 0; i < list.Count; i++)
            {
                int index = this.DataList.FindIndex(item => item.Id == list[i]);
                if (index >= 0)
                {
                    result.Add(index);
                }
            }

            return result;
        }

        /// <summary>
        ///     The count.
        /// </summary>
        public int Count
        {
            get
            {
                return this.DataList.Count;
            }
        }

        /// <summary>
        /// Checks whether the list contains a object with the specific name or id
        /// </summary>
        /// <param name="id">
        /// The item to locate in the list
        /// </param>
        /// <returns>
        /// True if the list contains the specified item
        /// </returns>
        public bool Contains(string id)
        {
            return this.DataList.Exists(item => item.Id == id);
        }

        /// <summary>
        ///     The assign.
        /// </summary>
        /// <param name="items">
        ///     The items.
        /// </param>
        public void Assign(IList<T> items)
        {
            // A copy of the current contents is taken before clearing, so undoing Assign restores
            // the previous contents and order.
            List<T> innerItemList = new List<T>(this.DataList);
            UMan.Instance().Push(this.Assign, innerItemList);

            this.DataList.Clear();
            // A null argument just empties the list.
            if (items != null)
            {
                this.DataList.AddRange(items);
            }

            if (!UMan.Instance().IsDisableUndoRecord && UMan.Instance().CurTransaction == null)
            {
                this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.ModificationOfEntireInstance, null, null));
                TypeDescriptor.Refresh(this.RefreshRoot ?? this);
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
            return new List<T>(this.DataList);
        }

        /// <summary>
        ///     Clears all data of this group
        /// </summary>
        public void Clear()
        {
            List<T> innerItemList = new List<T>(this.DataList);
            // Undo goes through Restore, whose own undo entry clears the list again, so redo keeps
            // working.
            UMan.Instance().Push(this.Restore, innerItemList);

            this.DataList.Clear();
            if (!UMan.Instance().IsDisableUndoRecord && UMan.Instance().CurTransaction == null)
            {
                this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.ModificationOfEntireInstance, null, null));
                TypeDescriptor.Refresh(this.RefreshRoot ?? this);
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="items">
        /// </param>
        public void Restore(List<T> items)
        {
            // The undo entry for Restore is a plain Clear; the argument passed to it is not used.
            UMan.Instance().Push<SimpleList<T>>(
                item =>
                    {
                        this.Clear();
                        return;
                    }, 
                this);
            this.DataList.Clear();
            this.DataList.AddRange(items);

            if (!UMan.Instance().IsDisableUndoRecord && UMan.Instance().CurTransaction == null)
            {
                this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.ModificationOfEntireInstance, null, null));
                TypeDescriptor.Refresh(this.RefreshRoot ?? this);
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
            return this.DataList.GetEnumerator();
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

        /// <summary>
        /// Validates the data.
        /// </summary>
        /// <returns>
        /// True or False.
        /// </returns>
        public virtual bool ValidateData()
        {
            bool result = true;
            // Every item is validated even after the first failure, so all items update their own
            // error state.
            foreach (T item in this)
            {
                IValidatable validatable = item as IValidatable;
                if (validatable == null)
                {
                    continue;
                }

                if (validatable.ValidateData())
                {
                    result = false;
                }
            }

            return result;
        }

        #endregion
    }
}
