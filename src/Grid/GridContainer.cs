/*
 * Holds a grid definition and its topography data, both created lazily, and discards the
 * topography whenever the definition reports a change.
 */
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.UndoRedoManager;

namespace LANNOLOR.Flooding.DataModule.Grid
{
  public class GridContainer : IGridContainer
  {
    private IGridDefinition _gridDefinition;
    private IGridTopoData _gridTopoData;

    public IGridDefinition GridDefinition
    {
      get
      {
        if (_gridDefinition == null)
        {
          _gridDefinition = new GridDefinitioin();
          _gridDefinition.GridDefinitionChanged += GridDefinitionChanged;
        }
        return _gridDefinition;
      }
    }

    public IGridTopoData GridTopoData
    {
      get { return _gridTopoData ?? (_gridTopoData = new GridTopoData()); }
      set { _gridTopoData = value; }
    }

    private void GridDefinitionChanged(object sender, FloodingDataChangedEventArgs args)
    {
      // Clearing the field makes the next GridTopoData read build a fresh instance instead of
      // returning data for the old grid.
      _gridTopoData = null;
    }
  }
}
