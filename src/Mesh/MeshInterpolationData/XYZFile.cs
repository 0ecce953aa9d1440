using System;


namespace LANNOLOR.Flooding.DataModule.Mesh.MeshInterpolationData
{
    /// <summary>
    /// file for scatters/xyz data
    /// </summary>
    public class XYZFile : ScatterDataFile
    {
        #region field
        private string m_csProjection;
        private string m_csSourceProjection;
        private string m_csErrorMessage;
        private string m_csPath;

        #endregion

        #region variable1

        #region projection

        /// <summary>
        /// Returns the in-memory projection, the same value as GetProjection(true).
        /// </summary>
        public string GetProjection()
        {
            return m_csProjection;
        }


        /// <summary>
        /// A non-empty zone is appended after a dash: proj "P" with zone "Z" gives "P-Z". The
        /// source projection is reset to match.
        /// </summary>
        public void SetProjection(String proj, String zone="")
        {
            this.m_csProjection = proj;
            if (!String.IsNullOrEmpty(zone))
            {
                this.m_csProjection += "-";
                this.m_csProjection += zone;
            }

            this.m_csSourceProjection = this.m_csProjection;
        }


        #endregion

        #endregion

        #region function1

        #region runtime operation

        /// <summary>
        /// Units are compared before being overwritten. Data is cleared only when enabling with
        /// different units. Units are stored even when disabling.
        /// </summary>
        public override void EnableUBG(bool bEnable, int xyUnit, int zUnit)
        {
            bEnableUBG = bEnable;
            if (bEnable)
            {
                if (this.XYUnit != xyUnit || this.ZUnit != zUnit)
                {
                    RemoveData();
                }
            }

            this.XYUnit = xyUnit;
            this.ZUnit = zUnit;
        }

       
        public override bool ReadHeader(String path)
        {
            throw new NotImplementedException();
        }

        public override bool ReadData(String path)
        {
            throw new NotImplementedException();
        }

        public override bool WriteData(String path, string csTargetProj)
        {
            throw new NotImplementedException();
        }

        public override void RemoveData()
        {
        }

        public override bool Convert(String to)
        {
            throw new NotImplementedException();
        }

        public override bool IsUBGEnabled()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region file operation

        public override string GetPath()
        {
            return m_csPath;
        }

        public override void SetPath(string path)
        {
            m_csPath = path;
        }

        /// <summary>
        /// false returns the source projection and true the in-memory one. SetProjection sets both,
        /// so here they hold the same value.
        /// </summary>
        public override string GetProjection(bool bInMemoryData)
        {
            if (bInMemoryData == false)
            {
                return m_csSourceProjection;
            }
            return m_csProjection;
        }

        public override string GetErrorMsg()
        {
            throw new NotImplementedException();
        }

        #endregion

        #endregion //function1


      


    }
}
