// Stands in for Assimp.AssimpImporter of AssimpNet, which reads many 3D formats through the native
// Open Asset Import Library. This replacement reads Wavefront OBJ files (positions, texture
// coordinates, normals, faces, groups by material) with the materials of their MTL libraries
// (colours, opacity, diffuse and specular maps); any other format is refused with an
// AssimpException.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Assimp.Configs;

namespace Assimp
{
    public class AssimpImporter : IDisposable
    {
        private readonly Dictionary<string, PropertyConfig> m_dicConfigs = new Dictionary<string, PropertyConfig>();

        /// <summary>
        /// The config is stored by name, replacing any earlier one with the same name, but nothing
        /// in this stub reads it back, so settings such as the smoothing angle have no effect;
        /// AssimpNet passes them on to the native importer for the import.
        /// </summary>
        public void SetConfig(PropertyConfig config)
        {
            m_dicConfigs[config.Name] = config;
        }

        public bool IsImportFormatSupported(string format)
        {
            return string.Equals(format.TrimStart('.'), "obj", StringComparison.OrdinalIgnoreCase);
        }

        public Scene ImportFile(string file, PostProcessSteps postProcessFlags)
        {
            if (!File.Exists(file))
                throw new FileNotFoundException("File not found", file);
            if (!IsImportFormatSupported(Path.GetExtension(file)))
                throw new AssimpException("Error importing file: no importer for the format of " + file);

            Scene scene = new ObjReader(file).Read();
            // This stub applies only triangulation and normal generation and ignores every other
            // post-process flag, whereas AssimpNet runs each step that is requested.
            if ((postProcessFlags & PostProcessSteps.Triangulate) != 0)
                Triangulate(scene);
            if ((postProcessFlags & (PostProcessSteps.GenerateNormals | PostProcessSteps.GenerateSmoothNormals)) != 0)
                GenerateNormals(scene);
            return scene;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Splits every polygon of more than three corners into a fan of triangles.
        /// </summary>
        private static void Triangulate(Scene scene)
        {
            foreach (Mesh mesh in scene.Meshes)
            {
                List<Face> faces = new List<Face>();
                foreach (Face face in mesh.Faces)
                {
                    if (face.IndexCount <= 3)
                    {
                        faces.Add(face);
                        continue;
                    }
                    for (int i = 1; i + 1 < face.IndexCount; i++)
                    {
                        Face triangle = new Face();
                        triangle.Indices.Add(face.Indices[0]);
                        triangle.Indices.Add(face.Indices[i]);
                        triangle.Indices.Add(face.Indices[i + 1]);
                        faces.Add(triangle);
                    }
                }
                mesh.Faces.Clear();
                mesh.Faces.AddRange(faces);
            }
        }

        /// <summary>
        /// Gives a mesh without normals the normal of its face at each corner.
        /// </summary>
        private static void GenerateNormals(Scene scene)
        {
            foreach (Mesh mesh in scene.Meshes)
            {
                if (mesh.HasNormals)
                    continue;
                Vector3D[] normals = new Vector3D[mesh.VertexCount];
                foreach (Face face in mesh.Faces)
                {
                    if (face.IndexCount < 3)
                        continue;
                    Vector3D a = mesh.Vertices[(int)face.Indices[0]];
                    Vector3D b = mesh.Vertices[(int)face.Indices[1]];
                    Vector3D c = mesh.Vertices[(int)face.Indices[2]];
                    float ux = b.X - a.X, uy = b.Y - a.Y, uz = b.Z - a.Z;
                    float vx = c.X - a.X, vy = c.Y - a.Y, vz = c.Z - a.Z;
                    // GenerateSmoothNormals gets the same flat face normals as GenerateNormals
                    // here, and no smoothing angle is used; in Assimp, smooth normals average the
                    // normals of the faces that meet at a vertex.
                    float nx = uy * vz - uz * vy, ny = uz * vx - ux * vz, nz = ux * vy - uy * vx;
                    float length = (float)Math.Sqrt(nx * nx + ny * ny + nz * nz);
                    Vector3D normal = length > 0 ? new Vector3D(nx / length, ny / length, nz / length) : new Vector3D(0, 0, 0);
                    foreach (uint index in face.Indices)
                        normals[index] = normal;
                }
                mesh.Normals.AddRange(normals);
            }
        }

        private class ObjReader
        {
            private readonly string m_strFile;
            private readonly List<Vector3D> m_lstPositions = new List<Vector3D>();
            private readonly List<Vector3D> m_lstTexCoords = new List<Vector3D>();
            private readonly List<Vector3D> m_lstNormals = new List<Vector3D>();
            private readonly Dictionary<string, int> m_dicMaterialIndices = new Dictionary<string, int>();
            private readonly Scene m_refScene = new Scene();
            private Mesh m_refMesh;
            private string m_strGroupName = "defaultobject";

            public ObjReader(string strFile)
            {
                m_strFile = strFile;
            }

            public Scene Read()
            {
                int iMaterial = -1;
                foreach (string strRawLine in File.ReadAllLines(m_strFile))
                {
                    string[] parts = Split(strRawLine);
                    if (parts.Length == 0)
                        continue;
                    switch (parts[0])
                    {
                        case "v":
                            m_lstPositions.Add(ReadVector(parts));
                            break;
                        case "vt":
                            m_lstTexCoords.Add(ReadVector(parts));
                            break;
                        case "vn":
                            m_lstNormals.Add(ReadVector(parts));
                            break;
                        case "o":
                        case "g":
                            m_strGroupName = parts.Length > 1 ? string.Join(" ", parts, 1, parts.Length - 1) : m_strGroupName;
                            m_refMesh = null;
                            break;
                        case "mtllib":
                            for (int i = 1; i < parts.Length; i++)
                                ReadMaterialLibrary(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(m_strFile)), parts[i]));
                            break;
                        case "usemtl":
                            iMaterial = parts.Length > 1 && m_dicMaterialIndices.ContainsKey(parts[1]) ? m_dicMaterialIndices[parts[1]] : -1;
                            m_refMesh = null;
                            break;
                        case "f":
                            ReadFace(parts, iMaterial);
                            break;
                    }
                }

                // Meshes without a known material share a default grey one.
                int iDefaultMaterial = -1;
                foreach (Mesh mesh in m_refScene.Meshes)
                {
                    if (mesh.MaterialIndex >= 0)
                        continue;
                    if (iDefaultMaterial < 0)
                    {
                        m_refScene.Materials.Add(new Material { Name = "DefaultMaterial", ColorDiffuse = new Color4D(0.6f, 0.6f, 0.6f, 1.0f), HasColorDiffuse = true, Opacity = 1.0f });
                        iDefaultMaterial = m_refScene.Materials.Count - 1;
                    }
                    mesh.MaterialIndex = iDefaultMaterial;
                }

                // Every mesh hangs directly from one root node that has no children, whereas
                // Assimp's OBJ importer builds a child node for each object or group.
                Node root = new Node(Path.GetFileName(m_strFile));
                int[] meshIndices = new int[m_refScene.Meshes.Count];
                for (int i = 0; i < meshIndices.Length; i++)
                    meshIndices[i] = i;
                root.MeshIndices = meshIndices;
                m_refScene.RootNode = root;
                return m_refScene;
            }

