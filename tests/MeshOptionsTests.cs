/*
 * Checks that the mesh options of an MDF container survive a round trip through a PFS file, and
 * that empty input leaves their defaults in place. Each option is saved into one shared PFS
 * handle, the handle is written to disk and read back, and a fresh container loads every option
 * from that read handle. The smoothing option is both saved and loaded with the same extra
 * argument, 2. Breaker lines are checked separately, through their own text form rather than PFS.
 */
using System;
using System.IO;
using System.Linq;
using LANNOLOR.Flooding.DataModule.Mesh.MeshInterpolationData;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.PFS;
using Xunit;

namespace LANNOLOR.Flooding.DataModule.Tests
{
    public class MeshOptionsTests
    {
        [Fact]
        public void OptionsAreSavedToAPfsFileAndLoadedBack()
        {
            // A new container gives every option its defaults, so each value set below differs
            // from a default and proves that it was really stored.
            IMdfContainer saved = new FloodingDataContainer().MdfContainer;
            saved.InterpolationOptionDef.Method = InterpolationOptionDef.InterpolationMethodEnum.IDW_INTERPOLATION;
            saved.InterpolationOptionDef.SetTruncate(true, -5, 5);
            saved.InterpolationOptionDef.SetNaturalNeighborOptions(false, 250);
            saved.InterpolationOptionDef.BoundaryMethod = InterpolationOptionDef.BoundaryMethodEnum.BELONG_LINEAR;
            saved.PrioritizedDataOption.UsePrioritization = true;
            var weights = new WeightCombination { ID = "w" };
            weights.Weights.AddRange(new[] { 0.25, 0.75 });
            saved.PrioritizedDataOption.WeightCombinations.Add(weights);
            saved.TriangleSmoothingOption.Iterations = 3;
            saved.TriangleSmoothingOption.ConstrainedSmoothing = true;
            saved.TriangleAreaRefinmentOption.Factor = 2.5;
            saved.MeshEditingOption.CodeValue = 4;
            // A GUID name keeps parallel runs from sharing one file in the temp folder.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mdf");

            // All five options write into this one in-memory handle, and nothing reaches disk
            // until pfsFileWrite runs.
            IntPtr file = PFSDllWrapper.pfsFileNew();
            saved.InterpolationOptionDef.Save(file);
            saved.PrioritizedDataOption.Save(file);
            saved.TriangleSmoothingOption.Save(file, 2);
            saved.TriangleAreaRefinmentOption.Save(file);
            saved.MeshEditingOption.Save(file);
            PFSDllWrapper.pfsFileWrite(file, path);
            IntPtr read = PFSDllWrapper.pfsFileRead(path);
            IMdfContainer loaded = new FloodingDataContainer().MdfContainer;
            // Each Load reads its own values from the handle, so the loads below do not depend on
            // one another's order.
            loaded.InterpolationOptionDef.Load(read);
            loaded.PrioritizedDataOption.Load(read);
            loaded.TriangleSmoothingOption.Load(read, 2);
            loaded.TriangleAreaRefinmentOption.Load(read);
            loaded.MeshEditingOption.Load(read);

            IInterpolationOptionDef interpolation = loaded.InterpolationOptionDef;
            Assert.Equal(InterpolationOptionDef.InterpolationMethodEnum.IDW_INTERPOLATION, interpolation.Method);
            Assert.Equal(new[] { -5.0, 5.0 }, new[] { interpolation.TruncateMin, interpolation.TruncateMax });
            Assert.True(interpolation.Truncate);
            Assert.False(interpolation.NaturalNeighborExtrapolation);
            Assert.Equal(250, interpolation.NaturalNeighborBoundingWindowSize);
            Assert.Equal(InterpolationOptionDef.BoundaryMethodEnum.BELONG_LINEAR, interpolation.BoundaryMethod);
            Assert.True(loaded.PrioritizedDataOption.UsePrioritization);
            Assert.Equal("w", loaded.PrioritizedDataOption.WeightCombinations.Single().ID);
            Assert.Equal(new[] { 0.25, 0.75 }, loaded.PrioritizedDataOption.WeightCombinations.Single().Weights);
            Assert.Equal(3, loaded.TriangleSmoothingOption.Iterations);
            Assert.True(loaded.TriangleSmoothingOption.ConstrainedSmoothing);
            // ArcNodesFixed is never set on the saved option, so this checks the value it holds
            // once loaded with the argument 2.
            Assert.True(loaded.TriangleSmoothingOption.ArcNodesFixed);
            Assert.Equal(2.5, loaded.TriangleAreaRefinmentOption.Factor);
            Assert.Equal(4, loaded.MeshEditingOption.CodeValue);
            File.Delete(path);
        }

        [Fact]
        public void MissingSectionsKeepTheDefaults()
        {
            IMdfContainer loaded = new FloodingDataContainer().MdfContainer;
            // A new handle with nothing written has none of the sections that Load looks for.
            IntPtr empty = PFSDllWrapper.pfsFileNew();

            loaded.InterpolationOptionDef.Load(empty);
            loaded.TriangleSmoothingOption.Load(empty);
            loaded.MeshEditingOption.Load(empty);

            // Each expected value is the option's default, which shows that Load leaves fields
            // alone when their section is absent.
            Assert.True(loaded.InterpolationOptionDef.NaturalNeighborExtrapolation);
            Assert.Equal(10, loaded.TriangleSmoothingOption.Iterations);
            Assert.Equal(1, loaded.MeshEditingOption.CodeValue);
        }

        [Fact]
        public void BreakerLinesRoundTripAsStrings()
        {
            IBreakerLineList lines = new FloodingDataContainer().MdfContainer.BreakerLineList;
            // The string holds two lines: the first has a middle vertex at (6, 2), and the second
            // starts at x = -1.5.
            lines.FromString("2 0 0 0 10 0 2 3 1 6 2 1 -1.5 2 4 4 0");

            Assert.Equal(2, lines.Count);
            BreakerLine first = (BreakerLine)lines[0];
            Assert.Equal(new[] { 6.0, 2.0 }, new[] { first.verticies[1].X, first.verticies[1].Y });
            Assert.Equal(-1.5, ((BreakerLine)lines[1]).first.X);

            IBreakerLineList copy = new FloodingDataContainer().MdfContainer.BreakerLineList;
            copy.FromString(lines.ToString());
            // Comparing the two texts shows that ToString writes exactly what FromString reads
            // back.
            Assert.Equal(lines.ToString(), copy.ToString());
        }
    }
}
