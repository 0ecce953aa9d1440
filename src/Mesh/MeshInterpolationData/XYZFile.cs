/*
 * Keeps scatter points from a text file of x y z lines in memory, with two projection strings: the
 * source projection of the file and the current projection of the points in memory. SetProjection
 * sets both; ReadData replaces the points and resets the current projection to the source; Convert
 * reprojects the points and moves only the current projection; WriteData reprojects a copy for
 * output. EnableUBG clears the points when units change, and a failed read leaves a message for
 * GetErrorMsg.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using LANNOLOR.Projections;


namespace LANNOLOR.Flooding.DataModule.Mesh.MeshInterpolationData
{
    /// <summary>
    /// file for scatters/xyz data: "x y z" lines, kept in memory as points
    /// </summary>
    public class XYZFile : ScatterDataFile
    {
        #region field
        private string m_csProjection;
        private string m_csSourceProjection;
        private string m_csErrorMessage;
        private string m_csPath;
        /// <summary>
        /// Each entry holds x, y and z in that order; the list object is never replaced, only its
        /// contents.
        /// </summary>
        private readonly List<double[]> m_Points = new List<double[]>();

        #endregion

        #region settings

        #region projection

        /// <summary>
        /// Returns the current projection of the points in memory, the same as GetProjection(true).
        /// </summary>
        public string GetProjection()
        {
            return m_csProjection;
        }


        /// <summary>
        /// Proj "A" with zone "7" gives "A-7"; an empty zone keeps proj as is. Both projections are
        /// set, so calling this after Convert replaces the source projection as well.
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

        #region operations

        #region runtime operation

        /// <summary>
        /// Points are cleared only when enabling with an XY or Z unit that differs from the stored
        /// one; disabling just stores the new units.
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

       
        /// <summary>
        /// Checks that every line of the file is a point, without keeping the points.
        /// </summary>
        public override bool ReadHeader(String path)
        {
            // Reads into a throwaway list, so the points in memory stay, but the error message is
            // still updated.
            return Read(path, new List<double[]>());
        }

        /// <summary>
        /// Reads the points of the file in place of those in memory, which keep the file's
        /// projection.
        /// </summary>
        public override bool ReadData(String path)
        {
            // Reading into a new list first means a failed read leaves the existing points
            // unchanged.
            var points = new List<double[]>();
            if (!Read(path, points))
            {
                return false;
            }

            m_Points.Clear();
            m_Points.AddRange(points);
            m_csProjection = m_csSourceProjection;
            return true;
        }

        /// <summary>
        /// Reads "x y z" lines; on a missing file or a line that is no point, returns false and
        /// keeps the reason for GetErrorMsg.
        /// </summary>
        private bool Read(String path, List<double[]> points)
        {
            // A missing file sets the message and returns before any line is read.
            if (!File.Exists(path))
            {
                m_csErrorMessage = "File not found: " + path;
                return false;
            }

            int lineNo = 0;
            foreach (var line in File.ReadLines(path))
            {
                lineNo++;
                // Space, tab and comma all separate fields, so "1,2 3" gives three fields; lines
                // with no fields are skipped.
                var fields = line.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 0)
                {
                    continue;
                }

                double x = 0, y = 0, z = 0;
                // Exactly three fields are required: "1 2" or "1 2 3 4" fails, reporting the
                // 1-based line number and the line text.
                if (fields.Length != 3
                    || !double.TryParse(fields[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                    || !double.TryParse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)
                    || !double.TryParse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
                {
                    m_csErrorMessage = string.Format("Line {0} is not \"x y z\": {1}", lineNo, line);
                    return false;
                }

                points.Add(new[] { x, y, z });
            }

            // A successful read clears any earlier error message.
            m_csErrorMessage = null;
            return true;
        }

        /// <summary>
        /// Writes the points as "x y z" lines in the target projection; the points in memory stay
        /// as they are.
        /// </summary>
        public override bool WriteData(String path, string csTargetProj)
        {
            // The "R" format in invariant culture writes values that parse back to the same
            // doubles.
            var lines = ConvertPoints(m_Points, m_csProjection, csTargetProj)
                .Select(p => string.Format(CultureInfo.InvariantCulture, "{0:R} {1:R} {2:R}", p[0], p[1], p[2]));
            // An existing file is overwritten; I/O failures throw from here instead of returning
            // false.
            File.WriteAllLines(path, lines);
            return true;
        }

        public override void RemoveData()
        {
            m_Points.Clear();
        }

        /// <summary>
        /// Moves the points in memory to projection to; the source projection stays.
        /// </summary>
        public override bool Convert(String to)
        {
            // Works on a converted copy, so the points are replaced only after all of them are
            // converted.
            var converted = ConvertPoints(m_Points, m_csProjection, to);
            m_Points.Clear();
            m_Points.AddRange(converted);
            m_csProjection = to;
            return true;
        }

        private static List<double[]> ConvertPoints(List<double[]> points, string from, string to)
        {
            // Equal projection strings skip reprojection but still clone each array, so the result
            // never shares arrays with the input.
            if (from == to)
            {
                return points.Select(p => (double[])p.Clone()).ToList();
            }

            // Each point goes from the source projection to longitude and latitude, then into the
            // target projection; z is copied unchanged.
            var source = new MapProjection(from, true);
            var target = new MapProjection(to, true);
            var result = new List<double[]>(points.Count);
            foreach (var p in points)
            {
                double lon, lat, x, y;
                source.Proj2Geo(p[0], p[1], out lon, out lat);
                target.Geo2Proj(lon, lat, out x, out y);
                result.Add(new[] { x, y, p[2] });
            }

            return result;
        }

        public override bool IsUBGEnabled()
        {
            return bEnableUBG;
        }

        /// <summary>
        /// An index out of range throws, as do the SetX, SetY, SetZ and AddZ overrides below.
        /// </summary>
        public override void RemoveAt(int i)
        {
            m_Points.RemoveAt(i);
        }

        public override void SetX(int i, double value)
        {
            m_Points[i][0] = value;
        }

        public override void SetY(int i, double value)
        {
            m_Points[i][1] = value;
        }

        public override void SetZ(int i, double value)
        {
            m_Points[i][2] = value;
        }

        public override void AddZ(int i, double value)
        {
            // Adds to the stored z: z 5 with value 2 becomes 7.
            m_Points[i][2] += value;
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
        /// False gives the file's source projection; true gives the projection of the points now in
        /// memory, which differs after Convert.
        /// </summary>
        public override string GetProjection(bool bInMemoryData)
        {
            if (bInMemoryData == false)
            {
                return m_csSourceProjection;
            }
            return m_csProjection;
        }

        /// <summary>
        /// Null after a successful read; set by the last failed ReadHeader or ReadData.
        /// </summary>
        public override string GetErrorMsg()
        {
            return m_csErrorMessage;
        }

        #endregion

        #endregion //operations


      


    }
}
