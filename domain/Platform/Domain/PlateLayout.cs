using System;
using System.Collections.Generic;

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
    }

    /// <summary>
    /// A sample with its dilution (1:Dilution) or concentration in Unit, and the groups it
    /// belongs to.
    /// </summary>
    public class Sample
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public SampleType SampleType { get; set; }

        public decimal Dilution { get; set; } = 1;

        public decimal Concentration { get; set; }

        public string Unit { get; set; }

        public List<SampleGroup> Groups { get; set; } = new List<SampleGroup>();
    }

    public class SampleGroup
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }
    }
}
