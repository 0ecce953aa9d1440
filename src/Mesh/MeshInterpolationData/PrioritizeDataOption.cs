/*
 * Holds data prioritization settings: a use flag, a global prioritization number, and weight
 * combinations, each an ID with a list of weights. Save writes a PRIORITIZE_DATA_OPTIONS section
 * holding a WEIGHTS section with one WEIGHT_i subsection per combination, followed by an empty
 * LOCAL_PRIORITIZATION_POLYGON_LIST section. Load reads the flag and number back and appends each
 * combination it finds under WEIGHTS to the list.
 */
using System;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.PFS;
using System.Collections.Generic;

namespace LANNOLOR.Flooding.DataModule.Mesh.MeshInterpolationData

{
    public class PrioritizeDataOption : IPrioritizeDataOption
    {
        /// <summary>
        /// Created once in the constructor and cannot be replaced; Load adds to it without
        /// clearing, so loading twice adds the same combinations twice.
        /// </summary>
        public List<WeightCombination> WeightCombinations
        {
            get;
            private set;
        }

		public bool UsePrioritization
        {
            get;
            set;
        }

		public int GlobalPrioritization
        {
            get;
            set;
        }

        public PrioritizeDataOption()
        {
            WeightCombinations = new List<WeightCombination>();
        }

        public void Save(IntPtr hFile)
        {
            PFSDllWrapper.pfsAddSection(hFile, "PRIORITIZE_DATA_OPTIONS");
            PFSDllWrapper.pfsAddKeyword(hFile, "Use_Prioritization", UsePrioritization);
            PFSDllWrapper.pfsAddKeyword(hFile, "Global_Prioritization", GlobalPrioritization);
            PFSDllWrapper.pfsAddSection(hFile, "WEIGHTS");
            for (int i = 0; i < WeightCombinations.Count; i++)
            {
                // Subsections are numbered from 0 in list order, and Load depends on this unbroken
                // numbering.
                var strID = string.Format("WEIGHT_{0}", i);
                PFSDllWrapper.pfsAddSection(hFile, strID);
                PFSDllWrapper.pfsAddKeyword(hFile, "WeightID", WeightCombinations[i].ID);
                for (int j = 0; j < WeightCombinations[i].Weights.Count; j++)
                {
                    // Each weight becomes another WeightValue keyword in the same subsection, in
                    // list order.
                    PFSDllWrapper.pfsAddKeyword(hFile, "WeightValue", WeightCombinations[i].Weights[j]);
                }
                PFSDllWrapper.pfsEndSection(hFile);
            }
            // Closes WEIGHTS; the empty polygon list section is then opened and closed, and the
            // last EndSection closes PRIORITIZE_DATA_OPTIONS.
            PFSDllWrapper.pfsEndSection(hFile);

            PFSDllWrapper.pfsAddSection(hFile, "LOCAL_PRIORITIZATION_POLYGON_LIST");
            PFSDllWrapper.pfsEndSection(hFile);
            PFSDllWrapper.pfsEndSection(hFile);
           
        }

        public void Load(IntPtr hTarget)
        {
            IntPtr hSection = PFSDllWrapper.pfsSectionByNameNum(hTarget, "PRIORITIZE_DATA_OPTIONS", 1);
            if (hSection != IntPtr.Zero)
            {
                UsePrioritization = PFSDllWrapper.pfsGetKeywordParam<bool>(hSection, "Use_Prioritization", 1, 1, UsePrioritization);
                GlobalPrioritization = PFSDllWrapper.pfsGetKeywordParam<int>(hSection, "Global_Prioritization", 1, 1, GlobalPrioritization);
                // A missing WEIGHTS section leaves the list unchanged while the flag and number
                // are still read.
                IntPtr hWeightSection = PFSDllWrapper.pfsSectionByNameNum(hSection, "WEIGHTS", 1);
                if(hWeightSection!= IntPtr.Zero)
                {
                    IntPtr hwSection = IntPtr.Zero;
                    int i = 0;
                    var strID = string.Format("WEIGHT_{0}", i);
                    // Stops at the first missing number: with WEIGHT_0, WEIGHT_1 and WEIGHT_3
                    // present, only the first two are loaded.
                    while ((hwSection = PFSDllWrapper.pfsSectionByNameNum(hWeightSection, strID, 1)) != IntPtr.Zero)
                    {
                        WeightCombination weight = new WeightCombination();
                        // The empty ID set by the constructor is passed as the default for a
                        // missing WeightID.
                        weight.ID = PFSDllWrapper.pfsGetKeywordParam<string>(hwSection, "WeightID", 1, 1, weight.ID);
                  
                        int j = 1;
                        IntPtr hkWeight = IntPtr.Zero;
                        // Keyword occurrences are counted from 1; j is used and then incremented,
                        // and reading ends at the first missing WeightValue.
                        while ((hkWeight = PFSDllWrapper.pfsKeywordParam(hwSection, "WeightValue", j++, 1)) != IntPtr.Zero)
                        {
                            weight.Weights.Add(PFSDllWrapper.pfsGetDouble(hkWeight));
                        }
                        WeightCombinations.Add(weight);
                        strID = string.Format("WEIGHT_{0}", ++i);
                    }

                }
            }
           
        }
    }
}
