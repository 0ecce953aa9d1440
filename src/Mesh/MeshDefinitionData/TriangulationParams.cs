/*
 * Holds the triangulation settings of a mesh definition: a maximum element area, a minimum angle
 * in degrees, a maximum node count, a default flag and a command-line string. Each numeric setter
 * ignores an unchanged value, pushes the old value onto the shared undo/redo manager, stores the
 * new value and reports the change through the parent notifier only when undo recording is on and
 * no transaction is open. Save writes all five values into a TRIANGULATION_OPTIONS section of a
 * PFS file, and Load reads them back, passing each current value as the default.
 */
using System;
using System.ComponentModel;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.PFS;
using LANNOLOR.UndoRedoManager;

namespace LANNOLOR.Flooding.DataModule.Mesh.MeshDefinitionData
{
    public class TriangulationParams : ITriangulationParams
    {
        #region field

        /// <summary>
        /// Backing fields for the three undoable settings; the constructor writes them directly, so
        /// the starting values create no undo entries and no change events.
        /// </summary>
        double _maximumElemArea;
        double _minimumAngle;
        int _maxNumNodes;

        /// <summary>
        /// May be null, in which case FireDataContentChanged does nothing; hidden from property
        /// grids like the other non-user settings.
        /// </summary>
        [Browsable(false)]
        private INotificationDelegator Parent { get; set; }

        #endregion

        #region property
        
        /// <summary>
        /// Plain auto-property: changes to it are neither undoable nor reported, and only the
        /// constructor and Load set it here.
        /// </summary>
        [Browsable(false)]
        public bool Default { get; set; }

        [DisplayName("Max element area")]
        [Description("Max element area")]
        public Double MaximumElemArea
        {
            get { return _maximumElemArea; }
            set
            {
                // Exact double comparison, so assigning the same value leaves the undo stack and
                // listeners untouched.
                if (_maximumElemArea == value)
                    return;
                // The old value is captured before assignment, and the lambda assigns through this
                // property, so replaying the entry runs this setter again with the previous value.
                UndoRedoManager.UndoRedoManager.Instance().Push(item => MaximumElemArea = item, _maximumElemArea);
                _maximumElemArea = value;
                // Inside an open transaction, or while undo recording is disabled, the value still
                // changes but no event is raised from here.
                if (UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord == false && UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.Changed, _maximumElemArea, "MaximumElemArea"));
                }
            }
        }

        /// <summary>
        /// Independent of the numeric properties: setting them does not rewrite this string, and
        /// changes to it are neither undoable nor reported.
        /// </summary>
        [Browsable(false)]
        public string CommandLine { get; set; }

        [DisplayName("Min angle (in degree)")]
        [Description("Min angle (in degree)")]
        public Double MinimumAngle
        {
            get { return _minimumAngle; }
            set
            {
                if (_minimumAngle == value)
                    return;
                // Same pattern as MaximumElemArea: old value pushed first, then stored, then
                // reported under the name "MinimumAngle".
                UndoRedoManager.UndoRedoManager.Instance().Push(item => MinimumAngle = item, _minimumAngle);
                _minimumAngle = value;
                if (UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord == false && UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.Changed, _minimumAngle, "MinimumAngle"));
                }
            }
        }

        [Description("Max mesh node count")]
        [DisplayName("Max mesh node count")]
        public int MaxNumNodes
        {
            get { return _maxNumNodes; }
            set
            {
                if (_maxNumNodes == value)
                    return;
                // Same pattern again; note that Save and Load keep this value under the keyword
                // Max_Num_Elements.
                UndoRedoManager.UndoRedoManager.Instance().Push(item => MaxNumNodes = item, _maxNumNodes);
                _maxNumNodes = value;
                if (UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord == false && UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.Changed, _maxNumNodes, "MaxNumNodes"));
                }
            }
        }
        #endregion

        /// <summary>
        /// Defaults are area 100.0, angle 26.0 and 10000 nodes, with Default set to true.
        /// </summary>
        public TriangulationParams(INotificationDelegator parent)
        {
            Parent = parent;

            Default = true;

            CommandLine = "pzAenq26a100";
            _maximumElemArea = 100.0;
            _minimumAngle = 26.0;
            _maxNumNodes = 10000;
        }



        /// <summary>
        /// Forwards to the parent with this object as the sender.
        /// </summary>
        private void FireDataContentChanged(FloodingDataChangedEventArgs args)
        {
            if (Parent == null)
                return;
            Parent.FireDataContentChanged(this, args);
        }

        #region Pfs
        /// <summary>
        /// Writes one section and closes it; the keyword names here must match the ones Load looks
        /// up, including Max_Num_Elements for MaxNumNodes.
        /// </summary>
        public void Save(IntPtr hFile)
        {
            PFSDllWrapper.pfsAddSection(hFile, "TRIANGULATION_OPTIONS");

            PFSDllWrapper.pfsAddKeyword(hFile, "DefaultIsSet", Default);
            PFSDllWrapper.pfsAddKeyword(hFile, "Maximum_Area", MaximumElemArea);
            PFSDllWrapper.pfsAddKeyword(hFile, "Minimum_Angle", MinimumAngle);
            PFSDllWrapper.pfsAddKeyword(hFile, "Max_Num_Elements", MaxNumNodes);
            PFSDllWrapper.pfsAddKeyword(hFile, "Command_Line", CommandLine);

            PFSDllWrapper.pfsEndSection(hFile);
        }

        /// <summary>
        /// Only the first TRIANGULATION_OPTIONS section is read; if none exists, every setting
        /// keeps its current value.
        /// </summary>
        public void Load(IntPtr hTarget)
        {
            IntPtr hSection = PFSDllWrapper.pfsSectionByNameNum(hTarget, "TRIANGULATION_OPTIONS", 1);
            if (hSection != IntPtr.Zero)
            {
                Default = PFSDllWrapper.pfsGetKeywordParam<bool>(hSection, "DefaultIsSet", 1, 1, Default);
                // These assignments go through the property setters, so a load that changes a
                // value pushes undo entries and may raise change events like a user edit.
                MaximumElemArea = PFSDllWrapper.pfsGetKeywordParam<double>(hSection, "Maximum_Area", 1, 1, MaximumElemArea);
                MinimumAngle = PFSDllWrapper.pfsGetKeywordParam<double>(hSection, "Minimum_Angle", 1, 1, MinimumAngle);
                MaxNumNodes = PFSDllWrapper.pfsGetKeywordParam<int>(hSection, "Max_Num_Elements", 1, 1, MaxNumNodes);
                CommandLine = PFSDllWrapper.pfsGetKeywordParam<string>(hSection, "Command_Line", 1, 1, CommandLine);
            }
        }
        #endregion

    }

}
