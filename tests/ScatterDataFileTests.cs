/*
 * Checks reading, editing, projecting and writing of scatter data files, mostly XYZ point files.
 * LoadScatterDataFile picks the reader from the file, ReadData fills the points, and WriteData
 * writes them in whatever projection it is given. Errors are reported through a false result
 * together with GetErrorMsg. Temp writes each case's input to its own temp file.
 */
using System;
using System.IO;
using LANNOLOR.Flooding.DataModule.Mesh.MeshInterpolationData;
using Xunit;

namespace LANNOLOR.Flooding.DataModule.Tests
{
    public class ScatterDataFileTests
    {
        /// <summary>
        /// The GUID name keeps runs apart, and the .xyz extension makes the XYZ reader get chosen.
        /// </summary>
        private static string Temp(string text)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xyz");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void XyzFileIsLoadedEditedAndWritten()
        {
            string path = Temp("9 56 1\n9.01 56.01 2\n9.02 56 3\n");
            string output = Path.ChangeExtension(path, ".out.xyz");

            ScatterDataFile file = ScatterDataFile.LoadScatterDataFile(path, "NON-UTM", 1, 2, true);
            Assert.IsType<XYZFile>(file);
            Assert.True(file.IsUBGEnabled());
            Assert.Equal(path, file.GetPath());
            Assert.True(file.ReadData(path));
            file.SetX(0, 9.005);
            // AddZ adds to the current value, so the second point goes from 2 to 2.5.
            file.AddZ(1, 0.5);
            // Removing index 2 drops the third point, so two lines are written.
            file.RemoveAt(2);
            Assert.True(file.WriteData(output, "NON-UTM"));

            // Values are written with a point as the decimal mark and separated by single spaces.
            Assert.Equal(new[] { "9.005 56 1", "9.01 56.01 2.5" }, File.ReadAllLines(output));
            file.RemoveData();
            file.WriteData(output, "NON-UTM");
            // After RemoveData, WriteData still creates the file but writes no lines.
            Assert.Empty(File.ReadAllLines(output));
            File.Delete(path);
            File.Delete(output);
        }

        [Fact]
        public void ConvertMovesPointsToAnotherProjection()
        {
            string path = Temp("9 56 1\n");
            string output = Path.ChangeExtension(path, ".out.xyz");
            ScatterDataFile file = ScatterDataFile.LoadScatterDataFile(path, "NON-UTM", 0, 0, true);
            file.ReadData(path);

            // The point lies at 9°E, the central meridian of UTM zone 32, so its easting comes out
            // at 500000; at 56°N its northing is about 6.2 million.
            Assert.True(file.Convert(GridTests.Utm32N));
            Assert.Equal(GridTests.Utm32N, file.GetProjection(true));
            // GetProjection(true) gives the projection the points were converted to, and
            // GetProjection(false) the one they were loaded in.
            Assert.Equal("NON-UTM", file.GetProjection(false));
            file.WriteData(output, GridTests.Utm32N);
            string[] utm = File.ReadAllLines(output)[0].Split(' ');
            Assert.Equal(500000, double.Parse(utm[0], System.Globalization.CultureInfo.InvariantCulture), 0);
            Assert.InRange(double.Parse(utm[1], System.Globalization.CultureInfo.InvariantCulture), 6200000, 6210000);

            // Writing in the original projection converts the points back, and they return to (9,
            // 56) to six decimals.
            file.WriteData(output, "NON-UTM");
            string[] back = File.ReadAllLines(output)[0].Split(' ');
            Assert.Equal(9, double.Parse(back[0], System.Globalization.CultureInfo.InvariantCulture), 6);
            Assert.Equal(56, double.Parse(back[1], System.Globalization.CultureInfo.InvariantCulture), 6);
            File.Delete(path);
            File.Delete(output);
        }

        [Fact]
        public void ReadingFailsWithAReason()
        {
            string path = Temp("1 2 3\n4 five 6\n");
            var file = new XYZFile();

            Assert.False(file.ReadHeader(path));
            Assert.Contains("Line 2", file.GetErrorMsg());
            Assert.False(file.ReadData(path + ".missing"));
            Assert.Contains("not found", file.GetErrorMsg());
            File.Delete(path);
        }

        [Fact]
        public void FileTypeFollowsTheExtension()
        {
            Assert.Equal(ScatterDataType.dfs2_t, ScatterDataFile.GetScatterFileType("bathy.DFS2"));
            Assert.Equal(ScatterDataType.dfsu_t, ScatterDataFile.GetScatterFileType("area.dfsu"));
            Assert.Equal(ScatterDataType.mesh_t, ScatterDataFile.GetScatterFileType("area.mesh"));
            // Extension matching ignores case, and any extension not listed falls back to the XYZ
            // type.
            Assert.Equal(ScatterDataType.xyz_t, ScatterDataFile.GetScatterFileType("points.txt"));
            // Loading a .dfs2 path that is not on disk returns null rather than throwing.
            Assert.Null(ScatterDataFile.LoadScatterDataFile("bathy.dfs2", "NON-UTM", 0, 0, true));
        }
    }
}
