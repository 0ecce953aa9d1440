// Stand-in for the dfs file library, which is not part of this
// project. Its dfs0 and dfs2 files use a format of this stand-in's own (JSON): they keep and
// give back everything the data module sets and reads: projection, time axis, 2D axis, custom
// blocks, items and their time steps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using LANNOLOR.Generic.MikeZero.DFS.dfs123;

namespace LANNOLOR.Generic.MikeZero.DFS
{
    public enum DfsSimpleType
    {
        Float
    }

    public enum DataValueType
    {
        Instantaneous
    }

    public enum StatType
    {
        LargeStat
    }

    public interface IDfsProjection
    {
        string WKTString { get; }
        double Longitude { get; }
        double Latitude { get; }
        double Orientation { get; }
    }

    public interface IDfsTemporalAxis
    {
        int NumberOfTimeSteps { get; }
    }

    public interface IDfsSpatialAxis
    {
    }

    public interface IDfsAxisEqD2 : IDfsSpatialAxis
    {
        int XCount { get; }
        double X0 { get; }
        double Dx { get; }
        int YCount { get; }
        double Y0 { get; }
        double Dy { get; }
    }

    public interface IDfsCustomBlock
    {
        string Name { get; }
        double this[int index] { get; }
    }

    public interface IDfsFileInfo
    {
        IDfsTemporalAxis TimeAxis { get; }
        IDfsProjection Projection { get; }
        IList<IDfsCustomBlock> CustomBlocks { get; }
    }

    public interface IDfsItemData
    {
        double Time { get; }
    }

    public interface IDfsItemData<T> : IDfsItemData
    {
        T[] Data { get; }
    }

    public interface IDfsFile
    {
        IDfsFileInfo FileInfo { get; }
        void WriteItemTimeStepNext(double time, float[] data);
        IDfsItemData ReadItemTimeStep(int itemNumber, int timestepIndex);
        void Close();
    }

    /// <summary>
    /// The stored content of a dfs file.
    /// </summary>
    public class DfsContent
    {
        public string Title { get; set; }
        public string ApplicationTitle { get; set; }
        public int DataType { get; set; }
        public DfsProjection Projection { get; set; }
        public DfsTemporalAxis TimeAxis { get; set; }
        public DfsAxisEqD2 SpatialAxis { get; set; }
        public float DeleteValueFloat { get; set; }
        public List<DfsCustomBlock> CustomBlocks { get; set; } = new List<DfsCustomBlock>();
        public List<DfsDynamicItemInfo> Items { get; set; } = new List<DfsDynamicItemInfo>();
        public List<DfsItemData<float>> Steps { get; set; } = new List<DfsItemData<float>>();
    }

    public class DfsProjection : IDfsProjection
    {
        public string WKTString { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public double Orientation { get; set; }
    }

    public class DfsTemporalAxis : IDfsTemporalAxis
    {
        public eumUnit Unit { get; set; }
        public DateTime StartDateTime { get; set; }
        public double StartTimeOffset { get; set; }
        public double TimeStep { get; set; }
        public bool Equidistant { get; set; }

        public int NumberOfTimeSteps { get; set; }
    }

    public class DfsAxisEqD0 : IDfsSpatialAxis
    {
    }

    public class DfsAxisEqD2 : IDfsAxisEqD2
    {
        public eumUnit Unit { get; set; }
        public int XCount { get; set; }
        public double X0 { get; set; }
        public double Dx { get; set; }
        public int YCount { get; set; }
        public double Y0 { get; set; }
        public double Dy { get; set; }
    }

    public class DfsCustomBlock : IDfsCustomBlock
    {
        public string Name { get; set; }
        public double[] Values { get; set; }

        public double this[int index]
        {
            get { return Values[index]; }
        }
    }

    public class DfsDynamicItemInfo
    {
        public string Name { get; set; }
        public eumItem Item { get; set; }
        public eumUnit Unit { get; set; }
        public DfsSimpleType SimpleType { get; set; }
        public DataValueType ValueType { get; set; }
    }

    public class DfsItemData<T> : IDfsItemData<T>
    {
        public int Item { get; set; }
        public double Time { get; set; }
        public T[] Data { get; set; }
    }

