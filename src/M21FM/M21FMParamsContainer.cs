/*
 * Holds a model's mesh file path, boundary list and result specification, creating the last two
 * once in the constructor. Changing the mesh path records the old value for undo. It raises
 * DomainFilePathChanged only when undo recording is on and no transaction is open.
 */
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.UndoRedoManager;

namespace LANNOLOR.Flooding.DataModule.M21FM
{
    public class M21FMParamsContainer : IM21FMParamsContainer
    {
        private string _meshFilePath;

        public string MeshFilePath
        {
            get { return _meshFilePath; }
            set
            {
                // Skipping equal values keeps no-op assignments out of the undo history.
                if (_meshFilePath == value)
                {
                    return;
                }
                // Undo restores the old path through this setter, which pushes the current path in
                // turn, so redo works too.
                UndoRedoManager.UndoRedoManager.Instance().Push(n => MeshFilePath = n, _meshFilePath, "");
                _meshFilePath = value;
                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    // The event carries the new path and the property name.
                    FireDomainFilePathChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.ValueChange,
                        _meshFilePath, "MeshFilePath"));
                }
            }
        }

        public IM21FMBoundaryList Boundaries { get; private set; }

        public IM21FMResultSpec ResultSpec { get; private set; }

        public event System.EventHandler<FloodingDataChangedEventArgs> DomainFilePathChanged;

        public M21FMParamsContainer()
        {
            ResultSpec = new M21FMResultSpec();
            Boundaries = new M21FMBoundaryList();
        }

        public void FireDomainFilePathChanged(FloodingDataChangedEventArgs args)
        {
            if (DomainFilePathChanged != null)
            {
                DomainFilePathChanged(this, args);
            }
        }
    }
}
