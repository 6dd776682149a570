using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimerel.MIP.Platform.Domain
{
    public enum PlateTemplateType
    {
        Microplate,
        Cuvette,
        NAreas,
        Probechip,
        Verification
    }

    public enum SampleType
    {
        Undefined,
        Empty,
        Blank,
        Standard,
        WorkingStandard,
        Control,
        QC,
        Unknown,
        Diluted,
        NonDiluted,
        Linearity
    }

    /// <summary>
    /// The plates of a session with the samples placed in their wells.
    /// </summary>
    public class PlateLayout
    {
        public PlateTemplate DefaultPlateTemplate { get; set; }

        public List<Plate> Plates { get; set; } = new List<Plate>();
    }

    /// <summary>
    /// Geometry of a plate type: WellCountX columns by WellCountY rows.
    /// </summary>
    public class PlateTemplate
    {
        public string Name { get; set; }

        public PlateTemplateType Type { get; set; }

        public int WellCountX { get; set; }

        public int WellCountY { get; set; }

        /// <summary>
        /// Height of the plate in millimetres.
        /// </summary>
        public decimal PhysicalSizeZ { get; set; }

        /// <summary>
        /// Depth of a well in millimetres.
        /// </summary>
        public decimal WellDepth { get; set; }

        /// <summary>
        /// Diameter of a well's bottom in millimetres.
        /// </summary>
        public decimal WellBottomDiameter { get; set; }

        public int GetWellCount()
        {
            return WellCountX * WellCountY;
        }
    }

    public class Plate
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public int PlateNumber { get; set; }

        public PlateTemplate PlateTemplate { get; set; }

        public List<Well> Wells { get; set; } = new List<Well>();
    }

    /// <summary>
    /// A well at zero-based column WellLocationX and row WellLocationY; empty when no replicate of
    /// a sample is placed in it.
    /// </summary>
    public class Well
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public int WellLocationX { get; set; }

        public int WellLocationY { get; set; }

        public Replicate Replicate { get; set; }

        public Sample GetFirstSample()
        {
            return Replicate?.Sample;
        }
    }

    /// <summary>
    /// One placement of a sample; a sample measured in several wells has a replicate in each.
    /// </summary>
    public class Replicate
    {
        public string Name { get; set; }

        public Sample Sample { get; set; }

        /// <summary>
        /// The well of the layout that holds this replicate; null when none does.
        /// </summary>
        public Well GetWell(PlateLayout plateLayout)
        {
            return plateLayout.Plates.SelectMany(x => x.Wells).FirstOrDefault(x => ReferenceEquals(x.Replicate, this));
        }
    }

    /// <summary>
    /// What a replicate holds.
    /// </summary>
    public abstract class ReplicateContent
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }
    }

    /// <summary>
    /// A sample with its dilution (1:Dilution) or concentration in Unit, and the groups it
    /// belongs to.
    /// </summary>
    public class Sample : ReplicateContent
    {
        public SampleType SampleType { get; set; }

        public decimal Dilution { get; set; } = 1;

        public decimal Concentration { get; set; }

        public string Unit { get; set; }

        public List<SampleGroup> Groups { get; set; } = new List<SampleGroup>();

        /// <summary>
        /// The first well holding a replicate of this sample, taking plates by number, then rows
        /// from the top and columns from the left; plate is that well's plate. Both are null when
        /// the sample is in no well.
        /// </summary>
        public Well GetTopLeftWell(PlateLayout plateLayout, out Plate plate)
        {
            plate = null;
            foreach (Plate candidate in plateLayout.Plates.OrderBy(x => x.PlateNumber))
            {
                Well well = candidate.Wells
                    .Where(x => x.Replicate != null && ReferenceEquals(x.Replicate.Sample, this))
                    .OrderBy(x => x.WellLocationY)
                    .ThenBy(x => x.WellLocationX)
                    .FirstOrDefault();
                if (well != null)
                {
                    plate = candidate;
                    return well;
                }
            }

            return null;
        }
    }

    public class SampleGroup
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }
    }
}
