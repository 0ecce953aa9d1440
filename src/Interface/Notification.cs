using System;
using System.Collections.Generic;

namespace LANNOLOR.Flooding.Interface.DataModule
{
    /// <summary>
    /// The kind of change that a FloodingDataChangedEventArgs reports.
    /// </summary>
    public enum FloodingDataChangedAction
    {
        Add,
        Remove,
        Change,
        Changed,
        Edit,
        EditItem,
        Set,
        Update,
        Updated,
        BatchUpdate,
        Refresh,
        Transaction,
        TransactionEnd,
        ItemChanged,
        SubItemChanged,
        ChildItemChanged,
        InstanceMemberSet,
        ArgInfoChange,
        ChangeInComplexData,
        ModificationOfEntireInstance,
        MoveUp,
        MoveDown,
        PropValueChanged,
        PropValueComplexChange,
        ValueAdded,
        ValueChange,
        ValueChanged,
        ValuesChanged,
        ValueCleared,
        ValueRemoved,
        MeshArcAdded,
        MeshArcRemoved,
        MeshArcUpdated,
        MeshArcListCleared
    }

    /// <summary>
    /// The object that a change notice is about.
    /// </summary>
    public class AffectedInstanceInfo
    {
        public AffectedInstanceInfo(object instance)
        {
            Instance = instance;
        }

        public object Instance { get; private set; }
    }

    /// <summary>
    /// A change notice. A notice passed up from a child carries the child's notice as InnerArgs.
    /// </summary>
    public class FloodingDataChangedEventArgs : EventArgs
    {
        public FloodingDataChangedEventArgs(FloodingDataChangedAction action, object instance, string propertyName = null, FloodingDataChangedEventArgs innerArgs = null)
        {
            Action = action;
            AffectedInstanceInfo = new AffectedInstanceInfo(instance);
            PropertyName = propertyName;
            InnerArgs = innerArgs;
        }

        public FloodingDataChangedAction Action { get; private set; }

        public AffectedInstanceInfo AffectedInstanceInfo { get; private set; }

        public string PropertyName { get; private set; }

        public FloodingDataChangedEventArgs InnerArgs { get; private set; }
    }

    /// <summary>
    /// Passes change notices up to the parent.
    /// </summary>
    public interface INotificationDelegator
    {
        void FireDataContentChanged(object sender, FloodingDataChangedEventArgs args);
    }

    public interface IHasId
    {
        string Id { get; }
    }

    public interface IHasName
    {
        string Name { get; set; }
    }

    /// <summary>
    /// An item's ValidateData returns true when it found errors, a list's when none of its items
    /// has any; ValidationErrors maps an item id to its errors by property.
    /// </summary>
    public interface IValidatable
    {
        Dictionary<string, Dictionary<string, string>> ValidationErrors { get; }

        bool ValidateData();
    }

    public interface ISimpleList<T> : IEnumerable<T>, INotificationDelegator, IValidatable
    {
        event EventHandler<FloodingDataChangedEventArgs> ListDataChanged;

        void PushTransactionEndNotification(string info = "Transaction");

        T CreateItemObj(string id = null);
        bool IsUniqueName(string name);
        T AddNew();
        void Add(T item);
        bool Remove(string id);
        bool Remove(T item);
        void MoveUp(int index);
        void MoveDown(int index);
        T this[int index] { get; set; }
        T this[string id] { get; }
        int GetIndexOf(string id);
        List<int> GetIndicesOf(List<string> list);
        int Count { get; }
        bool Contains(string id);
        void Assign(IList<T> items);
        IList<T> ToList();
        void Clear();
        void Restore(List<T> items);
    }

    public interface ISimpleValueList<T> : IEnumerable<T>, INotificationDelegator
    {
        T AddNew();
        void Add(T item);
        bool Remove(T item);
        T this[int index] { get; set; }
        int Count { get; }
        bool Contains(T item);
        void Assign(IList<T> items);
        IList<T> ToList();
        void Clear();
        void Restore(List<T> items);
    }

    /// <summary>
    /// The default ends of a new M21 boundary, which a BoundaryDefaultLocation handler may change.
    /// </summary>
    public class M21BoundaryDefaultFromToEventArgs : EventArgs
    {
        public M21BoundaryDefaultFromToEventArgs(double fromX, double fromY, double toX, double toY)
        {
            FromX = fromX;
            FromY = fromY;
            ToX = toX;
            ToY = toY;
        }

        public double FromX { get; set; }
        public double FromY { get; set; }
        public double ToX { get; set; }
        public double ToY { get; set; }
    }
}
