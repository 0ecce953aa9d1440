/*
 * Holds the options for interpolating scatter values: the method, truncation limits, an
 * extrapolation value, value copying within a maximum distance, natural neighbour options, a
 * boundary method and the inverse-distance exponent. The constructor sets defaults, the Set
 * methods change related values together, and Save and Load map the options to an
 * INTERPOLATION_OPTION section of a PFS file with a NATURAL_NEIGHBOUR_OPTION section nested inside
 * it.
 */
using System;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.PFS;

namespace LANNOLOR.Flooding.DataModule.Mesh.MeshInterpolationData
{
    public class InterpolationOptionDef:IInterpolationOptionDef
    {
        /// <summary>
        /// Numbers are fixed explicitly, so inserting or reordering members does not shift them.
        /// </summary>
        public enum InterpolationMethodEnum
        {
	        NATURAL_NEIGHBOUR_INTERPOLATION	= 0,
	        LINEAR_INTERPOLATION			= 1, 
	        IDW_INTERPOLATION 			    = 2
        }

        public enum BoundaryMethodEnum 
        {
            BELONG_TRIANGLE		= 0,
    	    BELONG_QUADRANGLE	= 1, 
    	    BELONG_LINEAR			= 2
        }

		public InterpolationOptionDef.InterpolationMethodEnum Method
        {
            get;
            set;
        }
		/// <summary>
		/// Read together with TruncateMin and TruncateMax; SetTruncate assigns all three at once.
		/// </summary>
		public bool Truncate
        {
            get;
            set;
        }

		public double TruncateMin
        {
            get;
            set;
        }

		public double TruncateMax
        {
            get;
            set;
        }

		public double Extrapolate
        {
            get;
            set;
        }

		public bool CopyValue
        {
            get;
            set;
        }

		public double MaxDistance
        {
            get;
            set;
        }

		public bool NaturalNeighborExtrapolation
        {
            get;
            set;
        }

		public double NaturalNeighborBoundingWindowSize
        {
            get;
            set;
        }

		public BoundaryMethodEnum BoundaryMethod
        {
            get;
            set;
        }

		public int InverseDistanceWeightedP
        {
            get;
            set;
        }

        public InterpolationOptionDef()
        {
            Method = InterpolationMethodEnum.NATURAL_NEIGHBOUR_INTERPOLATION;
            Truncate = false;
            // The default limits of -1e30 and 1e30 are the starting range while Truncate is false.
            TruncateMin = -1e30;
            TruncateMax = 1e30;
            Extrapolate = 0.0;
            CopyValue = false;
            // Pairs with CopyValue; SetCopyValue assigns both together.
            MaxDistance = 100;
            // Natural neighbour extrapolation starts enabled, with a window size of 1000.
            NaturalNeighborExtrapolation = true;
            NaturalNeighborBoundingWindowSize = 1000;
            BoundaryMethod = BoundaryMethodEnum.BELONG_TRIANGLE;
            // The exponent is an int, so only whole powers can be stored; the default is 2.
            InverseDistanceWeightedP = 2;
        }

        public void Save(IntPtr hFile)
        {
            PFSDllWrapper.pfsAddSection(hFile, "INTERPOLATION_OPTION");

            // The enum is passed to the writer as is, and Load reads it back with the same enum
            // type.
            PFSDllWrapper.pfsAddKeyword(hFile, "Method", Method);

            PFSDllWrapper.pfsAddKeyword(hFile, "Truncate", Truncate);
            PFSDllWrapper.pfsAddKeyword(hFile, "Truncate_Min", TruncateMin);
            PFSDllWrapper.pfsAddKeyword(hFile, "Truncate_Max", TruncateMax);
            PFSDllWrapper.pfsAddKeyword(hFile, "Extrapolate", Extrapolate);
            PFSDllWrapper.pfsAddKeyword(hFile, "CopyValue", CopyValue);
            PFSDllWrapper.pfsAddKeyword(hFile, "MaxDistance", MaxDistance);
            PFSDllWrapper.pfsAddKeyword(hFile, "InverseDistanceWeightedP", InverseDistanceWeightedP);
            PFSDllWrapper.pfsAddKeyword(hFile, "BoundaryMethod", BoundaryMethod);

            //--- save NATURAL_NEIGHBOUR_OPTION
            PFSDllWrapper.pfsAddSection(hFile, "NATURAL_NEIGHBOUR_OPTION");

            // Stored as 0 or 1 rather than as a bool; Load reads an int and turns any nonzero
            // value into true.
            PFSDllWrapper.pfsAddKeyword(hFile, "Extrapolate", Convert.ToInt32(NaturalNeighborExtrapolation));
            PFSDllWrapper.pfsAddKeyword(hFile, "Bounding_Window_Size", NaturalNeighborBoundingWindowSize);

            // The first EndSection closes the nested natural neighbour section and the second
            // closes INTERPOLATION_OPTION, so the order of these two calls keeps the nesting that
            // Load expects.
            PFSDllWrapper.pfsEndSection(hFile);

            PFSDllWrapper.pfsEndSection(hFile);
        }

