/*
 * Names the kinds of arc a mesh definition can hold, numbered from zero in declaration order.
 */
namespace LANNOLOR.Flooding.DataModule.Mesh.MeshDefinitionData
{
	public enum ArcType
	{
		ARC_BOUNDARY,
		ARC_BASELINE,
		ARC_COASTLINE,
		ARC_EDGEMAPLINE,
		ARC_BOUNDARY_ISOLINE,
		ARC_ISOLINE,
		ARC_ACTIVE_ISOLINE
	}
}