    public class DfsFactory
    {
        public IDfsProjection CreateProjectionGeoOrigin(string wkt, double lat0, double lon0, double orientation)
        {
            return new DfsProjection { WKTString = wkt, Latitude = lat0, Longitude = lon0, Orientation = orientation };
        }

        public IDfsProjection CreateProjectionUndefined()
        {
            return new DfsProjection { WKTString = "NON-UTM" };
        }

        public IDfsTemporalAxis CreateTemporalEqCalendarAxis(eumUnit unit, DateTime start, double startOffset, double timeStep)
        {
            return new DfsTemporalAxis { Unit = unit, StartDateTime = start, StartTimeOffset = startOffset, TimeStep = timeStep, Equidistant = true };
        }

        public IDfsTemporalAxis CreateTemporalNonEqTimeAxis(eumUnit unit)
        {
            return new DfsTemporalAxis { Unit = unit };
        }

        public IDfsSpatialAxis CreateAxisEqD0()
        {
            return new DfsAxisEqD0();
        }

        public IDfsAxisEqD2 CreateAxisEqD2(eumUnit unit, int xCount, double x0, double dx, int yCount, double y0, double dy)
        {
            return new DfsAxisEqD2 { Unit = unit, XCount = xCount, X0 = x0, Dx = dx, YCount = yCount, Y0 = y0, Dy = dy };
        }

        public IDfsCustomBlock CreateCustomBlock<T>(string name, T[] values)
        {
            return new DfsCustomBlock { Name = name, Values = values.Select(v => Convert.ToDouble(v)).ToArray() };
        }
    }

    public class DfsDynamicItemBuilder
    {
        private readonly DfsDynamicItemInfo _info = new DfsDynamicItemInfo();

        public void Set(string name, eumQuantity quantity, DfsSimpleType simpleType)
        {
            _info.Name = name;
            _info.Item = quantity.Item;
            _info.Unit = quantity.Unit;
            _info.SimpleType = simpleType;
        }

        public void SetValueType(DataValueType valueType)
        {
            _info.ValueType = valueType;
        }

        /// <summary>
        /// Empty in this stub, so an item gets no spatial axis of its own; the real builder gives
        /// the item this axis.
        /// </summary>
        public void SetAxis(IDfsSpatialAxis axis)
        {
        }

        /// <summary>
        /// Empty in this stub, so the coordinates are dropped; the real builder stores them with
        /// the item.
        /// </summary>
        public void SetReferenceCoordinates(float x, float y, float z)
        {
        }

        public DfsDynamicItemInfo GetDynamicItemInfo()
        {
            return _info;
        }
    }

    public class DfsBuilder
    {
        protected readonly DfsContent Content = new DfsContent();
        protected DfsFile File;

        /// <summary>
        /// The application version is ignored and not stored here, whereas the real builder records
        /// it in the file header.
        /// </summary>
        public static DfsBuilder Create(string fileTitle, string applicationTitle, int applicationVersion)
        {
            var builder = new DfsBuilder();
            builder.Content.Title = fileTitle;
            builder.Content.ApplicationTitle = applicationTitle;
            return builder;
        }

        public float DeleteValueFloat
        {
            get { return Content.DeleteValueFloat; }
            set { Content.DeleteValueFloat = value; }
        }

        public void SetDataType(int dataType)
        {
            Content.DataType = dataType;
        }

        public void SetGeographicalProjection(IDfsProjection projection)
        {
            Content.Projection = (DfsProjection)projection;
        }

        public void SetTemporalAxis(IDfsTemporalAxis axis)
        {
            Content.TimeAxis = (DfsTemporalAxis)axis;
        }

        /// <summary>
        /// Empty in this stub, so no statistics type is kept; the real builder sets which item
        /// statistics the file holds.
        /// </summary>
        public void SetItemStatisticsType(StatType statType)
        {
        }

        public void AddCustomBlock(IDfsCustomBlock block)
        {
            Content.CustomBlocks.Add((DfsCustomBlock)block);
        }

        public DfsDynamicItemBuilder CreateDynamicItemBuilder()
        {
            return new DfsDynamicItemBuilder();
        }

