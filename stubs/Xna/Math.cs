// Stand-in for XNA Framework 3.1: math types (Vector2, Vector3, Matrix, Quaternion, MathHelper, Color, Rectangle, BoundingSphere, Ray).
using System;
using System.Runtime.CompilerServices;
using N = System.Numerics;

namespace Microsoft.Xna.Framework
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y) { X = x; Y = y; }

        public static Vector2 Zero => new Vector2(0f, 0f);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        internal Vector3(N.Vector3 v) { X = v.X; Y = v.Y; Z = v.Z; }
        internal N.Vector3 ToNumerics() => new N.Vector3(X, Y, Z);

        public static Vector3 Zero => new Vector3(0f, 0f, 0f);
        public static Vector3 One => new Vector3(1f, 1f, 1f);
        public static Vector3 Up => new Vector3(0f, 1f, 0f);
        public static Vector3 Right => new Vector3(1f, 0f, 0f);
        public static Vector3 Forward => new Vector3(0f, 0f, -1f);

        public float Length() => ToNumerics().Length();
        public float LengthSquared() => ToNumerics().LengthSquared();

        public void Normalize()
        {
            float scale = 1f / Length();
            X *= scale; Y *= scale; Z *= scale;
        }

        public static float Dot(Vector3 a, Vector3 b) => N.Vector3.Dot(a.ToNumerics(), b.ToNumerics());
        public static Vector3 Reflect(Vector3 vector, Vector3 normal) => new Vector3(N.Vector3.Reflect(vector.ToNumerics(), normal.ToNumerics()));
        public static Vector3 Transform(Vector3 position, Matrix matrix) => new Vector3(N.Vector3.Transform(position.ToNumerics(), matrix.ToNumerics()));
        public static Vector3 TransformNormal(Vector3 normal, Matrix matrix) => new Vector3(N.Vector3.TransformNormal(normal.ToNumerics(), matrix.ToNumerics()));

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator -(Vector3 v) => new Vector3(-v.X, -v.Y, -v.Z);
        public static Vector3 operator *(Vector3 v, float s) => new Vector3(v.X * s, v.Y * s, v.Z * s);
        public static Vector3 operator /(Vector3 v, float s) => new Vector3(v.X / s, v.Y / s, v.Z / s);
        public static bool operator ==(Vector3 a, Vector3 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public override bool Equals(object obj) => obj is Vector3 v && this == v;
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
    }

    public struct Quaternion
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        /// <summary>
        /// Only this internal constructor exists, so outside code cannot build a Quaternion from
        /// four floats as XNA's public constructor allows.
        /// </summary>
        internal Quaternion(N.Quaternion q) { X = q.X; Y = q.Y; Z = q.Z; W = q.W; }
        internal N.Quaternion ToNumerics() => new N.Quaternion(X, Y, Z, W);

        public static Quaternion Identity => new Quaternion(N.Quaternion.Identity);

        public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll) => new Quaternion(N.Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll));
    }

    public struct Matrix
    {
        // Same field order as System.Numerics.Matrix4x4, so the two convert by reinterpretation.
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        internal static Matrix From(N.Matrix4x4 m) => Unsafe.As<N.Matrix4x4, Matrix>(ref m);
        internal N.Matrix4x4 ToNumerics() => Unsafe.As<Matrix, N.Matrix4x4>(ref Unsafe.AsRef(in this));

        public static Matrix Identity => From(N.Matrix4x4.Identity);

        public Vector3 Forward => new Vector3(-M31, -M32, -M33);

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
            => From(N.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance));

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
            => From(N.Matrix4x4.CreateLookAt(cameraPosition.ToNumerics(), cameraTarget.ToNumerics(), cameraUpVector.ToNumerics()));

        // The forward vector matters only when the camera sits on the object. There XNA takes
        // -cameraForwardVector, or Vector3.Forward when it is null; Matrix4x4 takes minus what it
        // is given, so null is passed on as -Vector3.Forward.
        public static Matrix CreateBillboard(Vector3 objectPosition, Vector3 cameraPosition, Vector3 cameraUpVector, Vector3? cameraForwardVector)
            => From(N.Matrix4x4.CreateBillboard(objectPosition.ToNumerics(), cameraPosition.ToNumerics(), cameraUpVector.ToNumerics(),
                (cameraForwardVector ?? -Vector3.Forward).ToNumerics()));

        public static Matrix CreateFromYawPitchRoll(float yaw, float pitch, float roll) => From(N.Matrix4x4.CreateFromYawPitchRoll(yaw, pitch, roll));
        public static Matrix CreateFromQuaternion(Quaternion quaternion) => From(N.Matrix4x4.CreateFromQuaternion(quaternion.ToNumerics()));
        public static Matrix CreateRotationY(float radians) => From(N.Matrix4x4.CreateRotationY(radians));
        public static Matrix CreateRotationZ(float radians) => From(N.Matrix4x4.CreateRotationZ(radians));
        public static Matrix CreateScale(Vector3 scales) => From(N.Matrix4x4.CreateScale(scales.ToNumerics()));
        public static Matrix CreateTranslation(Vector3 position) => From(N.Matrix4x4.CreateTranslation(position.ToNumerics()));

        public static Matrix Invert(Matrix matrix)
        {
            N.Matrix4x4.Invert(matrix.ToNumerics(), out N.Matrix4x4 result);
            return From(result);
        }

        public static Matrix operator *(Matrix a, Matrix b) => From(a.ToNumerics() * b.ToNumerics());
    }

    public static class MathHelper
    {
        public static float ToRadians(float degrees) => degrees * (MathF.PI / 180f);
        public static float ToDegrees(float radians) => radians * (180f / MathF.PI);
    }

    public struct Color
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public Color(byte r, byte g, byte b) : this(r, g, b, 255) { }
        public Color(byte r, byte g, byte b, byte a) { R = r; G = g; B = b; A = a; }

        public static Color White => new Color(255, 255, 255);
        public static Color Black => new Color(0, 0, 0);
        public static Color Green => new Color(0, 128, 0);
        public static Color Red => new Color(255, 0, 0);

        public Vector3 ToVector3() => new Vector3(R / 255f, G / 255f, B / 255f);
    }

    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
    }

    public struct BoundingSphere
    {
        public Vector3 Center;
        public float Radius;

        public BoundingSphere(Vector3 center, float radius) { Center = center; Radius = radius; }
    }

    public struct Ray
    {
        public Vector3 Position;
        public Vector3 Direction;

        public Ray(Vector3 position, Vector3 direction) { Position = position; Direction = direction; }

        // XNA's test: 0 when the origin is inside, null when the sphere lies behind or beside the
        // ray, else the distance along Direction (taken as a unit vector) to the first hit.
        public float? Intersects(BoundingSphere sphere)
        {
            Vector3 toCenter = sphere.Center - Position;
            float distanceSquared = toCenter.LengthSquared();
            float radiusSquared = sphere.Radius * sphere.Radius;
            if (distanceSquared <= radiusSquared)
                return 0f;
            float along = Vector3.Dot(toCenter, Direction);
            if (along < 0f)
                return null;
            float missSquared = distanceSquared - along * along;
            if (missSquared > radiusSquared)
                return null;
            return along - MathF.Sqrt(radiusSquared - missSquared);
        }
    }
}
