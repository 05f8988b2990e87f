// Stands in for the value types of AssimpNet (vectors, colours, matrices, faces, texels) and its
// enumerations.
using System;
using System.Collections.Generic;

namespace Assimp
{
    public struct Vector3D
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3D(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public struct Color3D
    {
        public float R;
        public float G;
        public float B;

        public Color3D(float r, float g, float b)
        {
            R = r;
            G = g;
            B = b;
        }
    }

    public struct Color4D
    {
        public float R;
        public float G;
        public float B;
        public float A;

        public Color4D(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }
    }

    /// <summary>
    /// Row-major 4x4 matrix: rows A to D, columns 1 to 4; the translation is in A4, B4, C4.
    /// </summary>
    public struct Matrix4x4
    {
        public float A1, A2, A3, A4;
        public float B1, B2, B3, B4;
        public float C1, C2, C3, C4;
        public float D1, D2, D3, D4;

        public static Matrix4x4 Identity
        {
            get
            {
                Matrix4x4 m = new Matrix4x4();
                m.A1 = m.B2 = m.C3 = m.D4 = 1.0f;
                return m;
            }
        }
    }

    public struct Texel
    {
        public byte B;
        public byte G;
        public byte R;
        public byte A;
    }

    public sealed class Face
    {
        private readonly List<uint> m_lstIndices = new List<uint>();

        public List<uint> Indices
        {
            get { return m_lstIndices; }
        }

        public int IndexCount
        {
            get { return m_lstIndices.Count; }
        }
    }

    [Flags]
    public enum PostProcessSteps
    {
        None = 0x0,
        CalculateTangentSpace = 0x1,
        JoinIdenticalVertices = 0x2,
        MakeLeftHanded = 0x4,
        Triangulate = 0x8,
        RemoveComponent = 0x10,
        GenerateNormals = 0x20,
        GenerateSmoothNormals = 0x40,
        SplitLargeMeshes = 0x80,
        PreTransformVertices = 0x100,
        LimitBoneWeights = 0x200,
        ValidateDataStructure = 0x400,
        ImproveCacheLocality = 0x800,
        RemoveRedundantMaterials = 0x1000,
        FixInFacingNormals = 0x2000,
        SortByPrimitiveType = 0x8000,
        FindDegenerates = 0x10000,
        FindInvalidData = 0x20000,
        GenerateUVCoords = 0x40000,
        TransformUVCoords = 0x80000,
        FindInstances = 0x100000,
        OptimizeMeshes = 0x200000,
        OptimizeGraph = 0x400000,
        FlipUVs = 0x800000,
        FlipWindingOrder = 0x1000000
    }

    public enum TextureType
    {
        None,
        Diffuse,
        Specular,
        Ambient,
        Emissive,
        Height,
        Normals,
        Shininess,
        Opacity,
        Displacement,
        Lightmap,
        Reflection,
        Unknown
    }

    public enum LightSourceType
    {
        Undefined,
        Directional,
        Point,
        Spot
    }

    public class AssimpException : Exception
    {
        public AssimpException(string message)
            : base(message)
        {
        }
    }
}
