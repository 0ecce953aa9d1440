/*
 * Holds the flooding model's data: a 2D domain type with undo support and a change event, and
 * sub-containers for grid, mdf, M21, M21FM and couplings data that are built on first access.
 * ValidateData combines checks of the M21 and M21FM boundaries and result lists into one flag.
 */
using System;
using System.Collections.Generic;
using LANNOLOR.Flooding.DataModule.Grid;
using LANNOLOR.Flooding.DataModule.M21;
using LANNOLOR.Flooding.DataModule.M21FM;
using LANNOLOR.Flooding.DataModule.Mesh;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.UndoRedoManager;
using LANNOLOR.UndoRedoManager.Interface;

namespace LANNOLOR.Flooding.DataModule
{
  public class FloodingDataContainer : IFloodingDataContainer, IValidatable
  {
    private IGridContainer _gridContainer;
    private IMdfContainer _mdfContainer;
    private IM21ParamsContainer _m21Container;
    private IM21FMParamsContainer _m21FmContainer;
    private ICouplingsDataContainer _couplingsContainer;

    public FloodingDataContainer()
    {
      // The domain type is 1 until it is set through the property.
      _domain2DType = 1;
    }

    private int _domain2DType;

    public event EventHandler<FloodingDataChangedEventArgs> Domain2DTypeChanged;

    public Dictionary<string, Dictionary<string, string>> ValidationErrors { get; private set; }

    public SortedList<int, String> GetDomainValueStrings(string domainId)
    {
      // An unknown domain id returns null rather than throwing.
      if (!Basics.DomainValueStrings.PropertyValueStrings.ContainsKey(domainId))
        return null;
      return Basics.DomainValueStrings.PropertyValueStrings[domainId];
    }

    public IUndoRedoManager UndoManager
    {
      get { return UndoRedoManager.UndoRedoManager.Instance(); }
    }

    public int Domain2DType
    {
      get { return _domain2DType; }
      set
      {
        if (_domain2DType == value)
          return;
        // push the undo record
        UndoRedoManager.UndoRedoManager.Instance().Push<int>(item => Domain2DType = item, _domain2DType, "");

        _domain2DType = value;
        // The event fires only when undo recording is enabled and no transaction is open.
        if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord
            && UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
          // if in undo/redo operation, do not fire changed event;
          FireDomain2DTypeChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.ItemChanged, _domain2DType, "Domain2DType", null));
      }

    }

    public IGridContainer GridContainer
    {
      // Each container getter creates its instance on first access and then returns that same
      // object.
      get { return _gridContainer ?? (_gridContainer = new GridContainer()); }
    }

    public IMdfContainer MdfContainer
    {
      get { return _mdfContainer ?? (_mdfContainer = new MdfContainer()); }
    }

    public IM21ParamsContainer M21Container
    {
      get { return _m21Container ?? (_m21Container = new M21ParamsContainer()); }
    }

    public IM21FMParamsContainer M21FMContainer
    {
      get { return _m21FmContainer ?? (_m21FmContainer = new M21FMParamsContainer()); }
    }

    public ICouplingsDataContainer CouplingsContainer
    {
      get { return _couplingsContainer ?? (_couplingsContainer = new Couplings.CouplingsDataContainer()); }
    }

    public void FireDomain2DTypeChanged(object sender, FloodingDataChangedEventArgs args)
    {
      // Copying the delegate to a local keeps a handler removed between the null check and the
      // call from causing a null invocation.
      EventHandler<FloodingDataChangedEventArgs> handler = Domain2DTypeChanged;
      if (handler != null) handler(sender, args);
    }

    public bool ValidateData()
    {
      var isValid = true;
      // Reads the fields, not the properties, so a container never accessed is skipped instead of
      // being created just to validate.
      if (_m21Container != null)
      {
        // ValidateData runs before && isValid, so every list is still checked after a failure;
        // invalid boundaries still let both result lists validate.
        isValid = _m21Container.Boundaries.ValidateData() && isValid; ;

        isValid = _m21Container.ResultSpec.Result2DMapList.ValidateData() && isValid;

        isValid = _m21Container.ResultSpec.Result2DTimeSeriesList.ValidateData() && isValid;
      }

      if (_m21FmContainer != null)
      {
        isValid = _m21FmContainer.Boundaries.ValidateData() && isValid; ;

        isValid = _m21FmContainer.ResultSpec.Result2DMapList.ValidateData() && isValid;

        isValid = _m21FmContainer.ResultSpec.Result2DTimeSeriesList.ValidateData() && isValid;
      }

      return isValid;
    }


  }
}
