/*
 * Holds four integer mesh-editing settings and stores them in the PFS section MESHEDITING_OPTIONS.
 * Save writes each setting as a keyword. Load reads them back, passing each current value along.
 */
using System;
using LANNOLOR.Flooding.Interface.DataModule;
using static LANNOLOR.PFS.PFSDllWrapper;

namespace LANNOLOR.Flooding.DataModule.Mesh.MeshEditingData
{
	public class MeshEditingOption : IMeshEditingOption
	{
		public int DeleteMeshNodeAction
		{
			get;
			set;
		}

		public int CodeValueSetting
		{
			get;
			set;
		}

		public int CodeValue
		{
			get;
			set;
		}

		public int ReTriangulateAddNode
		{
			get;
			set;
		}

		public MeshEditingOption()
		{
			// Defaults that remain after Load when the section is missing.
			DeleteMeshNodeAction = 0;
			CodeValueSetting = 0;
			CodeValue = 1;
			ReTriangulateAddNode = 0;
		}

		public void Save(IntPtr hFile)
		{
			pfsAddSection(hFile, "MESHEDITING_OPTIONS");
			pfsAddKeyword(hFile, "DeleteMeshNodeAction", DeleteMeshNodeAction);
			pfsAddKeyword(hFile, "CodeValueSetting", CodeValueSetting);
			pfsAddKeyword(hFile, "CodeValue", CodeValue);
			pfsAddKeyword(hFile, "ReTriangulateAddNode", ReTriangulateAddNode);
			pfsEndSection(hFile);
		}

		public void Load(IntPtr hTarget)
		{
			// A zero handle means no such section, and all current values stay as they are.
			IntPtr sectionHandle = pfsSectionByNameNum(hTarget, "MESHEDITING_OPTIONS", 1);
			if (sectionHandle != IntPtr.Zero)
			{
				DeleteMeshNodeAction = pfsGetKeywordParam<int>(sectionHandle, "DeleteMeshNodeAction", 1, 1, DeleteMeshNodeAction);
				CodeValueSetting = pfsGetKeywordParam<int>(sectionHandle, "CodeValueSetting", 1, 1, CodeValueSetting);
				CodeValue = pfsGetKeywordParam<int>(sectionHandle, "CodeValue", 1, 1, CodeValue);
				ReTriangulateAddNode = pfsGetKeywordParam<int>(sectionHandle, "ReTriangulateAddNode", 1, 1, ReTriangulateAddNode);
				// CodeValue is kept at 1 or above, so a stored 0 loads as 1, matching its default.
				if (CodeValue < 1)
				{
					CodeValue = 1;
				}
			}
		}
	}
}
