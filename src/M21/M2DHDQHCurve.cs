/*
 * Holds a discharge–water-level curve as a list of QH points with a relation type and a reference
 * value, and moves it to and from a dfs0 file. Every setter pushes the old value onto the shared
 * undo manager before assigning. It notifies the parent and refreshes the property grid only when
 * recording is enabled and no transaction is open. Inside a transaction,
 * PushTransactionEndNotification arranges one complex-change notification for when the transaction
 * ends. Changes raised by QHList come back through FireDataContentChanged and are rewrapped before
 * going up to Parent.
 */
using System;
using System.ComponentModel;
using System.IO;
using LANNOLOR.Flooding.DataModule.Basics;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.Generic.MikeZero;
using LANNOLOR.Generic.MikeZero.DFS;
using LANNOLOR.UndoRedoManager;

namespace LANNOLOR.Flooding.DataModule.M21
{
    using UndoRedoManager = LANNOLOR.UndoRedoManager.UndoRedoManager;

    /// <summary>
    /// Data model for a discharge–water-level curve. QHType picks how points are exported: Table
    /// writes Q, any other type writes Q plus ReferenceValue.
    /// </summary>
    [TypeConverter(typeof (UneditableExpandConvertor))]
    public class M2DHDQHCurve : IM2DHDQHCurve, INotificationDelegator
    {
        /// <summary>
        /// Receives every notification this curve forwards. FireDataContentChanged calls it without
        /// checking for null, so it must be set before any notifying change.
        /// </summary>
        [Browsable(false)]
        internal INotificationDelegator Parent { get; set; }

