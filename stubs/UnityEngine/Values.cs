// A stand-in for the Unity engine, which does not run here: its value types, with only the
// fields, constructors and conversions that the library, its example and its tests use.
using System;

namespace UnityEngine
{
    public struct Vector2Int
    {
        public int x, y;
    }

    public struct Vector2
    {
        public float x, y;
    }

    public struct Vector3Int
    {
        public int x, y, z;
    }

    public struct Vector3
    {
        public float x, y, z;
    }

    public struct Vector4
    {
        public float x, y, z, w;
    }

    public struct Quaternion
    {
        public float x, y, z, w;
    }

    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    public struct BoneWeight1
    {
        public int boneIndex;
        public float weight;
    }

    public struct BoundingSphere
    {
        public Vector3 position;
        public float radius;
    }

    public struct Bounds
    {
        public Vector3 center, size;
    }

    public struct BoundsInt
    {
        public Vector3Int position, size;
    }

    public struct Color
    {
        public float r, g, b, a;

        // Each channel is clamped to 0..1 and scaled to 0..255, as the engine converts colours.
        public static implicit operator Color32(Color color)
        {
            return new Color32 { r = ToByte(color.r), g = ToByte(color.g), b = ToByte(color.b), a = ToByte(color.a) };
        }

        public static implicit operator Color(Color32 color)
        {
            return new Color { r = color.r / 255f, g = color.g / 255f, b = color.b / 255f, a = color.a / 255f };
        }

        private static byte ToByte(float channel)
        {
            return (byte)MathF.Round(Math.Clamp(channel, 0f, 1f) * 255f);
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
    }

    public struct LayerMask
    {
        public int value;
    }

    public struct Plane
    {
        public Vector3 normal;
        public float distance;

        /// <summary>
        /// Unity's Plane constructor normalizes the normal; this one stores it as given.
        /// </summary>
        public Plane(Vector3 normal, float distance)
        {
            this.normal = normal;
            this.distance = distance;
        }
    }

    public struct Pose
    {
        public Vector3 position;
        public Quaternion rotation;
    }

    public struct RangeInt
    {
        public int start, length;
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        /// <summary>
        /// Unity's Ray constructor normalizes the direction; this one stores it as given.
        /// </summary>
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }
    }

    public struct Ray2D
    {
        public Vector2 origin, direction;

        /// <summary>
        /// Unity normalizes this direction too; here it is stored as given.
        /// </summary>
        public Ray2D(Vector2 origin, Vector2 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct RectInt
    {
        public int x, y, width, height;

        public RectInt(int x, int y, int width, int height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Resolution
    {
        public int width, height;
    }
}