        public void Load(IntPtr hTarget)
        {
            // If the outer section is missing, no option changes and the nested section is not
            // searched for.
            IntPtr hSection = PFSDllWrapper.pfsSectionByNameNum(hTarget, "INTERPOLATION_OPTION", 1);
            if (hSection != IntPtr.Zero)
            {
                Method = PFSDllWrapper.pfsGetKeywordParam<InterpolationMethodEnum>(hSection, "Method", 1, 1, Method);

                Truncate = PFSDllWrapper.pfsGetKeywordParam<bool>(hSection, "Truncate", 1, 1, Truncate);
                TruncateMin = PFSDllWrapper.pfsGetKeywordParam<double>(hSection, "Truncate_Min", 1, 1, TruncateMin);
                TruncateMax = PFSDllWrapper.pfsGetKeywordParam<double>(hSection, "Truncate_Max", 1, 1, TruncateMax);
                Extrapolate = PFSDllWrapper.pfsGetKeywordParam<double>(hSection, "Extrapolate", 1, 1, Extrapolate);
                CopyValue = PFSDllWrapper.pfsGetKeywordParam<bool>(hSection, "CopyValue", 1, 1, CopyValue);
                MaxDistance = PFSDllWrapper.pfsGetKeywordParam<double>(hSection, "MaxDistance", 1, 1, MaxDistance);
                InverseDistanceWeightedP = PFSDllWrapper.pfsGetKeywordParam<int>(hSection, "InverseDistanceWeightedP", 1, 1, InverseDistanceWeightedP);
                BoundaryMethod = PFSDllWrapper.pfsGetKeywordParam<BoundaryMethodEnum>(hSection, "BoundaryMethod", 1, 1, BoundaryMethod);
            }

            // NATURAL_NEIGHBOUR_OPTION is nested inside INTERPOLATION_OPTION, where Save writes it.
            hSection = hSection == IntPtr.Zero ? IntPtr.Zero : PFSDllWrapper.pfsSectionByNameNum(hSection, "NATURAL_NEIGHBOUR_OPTION", 1);
            if (hSection != IntPtr.Zero)
            {
                // The default passed here is 0, not the current value, so a missing Extrapolate
                // keyword sets the flag to false even though the constructor starts it as true.
                NaturalNeighborExtrapolation = Convert.ToBoolean(PFSDllWrapper.pfsGetKeywordParam<int>(hSection, "Extrapolate", 1, 1, 0));
                NaturalNeighborBoundingWindowSize = PFSDllWrapper.pfsGetKeywordParam<double>(hSection, "Bounding_Window_Size", 1, 1, NaturalNeighborBoundingWindowSize);
            }
        }

        /// <summary>
        /// Stores the flag and both limits as given; no relation between fMin and fMax is checked.
        /// </summary>
        public void SetTruncate(bool bTruncate, double fMin, double fMax)
        {
            Truncate = bTruncate;
            TruncateMin = fMin;
            TruncateMax = fMax;
        }

        /// <summary>
        /// Sets the copy flag and its distance in one call.
        /// </summary>
        public void SetCopyValue(bool bCopyValue, double maxDistance)
        {
            CopyValue = bCopyValue;
            MaxDistance = maxDistance;
        }

        /// <summary>
        /// Sets both natural neighbour options together; Save writes them to the nested section.
        /// </summary>
        public void SetNaturalNeighborOptions(bool bNaturalNeighborExtrapolation, double naturalNeighborBoundingWindowSize)
        {
            NaturalNeighborExtrapolation = bNaturalNeighborExtrapolation;
            NaturalNeighborBoundingWindowSize = naturalNeighborBoundingWindowSize;
        }
    }
}