        [DisplayName("Type")]
        [Description("Type")]
        public QHRelationType QHType
        {
            get
            {
                return _qhType;
            }
            set
            {
                if (_qhType == value)
                    return;

                // The undo entry is this setter with the old value, so undoing goes back through
                // the setter and also restores the browsability of ReferenceValue.
                UndoRedoManager.Instance().Push((item) => QHType = item, _qhType);
                _qhType = value;
                // ReferenceValue shows in the grid only for Formula. Switching from Formula to
                // Table hides it again, but its value is kept and export still adds it for every
                // type other than Table.
                _dctd.GetProperty("ReferenceValue").SetIsBrowsable(_qhType == QHRelationType.Formula);
                // When recording is disabled or a transaction is open, nothing is sent here.
                // During a transaction, OnTransactionEnd sends the notification instead, provided
                // PushTransactionEndNotification was called.
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                                           new FloodingDataChangedEventArgs(FloodingDataChangedAction.PropValueChanged, 
                                                                            _qhType,"QHType"));
                    TypeDescriptor.Refresh(_refreshRoot);
                }
            }
        }

        [Description("Reference value")]
        [Browsable(false)]
        [DisplayName("Reference value")]
        public double ReferenceValue
        {
            get
            {
                return _referenceValue;
            }
            set
            {
                // The comparison is exact, so an equal value returns before any undo entry or
                // notification is made.
                if (_referenceValue == value)
                    return;
                UndoRedoManager.Instance().Push(item => ReferenceValue = item, _referenceValue);
                _referenceValue = value;

                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                                           new FloodingDataChangedEventArgs(FloodingDataChangedAction.PropValueChanged,
                                                                            _referenceValue, "ReferenceValue"));
                    TypeDescriptor.Refresh(_refreshRoot);
                }
            }
        }

        [DynamicTypeDescriptor.PropertyStateFlags(DynamicTypeDescriptor.PropertyFlags.ExpandIEnumerable)]
        public ISimpleList<IQHValue> QHList { get; private set; }

        /// <summary>
        /// Object passed to TypeDescriptor.Refresh by the setters and also handed to QHList;
        /// OnTransactionEnd falls back to this curve when it is null.
        /// </summary>
        private readonly object _refreshRoot;
        /// <summary>
        /// Kept after construction so that the QHType setter can change whether ReferenceValue is
        /// browsable.
        /// </summary>
        private readonly DynamicTypeDescriptor.DynamicCustomTypeDescriptor _dctd;

        private QHRelationType _qhType;
        private double _referenceValue;

        public M2DHDQHCurve(INotificationDelegator parent, object refreshRoot)
        {
            Parent = parent;
            _refreshRoot = refreshRoot;
            // The list gets this curve as its parent, so its changes can reach
            // FireDataContentChanged, which recognises them by QHList being the sender.
            QHList = new QHValueList(this, refreshRoot);
            _dctd = DynamicTypeDescriptor.ProviderInstaller.Install(this);
            DynamicTypeDescriptor.CustomPropertyDescriptor cpd = _dctd.GetProperty("QHType");
            // Fills the QHType drop-down from domain strings keyed by the interface name
            // IM2DHDQHCurve.
            DomainValueStrings.PopululateDomainDropDownList(typeof(IM2DHDQHCurve).Name, cpd);
        }

        /// <summary>
        /// Needs an open transaction, since CurTransaction is dereferenced. It stores info as the
        /// transaction description, pushes itself with the same info as an undo action, and
        /// subscribes OnTransactionEnd so that one complex change replaces the per-property
        /// notifications the setters skipped.
        /// </summary>
        public void PushTransactionEndNotification(string info = "Transaction")
        {
            UndoRedoManager.Instance().Push(PushTransactionEndNotification, info);
            UndoRedoManager.Instance().CurTransaction.TransactionInfo = info;
            UndoRedoManager.Instance().CurTransaction.TransactionEnd += OnTransactionEnd;
        }

        /// <summary>
        /// Sends a PropValueComplexChange carrying the transaction info and refreshes the grid. It
        /// then unsubscribes, so it fires once per PushTransactionEndNotification call.
        /// </summary>
        void OnTransactionEnd(object sender, LANNOLOR.UndoRedoManager.Interface.UndoEventArgs<string> e)
        {
            FloodingDataChangedEventArgs args =
                new FloodingDataChangedEventArgs(FloodingDataChangedAction.PropValueComplexChange, this, e.Data);
            FireDataContentChanged(this, args);
            TypeDescriptor.Refresh(_refreshRoot ?? this);
            UndoRedoManager.Instance().CurTransaction.TransactionEnd -= OnTransactionEnd;
        }

        public void FireDataContentChanged(object sender, FloodingDataChangedEventArgs args)
        {
            // Changes from this curve go up unchanged. A change from QHList is wrapped as a
            // PropValueChanged on "QHList" that holds the list and the original args, so the
            // parent sees it as a change of this curve.
            if (ReferenceEquals(sender, this))
            {
                Parent.FireDataContentChanged(this, args);
            }
            else
            {
                FloodingDataChangedEventArgs newArgs = null;
                if(ReferenceEquals(sender, QHList))
                    newArgs = new FloodingDataChangedEventArgs(FloodingDataChangedAction.PropValueChanged, sender, "QHList", args);

                Parent.FireDataContentChanged(this, newArgs);
            }
        }

        public void CreateQHCurveDfs0(string fileName)
        {
            DfsFactory dfsFactory = new DfsFactory();
            // Builds a dfs0 layout with a non-equidistant time axis in seconds and one float item;
            // the whole header is set up before CreateFile.
            DfsBuilder dfsBuilder = DfsBuilder.Create("TemporalAxisTest", "dfs Timeseries Bridge", 10000);
            dfsBuilder.SetDataType(1);
            dfsBuilder.SetGeographicalProjection(dfsFactory.CreateProjectionUndefined());
            // A non-equidistant axis lets each point's H be written as an arbitrary step time.
            dfsBuilder.SetTemporalAxis(dfsFactory.CreateTemporalNonEqTimeAxis(eumUnit.eumUsec));
            dfsBuilder.SetItemStatisticsType(StatType.LargeStat);
            DfsDynamicItemBuilder dfsDynamicItemBuilder = dfsBuilder.CreateDynamicItemBuilder();
            dfsDynamicItemBuilder.Set(@"WaterLevel item",
                                      eumQuantity.Create(eumItem.eumIWaterLevel, eumUnit.eumUmeter),
                                      DfsSimpleType.Float);
            dfsDynamicItemBuilder.SetValueType(DataValueType.Instantaneous);
            dfsDynamicItemBuilder.SetAxis(dfsFactory.CreateAxisEqD0());
            dfsDynamicItemBuilder.SetReferenceCoordinates(0, 0, 0);
            dfsBuilder.AddDynamicItem(dfsDynamicItemBuilder.GetDynamicItemInfo());
            dfsBuilder.CreateFile(fileName);
            // The file is open from CreateFile onward, so the finally block closes it even when a
            // write throws.
            IDfsFile dfsfile = dfsBuilder.GetFile();
            try
            {
                for(int k = 0; k < QHList.Count; k++)
                {
                    // Table exports Q itself. Other types export Q offset by ReferenceValue.
                    double value = _qhType == QHRelationType.Table
                                       ? QHList[k].Q
                                       : QHList[k].Q + _referenceValue;
                    // H becomes the step time, and the value is the only item entry. For example,
                    // with a type other than Table, Q 5 and ReferenceValue 2, the step at time H
                    // holds 7.0.
                    dfsfile.WriteItemTimeStepNext(QHList[k].H, new[] {(float) value});
                }
            }
            finally
            {
                dfsfile.Close();
            }
        }

        public void CreateQHCurveTable(string fileName)
        {
            // Set through the field, so this type change makes no undo entry, sends no
            // notification and leaves ReferenceValue browsability as it was.
            _qhType = QHRelationType.Table;
            // Opened before the try, so a failed open leaves undo recording untouched.
            IDfsFile file = DfsFileFactory.DfsGenericOpen(fileName);
            IDfsFileInfo fileInfo = file.FileInfo;
            int steps = fileInfo.TimeAxis.NumberOfTimeSteps;
            // Recording is disabled so clearing the list and adding the points create no undo
            // entries and no per-point notifications. It is enabled again and the file closed
            // even when a read throws.
            UndoRedoManager.Instance().BeginDisableUndoRecord();
            try
            {
                QHList.Clear();
                for(int timeStep = 0; timeStep < steps; timeStep++)
                {
                    // Reads item 1 at each step as float data, the layout CreateQHCurveDfs0
                    // writes, so the step time becomes H and the first value becomes Q. The offset
                    // is not removed, so a point exported as Q 5 with ReferenceValue 2 comes back
                    // with Q 7.
                    IDfsItemData<float> data = (IDfsItemData<float>)file.ReadItemTimeStep(1, timeStep);
                    var qhi = QHList.AddNew();
                    qhi.H = data.Time;
                    qhi.Q = data.Data[0];
                }
            }
            finally
            {
                UndoRedoManager.Instance().EndDisableUndoRecord();
                file.Close();
            }
        }
    }
}
