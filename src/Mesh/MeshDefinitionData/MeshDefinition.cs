/*
 * Groups the arc points, arcs, polygon identifiers and triangulation parameters of a mesh
 * definition and exposes one change event. The arcs, identifiers and parameters are built with
 * this instance. FireDataContentChanged passes any sender and args on to subscribers of
 * MeshDefinitionChanged.
 */
using System;
using System.ComponentModel;
using LANNOLOR.Flooding.Interface.DataModule;

namespace LANNOLOR.Flooding.DataModule.Mesh.MeshDefinitionData
{
    public class MeshDefinition : IMeshDefinition, INotificationDelegator
    {
        [Browsable(false)]
        public IArcPointList ArcPoints { get; set; }

        [Browsable(false)]
        public IArcList Arcs { get; set; }

        [Browsable(false)]
        public IPolygonIdentifierList PolygonIdentifiers { get; set; }

        [Browsable(false)]
        public ITriangulationParams TriangulationParems { get; set; }

        public event EventHandler<FloodingDataChangedEventArgs> MeshDefinitionChanged;

        public MeshDefinition()
        {
            ArcPoints = new ArcPointList();
            // Arcs share the ArcPoints list set here; assigning ArcPoints later does not update
            // Arcs.ArcPointList.
            Arcs = new ArcList(this) { ArcPointList = ArcPoints };
            PolygonIdentifiers = new PolygonIdentifierList(this);
            TriangulationParems = new TriangulationParams(this);
        }

        public void FireDataContentChanged(object sender, FloodingDataChangedEventArgs args)
        {
            // The local copy keeps a handler removed after the null check from causing a null
            // call.
            var tmp = MeshDefinitionChanged;
            tmp?.Invoke(sender, args);
        }
    }
}
