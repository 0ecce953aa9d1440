/*
 * Abstract base for scatter data files, with a factory that picks the concrete class from the file
 * extension. LoadScatterDataFile asks GetScatterFileType for the type, builds an XYZFile only for
 * the xyz type and returns null for .dfs2, .dfsu and .mesh, then sets selection, units, projection
 * and path without reading any points. Subclasses supply reading, writing, conversion and
 * accessors; the per-point edit methods do nothing unless overridden.
 */
using System;
using LANNOLOR.Flooding.Interface.DataModule;

namespace LANNOLOR.Flooding.DataModule.Mesh.MeshInterpolationData
{
    public abstract class ScatterDataFile:IScatterDataFile
    {
        public bool Selected { get; set; }
        public bool Encrypted { get; set; }
        public int XYUnit { get; set; }
        public int ZUnit { get; set; }

        /// <summary>
        /// Set by a subclass in EnableUBG and returned by IsUBGEnabled.
        /// </summary>
        protected bool bEnableUBG;

        public static ScatterDataFile LoadScatterDataFile(string path,string proj,int XYUnit,int ZUnit,bool bReadData)
	    {
            ScatterDataType type = GetScatterFileType(path);
		    ScatterDataFile pSDF;
            if (type == ScatterDataType.xyz_t)
            {
                pSDF = new XYZFile();
            }
            else
            {
                // The other three types have no class created here, so callers must handle null.
                return null;
            }
		    // bReadData is only stored as the Selected flag; no data is read here.
		    pSDF.Selected = bReadData;
		    // For an XYZFile, different units clear its points, but a new object holds none yet,
		    // so this only records the units.
		    pSDF.EnableUBG(true, XYUnit, ZUnit);
		    
            XYZFile pXYZ=pSDF as XYZFile;
		    if(pXYZ!=null)
		    {
                // The empty zone leaves the projection exactly as given, and it becomes both the
                // source and the in-memory projection.
                pXYZ.SetProjection(proj, "");
			    pXYZ.SetPath(path);
		    }


		    return pSDF;
	    }


        public static ScatterDataType GetScatterFileType(string lpszPath)
        {
            // Lower-cased first, so "Bath.DFSU" gives ".dfsu" and dfsu_t; a path with no extension
            // or any other extension counts as xyz_t, and a null path throws on ToLower.
            var suffix = System.IO.Path.GetExtension(lpszPath.ToLower());

            if (suffix == ".dfs2")
            {
                return ScatterDataType.dfs2_t;
            }
            else if (suffix == ".dfsu")
            {
                return ScatterDataType.dfsu_t;
            }
            else if (suffix == ".mesh")
            {
                return ScatterDataType.mesh_t;
            }
            else
            {
                return ScatterDataType.xyz_t;
            }
        }

        public abstract bool ReadHeader(string path);
        public abstract bool ReadData(string path);
        public abstract bool WriteData(string path,string csTargetProj);
        public abstract void RemoveData();
        public abstract bool Convert(string to);
        public abstract void EnableUBG(bool bEnable, int XYUnit = 0,int ZUnit=0);

        public abstract bool IsUBGEnabled();
        public abstract string GetPath();
        public abstract void SetPath(string path);

        public abstract string GetProjection(bool bInMemoryData);

        public abstract string GetErrorMsg();

        /// <summary>
        /// The base does nothing on these edit calls; XYZFile overrides them to change its points.
        /// </summary>
        public virtual void RemoveAt(int i)
        {
        }

        public virtual void SetX(int i, double value)
        {
        }
        public virtual void SetY(int i, double value)
        {
        }
        public virtual void SetZ(int i, double value)
        {
        }
        public virtual void AddZ(int i, double value)
        {
        }
    }

    /// <summary>
    /// Plain list of scatter files.
    /// </summary>
    public class ScatterDataFileList : System.Collections.Generic.List<IScatterDataFile>, IScatterDataFileList
    {


    }
}
