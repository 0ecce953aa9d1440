using System;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.PFS;

namespace LANNOLOR.Flooding.DataModule.Mesh.MeshEditingData
{
  /// <summary>
  /// TriangleAreaRefinmentOption
  /// </summary>
  public class TriangleAreaRefinmentOption : ITriangleAreaRefinmentOption
  {
    #region Properties

    /// <summary>
    /// Gets or sets the factor.
    /// </summary>
    /// <value>
    /// The factor.
    /// </value>
    public double Factor
    {
      get;
      set;
    }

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

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="TriangleAreaRefinmentOption"/> class.
    /// </summary>
    public TriangleAreaRefinmentOption()
    {
      // These defaults stay in effect when Load finds no REFINEMENT_OPTIONS section, and each one
      // is kept when its keyword is missing from the section.
      Factor = 1.5;
      Iterations = 5;
    }

    #endregion

    #region IPersist methods

    /// <summary>
    /// Saves the specified hFile.
    /// </summary>
    /// <param name="hFile">The file handle.</param>
    public void Save(IntPtr hFile)
    {
      // Save and Load must use the same section and keyword names, or a saved file loads back as
      // defaults.
      PFSDllWrapper.pfsAddSection(hFile, "REFINEMENT_OPTIONS");
      PFSDllWrapper.pfsAddKeyword(hFile, "Factor", Factor);
      PFSDllWrapper.pfsAddKeyword(hFile, "Iterations", Iterations);
      PFSDllWrapper.pfsEndSection(hFile);
    }

    /// <summary>
    /// Loads the specified h target.
    /// </summary>
    /// <param name="hTarget">The target's handle.</param>
    public void Load(IntPtr hTarget)
    {
      IntPtr hSection = PFSDllWrapper.pfsSectionByNameNum(hTarget, "REFINEMENT_OPTIONS", 1);
      if (hSection != IntPtr.Zero)
      {
        // The current value is passed as the fallback, so a missing keyword leaves the property
        // unchanged.
        Factor = PFSDllWrapper.pfsGetKeywordParam<double>(hSection, "Factor", 1, 1, Factor);
        Iterations = PFSDllWrapper.pfsGetKeywordParam<int>(hSection, "Iterations", 1, 1, Iterations);
      }
    }

    #endregion
  }
}
