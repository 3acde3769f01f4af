// Stand-in for the host program's geometry types (DentalBaseDotNet), which are not here.
// Only the members that the library calls; the maths is done for real.
using System;
using System.Numerics;

namespace DentalBaseDotNet
{
    public struct Vec3
    {
        public double X;
        public double Y;
        public double Z;

        internal Vec3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vec3 AxisX => new Vec3(1, 0, 0);
        public static Vec3 AxisY => new Vec3(0, 1, 0);
        public static Vec3 AxisZ => new Vec3(0, 0, 1);

        public bool isNaN_Or_Infinity => !(IsFinite(X) && IsFinite(Y) && IsFinite(Z));

        private static bool IsFinite(double d) => !double.IsNaN(d) && !double.IsInfinity(d);

        public bool isZeroVector => X == 0 && Y == 0 && Z == 0;

        public void Normalize()
        {
            this = GetNormalized();
        }

        public Vec3 GetNormalized()
        {
            double length = Math.Sqrt(Dot(this));
            return new Vec3(X / length, Y / length, Z / length);
        }

        internal double Dot(Vec3 b)
        {
            return X * b.X + Y * b.Y + Z * b.Z;
        }

        public Vec3 Cross(Vec3 b)
        {
            return new Vec3(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);
        }

        public static Vec3 operator -(Vec3 a) => new Vec3(-a.X, -a.Y, -a.Z);
    }

    /// <summary>
    /// Axis-aligned box; the default value is the empty box. The constructor is for the plug-ins that
    /// set a scan volume.
    /// </summary>
    public struct ABox3
    {
        private readonly bool m_isSet;
        private readonly Vec3 m_min;
        private readonly Vec3 m_max;

        public ABox3(Vec3 min, Vec3 max)
        {
            m_min = min;
            m_max = max;
            m_isSet = true;
        }

        public bool IsEmpty => !m_isSet;

        public Vec3 Center => new Vec3((m_min.X + m_max.X) / 2, (m_min.Y + m_max.Y) / 2, (m_min.Z + m_max.Z) / 2);
    }

    /// <summary>
    /// Transform for column vectors (matrix * vector), held as a System.Numerics matrix for row vectors.
    /// </summary>
    public struct Matrix4
    {
        private Matrix4x4 m_rowForm;

        public static Matrix4 Identity => new Matrix4 { m_rowForm = Matrix4x4.Identity };

        public static Matrix4 Rotation(Vec3 axis, double angle)
        {
            var a = axis.GetNormalized();
            return new Matrix4 { m_rowForm = Matrix4x4.CreateFromAxisAngle(new Vector3((float)a.X, (float)a.Y, (float)a.Z), (float)angle) };
        }

        public static Matrix4 operator *(Matrix4 a, Matrix4 b) => new Matrix4 { m_rowForm = b.m_rowForm * a.m_rowForm };

        public static Vec3 operator *(Matrix4 m, Vec3 v)
        {
            var r = Vector3.Transform(new Vector3((float)v.X, (float)v.Y, (float)v.Z), m.m_rowForm);
            return new Vec3(r.X, r.Y, r.Z);
        }
    }

    public struct CPlane
    {
        private readonly Vec3 m_normal;

        /// <summary>
        /// The distance from the origin does not change how a vector projects, so it is not kept.
        /// </summary>
        public CPlane(Vec3 normal, double distance)
        {
            m_normal = normal.GetNormalized();
        }

        public Vec3 projectVector(Vec3 v)
        {
            double d = m_normal.Dot(v);
            return new Vec3(v.X - m_normal.X * d, v.Y - m_normal.Y * d, v.Z - m_normal.Z * d);
        }
    }
}