            private void ReadFace(string[] parts, int iMaterial)
            {
                if (m_refMesh == null)
                {
                    m_refMesh = new Mesh(m_strGroupName) { MaterialIndex = iMaterial };
                    m_refScene.Meshes.Add(m_refMesh);
                }

                Face face = new Face();
                for (int i = 1; i < parts.Length; i++)
                {
                    string[] refs = parts[i].Split('/');
                    m_refMesh.Vertices.Add(m_lstPositions[ResolveIndex(refs[0], m_lstPositions.Count)]);
                    if (refs.Length > 1 && refs[1].Length > 0)
                        m_refMesh.TextureCoordsChannel(0).Add(m_lstTexCoords[ResolveIndex(refs[1], m_lstTexCoords.Count)]);
                    if (refs.Length > 2 && refs[2].Length > 0)
                        m_refMesh.Normals.Add(m_lstNormals[ResolveIndex(refs[2], m_lstNormals.Count)]);
                    face.Indices.Add((uint)(m_refMesh.Vertices.Count - 1));
                }
                m_refMesh.Faces.Add(face);
            }

            private void ReadMaterialLibrary(string strPath)
            {
                if (!File.Exists(strPath))
                    return;

                Material material = null;
                foreach (string strRawLine in File.ReadAllLines(strPath))
                {
                    string[] parts = Split(strRawLine);
                    if (parts.Length == 0)
                        continue;
                    if (parts[0] == "newmtl")
                    {
                        material = new Material { Name = parts.Length > 1 ? parts[1] : string.Empty, Opacity = 1.0f, ColorDiffuse = new Color4D(0.6f, 0.6f, 0.6f, 1.0f) };
                        m_refScene.Materials.Add(material);
                        m_dicMaterialIndices[material.Name] = m_refScene.Materials.Count - 1;
                        continue;
                    }
                    if (material == null)
                        continue;
                    string strRest = parts.Length > 1 ? string.Join(" ", parts, 1, parts.Length - 1) : string.Empty;
                    // Statements not listed here, such as Ns and illum, are skipped, whereas
                    // Assimp's OBJ importer also reads the shininess and the shading mode.
                    switch (parts[0])
                    {
                        case "Kd":
                            material.ColorDiffuse = ReadColor(parts, material.Opacity);
                            material.HasColorDiffuse = true;
                            break;
                        case "Ks":
                            material.ColorSpecular = ReadColor(parts, 1.0f);
                            material.HasColorSpecular = true;
                            break;
                        case "Ka":
                            material.ColorAmbient = ReadColor(parts, 1.0f);
                            material.HasColorAmbient = true;
                            break;
                        case "d":
                            material.Opacity = ParseFloat(parts, 1);
                            Color4D diffuse = material.ColorDiffuse;
                            material.ColorDiffuse = new Color4D(diffuse.R, diffuse.G, diffuse.B, material.Opacity);
                            break;
                        case "map_Kd":
                            material.AddMaterialTexture(new TextureSlot(strRest, TextureType.Diffuse, 0, 1.0f));
                            break;
                        case "map_Ks":
                            material.AddMaterialTexture(new TextureSlot(strRest, TextureType.Specular, 0, 1.0f));
                            break;
                        case "map_Ka":
                            material.AddMaterialTexture(new TextureSlot(strRest, TextureType.Ambient, 0, 1.0f));
                            break;
                        case "map_d":
                            material.AddMaterialTexture(new TextureSlot(strRest, TextureType.Opacity, 0, 1.0f));
                            break;
                        case "map_bump":
                        case "bump":
                            material.AddMaterialTexture(new TextureSlot(strRest, TextureType.Height, 0, 1.0f));
                            break;
                    }
                }
            }

            private static string[] Split(string strLine)
            {
                int iComment = strLine.IndexOf('#');
                if (iComment >= 0)
                    strLine = strLine.Substring(0, iComment);
                return strLine.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            }

            /// <summary>
            /// OBJ indices start at 1; negative ones count back from the last element read.
            /// </summary>
            private static int ResolveIndex(string strIndex, int iCount)
            {
                int iIndex = int.Parse(strIndex, CultureInfo.InvariantCulture);
                return iIndex < 0 ? iCount + iIndex : iIndex - 1;
            }

            private static float ParseFloat(string[] parts, int iPart)
            {
                return iPart < parts.Length ? float.Parse(parts[iPart], NumberStyles.Float, CultureInfo.InvariantCulture) : 0.0f;
            }

            private static Vector3D ReadVector(string[] parts)
            {
                return new Vector3D(ParseFloat(parts, 1), ParseFloat(parts, 2), ParseFloat(parts, 3));
            }

            private static Color4D ReadColor(string[] parts, float fAlpha)
            {
                return new Color4D(ParseFloat(parts, 1), ParseFloat(parts, 2), ParseFloat(parts, 3), fAlpha);
            }
        }
    }
}