        public void AddDynamicItem(DfsDynamicItemInfo info)
        {
            Content.Items.Add(info);
        }

        /// <summary>
        /// This stub only keeps the content in memory, and DfsFile saves it as JSON on Close; the
        /// real builder creates the file on disk at this point.
        /// </summary>
        public virtual void CreateFile(string path)
        {
            File = new DfsFile(path, Content);
        }

        public IDfsFile GetFile()
        {
            return File;
        }
    }

    /// <summary>
    /// An open dfs file. What is written is kept in memory and saved when the file is closed.
    /// </summary>
    public class DfsFile : IDfsFile, IDfsFileInfo
    {
        private readonly string _path;
        protected readonly DfsContent Content;

        public DfsFile(string path, DfsContent content)
        {
            _path = path;
            Content = content;
            Content.TimeAxis.NumberOfTimeSteps = Content.Steps.Count / Math.Max(1, Content.Items.Count);
        }

        public IDfsFileInfo FileInfo
        {
            get { return this; }
        }

        public IDfsTemporalAxis TimeAxis
        {
            get { return Content.TimeAxis; }
        }

        public IDfsProjection Projection
        {
            get { return Content.Projection; }
        }

        public IList<IDfsCustomBlock> CustomBlocks
        {
            get { return Content.CustomBlocks.Cast<IDfsCustomBlock>().ToList(); }
        }

        /// <summary>
        /// Writes the next item of the current time step, item after item and step after step.
        /// </summary>
        public void WriteItemTimeStepNext(double time, float[] data)
        {
            Content.Steps.Add(new DfsItemData<float> { Item = Content.Steps.Count % Content.Items.Count + 1, Time = time, Data = (float[])data.Clone() });
            Content.TimeAxis.NumberOfTimeSteps = Content.Steps.Count / Content.Items.Count;
        }

        /// <summary>
        /// Item numbers are 1-based, time step indices 0-based.
        /// </summary>
        public IDfsItemData ReadItemTimeStep(int itemNumber, int timestepIndex)
        {
            return Content.Steps[timestepIndex * Content.Items.Count + itemNumber - 1];
        }

        public void Close()
        {
            if (_path != null)
            {
                System.IO.File.WriteAllText(_path, JsonSerializer.Serialize(Content));
            }
        }

        internal static DfsContent Read(string path)
        {
            return JsonSerializer.Deserialize<DfsContent>(System.IO.File.ReadAllText(path));
        }
    }

    public static class DfsFileFactory
    {
        /// <summary>
        /// The file comes back without a path, so Close saves nothing and anything written to it
        /// stays in memory; the real call opens the file on disk for reading.
        /// </summary>
        public static IDfsFile DfsGenericOpen(string path)
        {
            return new DfsFile(null, DfsFile.Read(path));
        }

        public static Dfs2File Dfs2FileOpen(string path)
        {
            return new Dfs2File(null, DfsFile.Read(path));
        }
    }
}

namespace LANNOLOR.Generic.MikeZero.DFS.dfs123
{
    public class Dfs2Builder : DfsBuilder
    {
        public new static Dfs2Builder Create(string fileTitle, string applicationTitle, int applicationVersion)
        {
            var builder = new Dfs2Builder();
            builder.Content.Title = fileTitle;
            builder.Content.ApplicationTitle = applicationTitle;
            return builder;
        }

        public void SetSpatialAxis(IDfsAxisEqD2 axis)
        {
            Content.SpatialAxis = (DfsAxisEqD2)axis;
        }

        public void AddDynamicItem(string name, eumQuantity quantity, DfsSimpleType simpleType, DataValueType valueType)
        {
            var builder = CreateDynamicItemBuilder();
            builder.Set(name, quantity, simpleType);
            builder.SetValueType(valueType);
            AddDynamicItem(builder.GetDynamicItemInfo());
        }

        public override void CreateFile(string path)
        {
            File = new Dfs2File(path, Content);
        }
    }

    public class Dfs2File : DfsFile
    {
        public Dfs2File(string path, DfsContent content) : base(path, content)
        {
        }

        public IDfsSpatialAxis SpatialAxis
        {
            get { return Content.SpatialAxis; }
        }
    }
}
