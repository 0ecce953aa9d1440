/*
 * Declares the containers of one flood setup and of its model couplings, with change events and a
 * shared undo manager.
 */
using System;
using System.Collections.Generic;
using LANNOLOR.UndoRedoManager.Interface;

namespace LANNOLOR.Flooding.Interface.DataModule
{
    /// <summary>
    /// One flood setup with its parts.
    /// </summary>
    public interface IFloodingDataContainer
    {
        event EventHandler<FloodingDataChangedEventArgs> Domain2DTypeChanged;

        /// <summary>
        /// Returns the same SortedList shape that DomainValueStrings keeps per domain id, with
        /// texts keyed by int.
        /// </summary>
        SortedList<int, String> GetDomainValueStrings(string domainId);
        IUndoRedoManager UndoManager { get; }
        int Domain2DType { get; set; }
        IGridContainer GridContainer { get; }
        IMdfContainer MdfContainer { get; }
        IM21ParamsContainer M21Container { get; }
        IM21FMParamsContainer M21FMContainer { get; }
        ICouplingsDataContainer CouplingsContainer { get; }
    }

    public interface ICouplingsDataContainer
    {
        event EventHandler<FloodingDataChangedEventArgs> ModelSetupFilePathChanged;

        string M2DModuleFilePath { get; set; }
        string MRiverModuleFilePath { get; set; }
        string MUrbanModuleFilePath { get; set; }
        ISimpleList<ICoupling> Couplings { get; }
        void FireDomainFilePathChanged(FloodingDataChangedEventArgs args);
    }

    public interface ICoupling : IHasId, IHasName, INotificationDelegator
    {
        /// <summary>
        /// CouplingType, Connection2D and LocationType are plain int codes, not enums.
        /// </summary>
        int CouplingType { get; set; }
        int Connection2D { get; set; }
        int LocationType { get; set; }
        ISimpleList<ILocation2D> LocationList { get; }
        ILateralLinkage Lateral { get; }
    }

    /// <summary>
    /// Declares no members, so any type can implement it.
    /// </summary>
    public interface ILateralLinkage
    {
    }
}
