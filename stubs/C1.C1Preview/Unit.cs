// Replacement for the commercial C1 document component (C1.C1Preview), written for this project:
// a length in millimetres, or "auto".
using System;

namespace C1.C1Preview
{
    /// <summary>Units a <see cref="Unit"/> can be given in.</summary>
    public enum UnitTypeEnum
    {
        Millimeter,
        Mm = Millimeter
    }

    /// <summary>
    /// A length such as a margin, a table width or a line width. Besides fixed lengths there is
    /// <see cref="Auto"/> (size from the content) and, inside this library, the width of the parent.
    /// </summary>
    public struct Unit
    {
        private const double PointsPerMillimeter = 72.0 / 25.4;

        private readonly double value;
        private readonly UnitKind kind;

        public Unit(double value, UnitTypeEnum units)
            : this(value, UnitKind.Fixed)
        {
            if (units != UnitTypeEnum.Millimeter)
            {
                throw new ArgumentOutOfRangeException(nameof(units));
            }
        }

        private Unit(double value, UnitKind kind)
        {
            this.value = value;
            this.kind = kind;
        }

        internal enum UnitKind : byte
        {
            Fixed,
            Auto,
            Parent
        }

        /// <summary>Size taken from the content.</summary>
        public static Unit Auto => new Unit(0, UnitKind.Auto);

        /// <summary>The width of a thin line (0.18 mm, about half a point).</summary>
        public static Unit LineWidth => new Unit(0.18, UnitKind.Fixed);

        /// <summary>The length in millimetres (0 when it is not a fixed length).</summary>
        public double Value => value;

        /// <summary>The full width of the parent (the default width of a table).</summary>
        internal static Unit Parent => new Unit(0, UnitKind.Parent);

        internal UnitKind Kind => kind;

        internal bool IsFixed => kind == UnitKind.Fixed;

        internal bool IsAuto => kind == UnitKind.Auto;

        internal static Unit FromMillimeters(double millimeters) => new Unit(millimeters, UnitKind.Fixed);

        internal static Unit Create(double value, UnitKind kind) => new Unit(value, kind);

        /// <summary>The length in points (1/72 inch).</summary>
        internal double ToPoints()
        {
            if (kind != UnitKind.Fixed)
            {
                throw new InvalidOperationException("An automatic length has no size of its own.");
            }

            return value * PointsPerMillimeter;
        }
    }
}
