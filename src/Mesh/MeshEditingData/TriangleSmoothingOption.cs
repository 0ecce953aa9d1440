using System;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.PFS;

namespace LANNOLOR.Flooding.DataModule.Mesh.MeshEditingData
{
  /// <summary>
  /// TriangleSmoothingOption
  /// </summary>
  public class TriangleSmoothingOption : ITriangleSmoothingOption
  {
    #region Properties

    /// <summary>
    /// Gets or sets the iterations.
    /// </summary>
    /// <value>
    /// The iterations.
    /// </value>
    public int Iterations
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets a value indicating whether [constrained smoothing].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [constrained smoothing]; otherwise, <c>false</c>.
    /// </value>
    public bool ConstrainedSmoothing
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets a value indicating whether [arc nodes fixed].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [arc nodes fixed]; otherwise, <c>false</c>.
    /// </value>
    public bool ArcNodesFixed
    {
      get;
      set;
    }

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="TriangleSmoothingOption"/> class.
    /// </summary>
    public TriangleSmoothingOption()
    {
      // Defaults apply when Load finds no matching section; inside a found section, missing
      // booleans read as false, not as these defaults.
      Iterations = 10;
      ConstrainedSmoothing = false;
      ArcNodesFixed = true;
    }

    #endregion

    #region IPersist methods

    /// <summary>
    /// Saves the specified hFile.
    /// </summary>
    /// <param name="hFile">The file handle.</param>
    /// <param name="iPostFix">The i post fix.</param>
    public void Save(IntPtr hFile, int iPostFix = 1)
    {
      // The postfix keeps several smoothing option sets apart in one file, e.g. 2 gives
      // SMOOTHING_OPTIONS_2; Load must be given the same number to read it back.
      string sectionName = string.Format("SMOOTHING_OPTIONS_{0}", iPostFix);
      PFSDllWrapper.pfsAddSection(hFile, sectionName);
      PFSDllWrapper.pfsAddKeyword(hFile, "Iterations", Iterations);
      // Booleans are written as 0 or 1 integers and read back through Convert.ToBoolean, where any
      // nonzero value means true.
      PFSDllWrapper.pfsAddKeyword(hFile, "ConstrainedSmoothing", Convert.ToInt32(ConstrainedSmoothing));
      PFSDllWrapper.pfsAddKeyword(hFile, "ArcNodesFixed", Convert.ToInt32(ArcNodesFixed));
      PFSDllWrapper.pfsEndSection(hFile);
    }

    /// <summary>
    /// Loads the specified h target.
    /// </summary>
    /// <param name="hTarget">The target's handle.</param>
    /// <param name="iPostFix">The i post fix.</param>
    public void Load(IntPtr hTarget, int iPostFix = 1)
    {
      string sectionName = string.Format("SMOOTHING_OPTIONS_{0}", iPostFix);
      IntPtr hSection = PFSDllWrapper.pfsSectionByNameNum(hTarget, sectionName, 1);
      if (hSection != IntPtr.Zero)
      {
        Iterations = PFSDllWrapper.pfsGetKeywordParam<int>(hSection, "Iterations", 1, 1, Iterations);
        // The fallback here is 0, not the current value, so a missing keyword turns ArcNodesFixed
        // off even though its default is true.
        ConstrainedSmoothing = Convert.ToBoolean(PFSDllWrapper.pfsGetKeywordParam<int>(hSection, "ConstrainedSmoothing", 1, 1, 0));
        ArcNodesFixed = Convert.ToBoolean(PFSDllWrapper.pfsGetKeywordParam<int>(hSection, "ArcNodesFixed", 1, 1, 0));
      }
    }

    #endregion
  }
}
