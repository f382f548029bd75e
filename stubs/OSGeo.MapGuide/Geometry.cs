// Map server stand-in: geometry (through NetTopologySuite), its binary form, coordinate systems.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace OSGeo.MapGuide
{
    public class MgCoordinate
    {
        internal readonly Coordinate C;
        internal MgCoordinate(Coordinate c) { C = c; }
        public double GetX() { return C.X; }
        public double GetY() { return C.Y; }
        public double X { get { return C.X; } }
        public double Y { get { return C.Y; } }
    }

    public class MgCoordinateCollection : MgCollection<MgCoordinate>
    {
        internal Coordinate[] ToArray() { return Items.Select(c => c.C.Copy()).ToArray(); }
    }

    public class MgGeometry
    {
        internal readonly Geometry Geometry;
        internal MgGeometry(Geometry geometry) { Geometry = geometry; }

        internal static MgGeometry Wrap(Geometry g)
        {
            if (g is Point) return new MgPoint(g);
            if (g is LinearRing) return new MgLinearRing(g);
            if (g is LineString) return new MgLineString(g);
            if (g is Polygon) return new MgPolygon(g);
            // Every other geometry type, multi-part ones included, is wrapped as MgMultiGeometry
            // here, whereas MapGuide has separate MgMultiPoint, MgMultiLineString and
            // MgMultiPolygon classes.
            return new MgMultiGeometry(g);
        }

        internal static MgGeometry FromWkb(byte[] wkb) { return Wrap(new WKBReader().Read(wkb)); }

        /// <summary>
        /// The measure argument is ignored, so the offset is always in the geometry's own units,
        /// whereas MapGuide uses a given measure to buffer by true distance.
        /// </summary>
        public MgGeometry Buffer(double offset, MgMeasure measure) { return Wrap(Geometry.Buffer(offset)); }
        public MgGeometry Transform(MgTransform transform) { return Wrap(transform.Apply(Geometry)); }
        public override string ToString() { return Geometry.AsText(); }
    }

    public class MgPoint : MgGeometry
    {
        internal MgPoint(Geometry g) : base(g) { }
        public MgCoordinate GetCoordinate() { return new MgCoordinate(Geometry.Coordinate); }
    }

    public class MgLineString : MgGeometry { internal MgLineString(Geometry g) : base(g) { } }
    public class MgLinearRing : MgGeometry { internal MgLinearRing(Geometry g) : base(g) { } }
    public class MgPolygon : MgGeometry { internal MgPolygon(Geometry g) : base(g) { } }
    public class MgMultiGeometry : MgGeometry { internal MgMultiGeometry(Geometry g) : base(g) { } }

    public class MgLinearRingCollection : MgCollection<MgLinearRing>
    {
    }

    public class MgGeometryCollection : MgCollection<MgGeometry>
    {
    }

    public class MgGeometryFactory
    {
        private static readonly GeometryFactory Factory = new GeometryFactory();

        public MgCoordinate CreateCoordinateXY(double x, double y) { return new MgCoordinate(new Coordinate(x, y)); }
        public MgPoint CreatePoint(MgCoordinate coordinate) { return new MgPoint(Factory.CreatePoint(coordinate.C.Copy())); }
        public MgLineString CreateLineString(MgCoordinateCollection coordinates) { return new MgLineString(Factory.CreateLineString(coordinates.ToArray())); }
        public MgLinearRing CreateLinearRing(MgCoordinateCollection coordinates) { return new MgLinearRing(Factory.CreateLinearRing(coordinates.ToArray())); }

        public MgPolygon CreatePolygon(MgLinearRing outerRing, MgLinearRingCollection innerRings)
        {
            var holes = innerRings == null ? new LinearRing[0] : innerRings.Select(r => (LinearRing)r.Geometry).ToArray();
            return new MgPolygon(Factory.CreatePolygon((LinearRing)outerRing.Geometry, holes));
        }

        public MgMultiGeometry CreateMultiGeometry(MgGeometryCollection geometries)
        {
            return new MgMultiGeometry(Factory.CreateGeometryCollection(geometries.Select(g => g.Geometry).ToArray()));
        }
    }

    /// <summary>Reads and writes geometry in the binary form the feature data holds (WKB).</summary>
    public class MgAgfReaderWriter
    {
        public MgGeometry Read(MgByteReader agf) { return MgGeometry.FromWkb(agf.Bytes); }
        public MgByteReader Write(MgGeometry geometry) { return new MgByteReader(new WKBWriter().Write(geometry.Geometry), MgMimeType.Agf); }
    }

    public abstract class MgTransform
    {
        internal abstract Geometry Apply(Geometry geometry);
    }

    public class MgMeasure { }

    /// <summary>A coordinate system known by its WKT; only what the code calls: its code, its units, identity transforms.</summary>
    public class MgCoordinateSystem
    {
        internal readonly string Wkt;
        internal MgCoordinateSystem(string wkt) { Wkt = wkt ?? ""; }

        internal bool IsGeographic { get { return Wkt.TrimStart().StartsWith("GEOGCS", StringComparison.OrdinalIgnoreCase); } }

        public string GetCsCode()
        {
            // The code returned is the first quoted name in the WKT, or XY-M when nothing matches,
            // whereas MapGuide returns the coordinate system's library code.
            var name = Regex.Match(Wkt, "^\\s*[A-Z_]+\\[\\s*\"([^\"]*)\"");
            return name.Success ? name.Groups[1].Value : "XY-M";
        }

        /// <summary>Meters to the system's units: degrees along the equator for a geographic system, else the system's meters.</summary>
        public double ConvertMetersToCoordinateSystemUnits(double meters) { return IsGeographic ? meters / 111319.49079327357 : meters; }
        public MgCoordinateSystemMeasure GetMeasure() { return new MgCoordinateSystemMeasure(); }
    }

    public class MgCoordinateSystemMeasure : MgMeasure { }

    public class MgCoordinateSystemTransform : MgTransform
    {
        private readonly MgCoordinateSystem _source, _target;

        internal MgCoordinateSystemTransform(MgCoordinateSystem source, MgCoordinateSystem target) { _source = source; _target = target; }

        internal override Geometry Apply(Geometry geometry)
        {
            // This stub only supports a transform between identical WKT, and it returns a copy of
            // the geometry, whereas MapGuide reprojects between different systems.
            if (_source.Wkt != _target.Wkt)
                throw new MgException("Transform between different coordinate systems is not available in this stand-in.");
            return geometry.Copy();
        }
    }

    public class MgCoordinateSystemFactory
    {
        public MgCoordinateSystem Create(string wkt) { return new MgCoordinateSystem(wkt); }
        public MgCoordinateSystemTransform GetTransform(MgCoordinateSystem source, MgCoordinateSystem target) { return new MgCoordinateSystemTransform(source, target); }
    }
}
