namespace LANNOLOR.Flooding.DataModule.Mesh.MeshInterpolationData
{
    /// <summary>
    /// GetScatterFileType maps every unrecognised extension, or none, to xyz_t.
    /// </summary>
    public enum ScatterDataType
    {
        dfs2_t,//for interpolation 
        dfsu_t,//for interpolation
        mesh_t, //for interpolation
        xyz_t,  //for scatter

    };
}
