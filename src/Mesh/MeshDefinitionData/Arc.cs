using System;
using System.Collections.Generic;
using System.ComponentModel;
using LANNOLOR.Flooding.Interface.DataModule;

namespace LANNOLOR.Flooding.DataModule.Mesh.MeshDefinitionData
{
  /// <summary>
  /// Arc
  /// </summary>
  public class Arc : IArc, IHasId
  {
    #region Variables

    /// <summary>
    /// Hidden from property grids; only Id-like data and the boundary code and end nodes are shown
    /// for editing.
    /// </summary>
    [Browsable(false)]
    protected ArcType m_ArcType;

    #endregion

    #region Propertyies

    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    /// <value>
    /// The identifier.
    /// </value>
    [Browsable(false)]
    public string Id { get; set; }

    /// <summary>
    /// Gets or sets the first.
    /// </summary>
    /// <value>
    /// The first.
    /// </value>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [DisplayName("Start node")]
    [Description("Start node")]
    public IArcPoint First { get; set; }

    /// <summary>
    /// Gets or sets the last.
    /// </summary>
    /// <value>
    /// The last.
    /// </value>
    [DisplayName("End node")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [Description("End node")]
    public IArcPoint Last { get; set; }

    /// <summary>
    /// Gets the verticies.
    /// </summary>
    /// <value>
    /// The verticies.
    /// </value>
    [Browsable(false)]
    public IList<IArcPoint> Verticies
    {
      get; private set;
    }

    /// <summary>
    /// Gets or sets the attribute.
    /// </summary>
    /// <value>
    /// The attribute.
    /// </value>
    [Description("Boundary code")]
    [DisplayName("Boundary code")]
    public int Attribute
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is closed.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is closed; otherwise, <c>false</c>.
    /// </value>
    [Browsable(false)]
    public bool IsClosed { get; set; }
    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="Arc"/> class.
    /// </summary>
    /// <param name="id">The identifier.</param>
    public Arc(string id = null, int attribute = 0)
    {
      // A null id gets a fresh GUID, so arcs built without one never collide in ArcList keys; an
      // empty string is kept as given.
      Id = id == null ? Guid.NewGuid().ToString() : id;
      // The list is created once here and the setter is private, so callers fill it in place
      // rather than replacing it.
      Verticies = new List<IArcPoint>();
      Attribute = attribute;
    }

    #endregion
  }
}
