// Stands in for the scene model of AssimpNet: scene, node tree, meshes, materials and their texture
// slots, lights, cameras and embedded textures.
using System.Collections.Generic;
using System.Linq;

namespace Assimp
{
    public class Scene
    {
        public Scene()
        {
            Meshes = new List<Mesh>();
            Materials = new List<Material>();
            Lights = new List<Light>();
            Cameras = new List<Camera>();
            Textures = new List<EmbeddedTexture>();
        }

        public Node RootNode { get; set; }
        public List<Mesh> Meshes { get; private set; }
        public List<Material> Materials { get; private set; }
        public List<Light> Lights { get; private set; }
        public List<Camera> Cameras { get; private set; }
        public List<EmbeddedTexture> Textures { get; private set; }

        public bool HasMeshes { get { return Meshes.Count > 0; } }
        public bool HasMaterials { get { return Materials.Count > 0; } }
        public bool HasLights { get { return Lights.Count > 0; } }
        public bool HasCameras { get { return Cameras.Count > 0; } }
        public bool HasTextures { get { return Textures.Count > 0; } }
        public int MeshCount { get { return Meshes.Count; } }
        public int MaterialCount { get { return Materials.Count; } }
        public int TextureCount { get { return Textures.Count; } }
    }

    public class Node
    {
        public Node(string name)
        {
            Name = name;
            Transform = Matrix4x4.Identity;
            Children = new List<Node>();
        }

        public string Name { get; set; }
        public Matrix4x4 Transform { get; set; }
        public Node Parent { get; internal set; }
        public List<Node> Children { get; private set; }
        public int[] MeshIndices { get; set; }

        public bool HasChildren { get { return Children.Count > 0; } }
        public bool HasMeshes { get { return MeshIndices != null && MeshIndices.Length > 0; } }
    }

    public class Mesh
    {
        private readonly List<Vector3D>[] m_arTextureCoords = new List<Vector3D>[8];

        public Mesh(string name)
        {
            Name = name;
            Vertices = new List<Vector3D>();
            Normals = new List<Vector3D>();
            Faces = new List<Face>();
        }

        public string Name { get; set; }
        public List<Vector3D> Vertices { get; private set; }
        public List<Vector3D> Normals { get; private set; }
        public List<Face> Faces { get; private set; }
        public int MaterialIndex { get; set; }

        public int VertexCount { get { return Vertices.Count; } }
        public bool HasVertices { get { return Vertices.Count > 0; } }
        public bool HasNormals { get { return Normals.Count > 0; } }
        public bool HasFaces { get { return Faces.Count > 0; } }

        public bool HasTextureCoords(int channelIndex)
        {
            return channelIndex >= 0 && channelIndex < m_arTextureCoords.Length
                && m_arTextureCoords[channelIndex] != null && m_arTextureCoords[channelIndex].Count > 0;
        }

        public Vector3D[] GetTextureCoords(int channelIndex)
        {
            return HasTextureCoords(channelIndex) ? m_arTextureCoords[channelIndex].ToArray() : null;
        }

        internal List<Vector3D> TextureCoordsChannel(int channelIndex)
        {
            if (m_arTextureCoords[channelIndex] == null)
                m_arTextureCoords[channelIndex] = new List<Vector3D>();
            return m_arTextureCoords[channelIndex];
        }
    }

    public struct TextureSlot
    {
        public TextureSlot(string filePath, TextureType typeOfTexture, int textureIndex, float blendFactor)
        {
            FilePath = filePath;
            TextureType = typeOfTexture;
            TextureIndex = textureIndex;
            BlendFactor = blendFactor;
        }

        public string FilePath;
        public TextureType TextureType;
        public int TextureIndex;
        public float BlendFactor;
    }

    public class Material
    {
        private readonly List<TextureSlot> m_lstTextures = new List<TextureSlot>();

        public string Name { get; set; }
        public Color4D ColorDiffuse { get; set; }
        public Color4D ColorSpecular { get; set; }
        public Color4D ColorAmbient { get; set; }
        public float Opacity { get; set; }
        /// <summary>
        /// These flags are set apart from the colours in this stub: a colour can be set while its
        /// flag stays false, as ObjReader does for newmtl. In AssimpNet they follow whether the
        /// material has that colour.
        /// </summary>
        public bool HasColorDiffuse { get; set; }
        public bool HasColorSpecular { get; set; }
        public bool HasColorAmbient { get; set; }

        public int GetTextureCount(TextureType texType)
        {
            return m_lstTextures.Count(slot => slot.TextureType == texType);
        }

        /// <summary>
        /// The texture of the given type at the given index; an empty slot when there is none.
        /// </summary>
        public TextureSlot GetTexture(TextureType texType, int texIndex)
        {
            TextureSlot[] slots = m_lstTextures.Where(slot => slot.TextureType == texType).ToArray();
            if (texIndex >= 0 && texIndex < slots.Length)
                return slots[texIndex];
            return new TextureSlot(string.Empty, texType, texIndex, 1.0f);
        }

        public TextureSlot[] GetAllTextures()
        {
            return m_lstTextures.ToArray();
        }

        /// <summary>
        /// The slot's own TextureIndex is overwritten with the count of textures of that type
        /// already added. For example, a second diffuse map gets index 1, whatever index it was
        /// built with.
        /// </summary>
        public void AddMaterialTexture(TextureSlot texture)
        {
            texture.TextureIndex = GetTextureCount(texture.TextureType);
            m_lstTextures.Add(texture);
        }
    }

    public class Light
    {
        public string Name { get; set; }
        public LightSourceType LightType { get; set; }
        public Vector3D Position { get; set; }
        public Vector3D Direction { get; set; }
        public Color3D ColorDiffuse { get; set; }
        public Color3D ColorSpecular { get; set; }
        public Color3D ColorAmbient { get; set; }
        public float AngleInnerCone { get; set; }
        public float AngleOuterCone { get; set; }
        public float AttenuationConstant { get; set; }
        public float AttenuationLinear { get; set; }
        public float AttenuationQuadratic { get; set; }
    }

    public class Camera
    {
        public string Name { get; set; }
        public Vector3D Position { get; set; }
        public Vector3D Direction { get; set; }
        public Vector3D Up { get; set; }
        public float FieldOfview { get; set; }
        public float ClipPlaneNear { get; set; }
        public float ClipPlaneFar { get; set; }
        public float AspectRatio { get; set; }
    }

    public abstract class EmbeddedTexture
    {
        public abstract bool IsCompressed { get; }
    }

    public sealed class UncompressedTexture : EmbeddedTexture
    {
        public UncompressedTexture(int width, int height, Texel[] data)
        {
            Width = width;
            Height = height;
            Data = data;
        }

        public override bool IsCompressed { get { return false; } }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public Texel[] Data { get; private set; }
        public bool HasData { get { return Data != null && Data.Length > 0; } }
    }

    public sealed class CompressedTexture : EmbeddedTexture
    {
        public CompressedTexture(string formatHint, byte[] data)
        {
            FormatHint = formatHint;
            Data = data;
        }

        public override bool IsCompressed { get { return true; } }
        public string FormatHint { get; private set; }
        public byte[] Data { get; private set; }
        public bool HasData { get { return Data != null && Data.Length > 0; } }
    }
}
