/*
 * Converts a scene loaded by the Assimp library into a WPF Model3D tree, and provides helpers for
 * cameras, colours, matrices and textures. FromAssimpScene decodes the scene's embedded textures
 * once. FromAssimpNode then walks the node hierarchy recursively and turns each node into a
 * Model3DGroup that carries the node's transform, its meshes as GeometryModel3D objects, or
 * matching lights for nodes without meshes. Brushes come from FromAssimpTexture, which reads
 * either an embedded texture by "*n" index or an image file found next to the source model. A
 * brush dictionary shared across the whole walk caches them by texture path. GetCamera and
 * HasBlendFactor read the Assimp scene on their own and do not depend on the conversion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using Assimp;
using Vector3D = System.Windows.Media.Media3D.Vector3D;
using Material = System.Windows.Media.Media3D.Material;
using Light = System.Windows.Media.Media3D.Light;
using Camera = System.Windows.Media.Media3D.Camera;

namespace SellaNex.Controls.Common
{
    /// <summary>
    /// IFWAssimpHelper is to convert an Assimp scene to xaml scene
    /// </summary>
    [Description("IFWAssimpHelper is to convert an Assimp scene to xaml scene")]
    public static class IFWAssimpHelper
    {
        /// <summary>
        /// Entry point for a whole scene. source is the path of the model file and is used only to
        /// find external texture files beside it. Returns null when no node in the tree yields a
        /// mesh or a light, because empty groups are dropped on the way up.
        /// </summary>
        public static Model3DGroup FromAssimpScene(Scene scene, string source, bool importLights = true)
        {
            Node assimpRootNode = scene.RootNode;

            // Récupération des textures
            var textures = GetAssimpTextures(scene);
            // Starts empty and fills during the walk, keyed by texture file path, so a texture
            // used by several meshes becomes one brush loaded only once.
            var brushes = new Dictionary<string, Brush>();

            return FromAssimpNode(scene, assimpRootNode, source, textures, brushes, importLights);
        }

        /// <summary>
        /// Builds one group per Assimp node and recurses into the children with the same textures
        /// array and brush cache. A node with mesh indices gets only meshes. Lights are looked up
        /// only when MeshIndices is null, by comparing each scene light's name with the node's
        /// name.
        /// </summary>
        public static Model3DGroup FromAssimpNode(Scene scene, Node node, string source, BitmapSource[] textures, Dictionary<string, Brush> brushes, bool importLights = true)
        {
            Model3DGroup node3DModel = new Model3DGroup();
            // The node's local transform sits on its own group, so nested groups compose parent
            // and child transforms the same way the Assimp hierarchy does.
            node3DModel.Transform = new MatrixTransform3D(FromAssimpMatrix(node.Transform));

            // Parcours des mesh de ce noeud
            if (node.MeshIndices != null)
            {
                foreach (int iMesh in node.MeshIndices)
                {
                    // iMesh indexes the scene-wide mesh list, so a mesh referenced from several
                    // nodes gets new WPF geometry for each reference.
                    Mesh assimpMesh = scene.Meshes[iMesh];
                    GeometryModel3D mesh = new GeometryModel3D();

                    MeshGeometry3D meshGeometry = new MeshGeometry3D();
                    Point3DCollection vertices = new Point3DCollection();
                    Int32Collection triangles = new Int32Collection();
                    // These stay null when the mesh lacks the data, which leaves WPF with no
                    // texture mapping and with normals generated from the triangles.
                    PointCollection textureCoordinates = null;
                    Vector3DCollection normals = null;

                    // Maillage
                    foreach (Assimp.Vector3D coords in assimpMesh.Vertices)
                    {
                        vertices.Add(new Point3D(coords.X, coords.Y, coords.Z));
                    }

                    // Textures
                    bool hasTextureCoords = assimpMesh.HasTextureCoords(0);
                    if (hasTextureCoords)
                    {
                        Assimp.Vector3D[] assimpTextureCoords = assimpMesh.GetTextureCoords(0);

                        textureCoordinates = new PointCollection();
                        foreach (Assimp.Vector3D coords in assimpTextureCoords)
                        {
                            // V is negated rather than mapped to 1 - V. The brushes use absolute
                            // viewport units with tiling, so one unit of texture space is one
                            // tile. That makes -0.25 land on the same texel row as 0.75, which
                            // flips the image vertically.
                            textureCoordinates.Add(new Point(coords.X, -coords.Y));
                        }
                    }

                    // Faces
                    if (assimpMesh.HasFaces)
                    {
                        foreach (Face assimpFace in assimpMesh.Faces)
                        {
                            // Only triangles are copied. Faces with any other index count, such as
                            // points, lines or quads, get a console message and are not drawn.
                            if (assimpFace.IndexCount == 3)
                            {
                                foreach (var index in assimpFace.Indices)
                                {
                                    // Assimp indices refer to the mesh's own vertex list, which
                                    // was copied above in the same order, so they can be used
                                    // unchanged.
                                    triangles.Add((int)index);
                                }
                            }
                            else
                            {
                                Console.WriteLine("IFWAssimpHelper::FromAssimpNode: only triangle faces are currently supported.");
                            }
                        }
                    }

                    // Normales
                    if (assimpMesh.HasNormals)
                    {
                        normals = new Vector3DCollection();

                        foreach (Assimp.Vector3D normal in assimpMesh.Normals)
                        {
                            normals.Add(FromAssimpVector(normal));
                        }
                    }

                    // Matériau
                    Assimp.Material assimpMaterial = scene.Materials[assimpMesh.MaterialIndex];

                    var materialCollection = new MaterialCollection();

                    if (assimpMaterial != null)
                    {
                        // Only the first diffuse texture is used. Its brush comes from the cache,
                        // or it is built once and stored. A null brush falls back to a solid
                        // diffuse colour.
                        if (assimpMaterial.GetTextureCount(TextureType.Diffuse) > 0)
                        {
                            var assimpDiffuseTexture = assimpMaterial.GetTexture(TextureType.Diffuse, 0);

                            var brushExist = brushes.ContainsKey(assimpDiffuseTexture.FilePath);
                            var diffuseBrush = brushExist ? brushes[assimpDiffuseTexture.FilePath] : FromAssimpTexture(assimpDiffuseTexture, textures, source);
                            // Null results are stored as well, so a texture that failed to load is
                            // not tried again for later meshes.
                            if (!brushExist)
                                brushes.Add(assimpDiffuseTexture.FilePath, diffuseBrush);

                            if (diffuseBrush != null)
                            {
                                materialCollection.Add(new DiffuseMaterial { Brush = diffuseBrush });
                            }
                            else
                            {
                                materialCollection.Add(new DiffuseMaterial { Brush = new SolidColorBrush(FromAssimpColor(assimpMaterial.ColorDiffuse)) });
                            }
                        }
                        else if (assimpMaterial.HasColorDiffuse)
                        {
                            materialCollection.Add(new DiffuseMaterial { Brush = new SolidColorBrush(FromAssimpColor(assimpMaterial.ColorDiffuse)) });
                        }

                        // Specular follows the same cache-then-fallback steps as diffuse. Because
                        // it is added after diffuse, a mesh with both gets them in that order.
                        if (assimpMaterial.GetTextureCount(TextureType.Specular) > 0)
                        {
                            var assimpSpecularTexture = assimpMaterial.GetTexture(TextureType.Specular, 0);

                            var brushExist = brushes.ContainsKey(assimpSpecularTexture.FilePath);
                            var diffuseBrush = brushExist ? brushes[assimpSpecularTexture.FilePath] : FromAssimpTexture(assimpSpecularTexture, textures, source);
                            if (!brushExist)
                                brushes.Add(assimpSpecularTexture.FilePath, diffuseBrush);

                            if (diffuseBrush != null)
                            {
                                materialCollection.Add(new SpecularMaterial { Brush = diffuseBrush });
                            }
                            else
                            {
                                materialCollection.Add(new SpecularMaterial { Brush = new SolidColorBrush(FromAssimpColor(assimpMaterial.ColorDiffuse)) });
                            }
                        }
                        else if (assimpMaterial.HasColorSpecular)
                        {
                            materialCollection.Add(new SpecularMaterial { Brush = new SolidColorBrush(FromAssimpColor(assimpMaterial.ColorSpecular)) });
                        }
                    }

                    meshGeometry.Positions = vertices;
                    meshGeometry.TriangleIndices = triangles;
                    meshGeometry.TextureCoordinates = textureCoordinates;
                    meshGeometry.Normals = normals;

                    var material = (Material)null;
                    // A single material is used directly. More than one are wrapped in a
                    // MaterialGroup. A mesh whose material yielded nothing, or whose material
                    // entry was null, is drawn plain white.
                    if (materialCollection.Count == 1)
                    {
                        material = materialCollection[0];
                    }
                    else if (materialCollection.Count > 1)
                    {
                        material = new MaterialGroup();
                        (material as MaterialGroup).Children = materialCollection;
                    }
                    else if (materialCollection.Count == 0)
                    {
                        material = new DiffuseMaterial(new SolidColorBrush(Colors.White));
                    }

                    mesh.Material = material;
                    // Giving the back faces the same material keeps triangles visible when seen
                    // from behind, for example with open meshes or inconsistent winding.
                    mesh.BackMaterial = material;
                    mesh.Geometry = meshGeometry;
                    node3DModel.Children.Add(mesh);
                }
            }
            else if (importLights && scene.HasLights)
            {
                var name = node.Name;

                foreach (var assimpLight in scene.Lights)
                {
                    // Every scene light with this name is added, so duplicate names produce
                    // several lights in the group.
                    if (assimpLight.Name == name)
                    {
                        Light light = null;

                        switch (assimpLight.LightType)
                        {
                            case Assimp.LightSourceType.Point:

                                // The position comes from the light itself, and the enclosing
                                // group's transform then places it in the scene. Attenuation
                                // values are not carried over.
                                light = new PointLight(
                                    FromAssimpColor(assimpLight.ColorDiffuse),
                                    new Point3D(assimpLight.Position.X,
                                        assimpLight.Position.Y,
                                        assimpLight.Position.Z));

                                break;

                            case Assimp.LightSourceType.Directional:

                                light = new DirectionalLight(
                                    FromAssimpColor(assimpLight.ColorDiffuse),
                                    FromAssimpVector(assimpLight.Direction));

                                break;

                            case Assimp.LightSourceType.Spot:

                                // Assimp stores cone angles in radians and WPF takes degrees, so
                                // an outer angle of π/4 becomes 45. WPF's argument order is the
                                // outer cone first, then the inner cone.
                                light = new SpotLight(
                                    FromAssimpColor(assimpLight.ColorDiffuse),
                                    new Point3D(assimpLight.Position.X,
                                        assimpLight.Position.Y,
                                        assimpLight.Position.Z),
                                    FromAssimpVector(assimpLight.Direction),
                                    assimpLight.AngleOuterCone * 180 / System.Math.PI,
                                    assimpLight.AngleInnerCone * 180 / System.Math.PI);

                                break;

                            default:

                                // Any other light type falls back to a point light at the light's
                                // position with its diffuse colour.
                                light = new PointLight(
                                   FromAssimpColor(assimpLight.ColorDiffuse),
                                   new Point3D(assimpLight.Position.X,
                                       assimpLight.Position.Y,
                                       assimpLight.Position.Z));

                                Console.WriteLine("IFWAssimpHelper::FromAssimpNode: unknown light type. A point light will be created.");

                                break;
                        }

                        if (light != null)
                        {
                            node3DModel.Children.Add(light);
                        }
                    }
                }
            }

            // Parcours les noeuds fils
            if (node.Children != null)
            {
                // Children are converted with the same shared state. A child that returns null had
                // nothing to show in its whole subtree and is left out.
                foreach (Node subnode in node.Children)
                {
                    Model3DGroup childrenNode3DModel = FromAssimpNode(scene, subnode, source, textures, brushes, importLights);

                    if (childrenNode3DModel != null)
                    {
                        node3DModel.Children.Add(childrenNode3DModel);
                    }
                }
            }

            // Returning null instead of an empty group prunes bare transform nodes from the
            // result, so callers must handle null.
            if (node3DModel.Children.Count > 0)
                return node3DModel;
            else
                return null;
        }

        /// <summary>
        /// Resolves a texture slot to a brush. A path starting with '*' names an embedded texture
        /// by index, so '*3' reads textures[3] from GetAssimpTextures. Any other path is looked up
        /// on disk through GetFileUri. Returns null when the embedded slot is empty, the file
        /// cannot be found or the image fails to load.
        /// </summary>
        public static Brush FromAssimpTexture(TextureSlot textureSlot, BitmapSource[] textures, string source)
        {
            if (textureSlot.FilePath.StartsWith("*"))
            {
                // Removing every '*' and parsing the rest gives the index into the embedded
                // texture array.
                int iTexture = int.Parse(textureSlot.FilePath.Replace("*", ""));

                if (textures[iTexture] != null)
                {
                    // Absolute viewport units with the default unit viewport and tiling make each
                    // unit of texture coordinates one repeat of the image, so UVs outside 0 to 1
                    // wrap instead of stretching.
                    return new ImageBrush(textures[iTexture])
                    {
                        ViewportUnits = BrushMappingMode.Absolute,
                        TileMode = TileMode.Tile,
                        Stretch = Stretch.Fill
                    };
                }
            }
            else
            {
                var textureUri = GetFileUri(textureSlot.FilePath, source);

                if (textureUri != null)
                {
                    try
                    {
                        // Any failure while decoding the file, such as an unsupported format, is
                        // caught and yields null. FromAssimpNode then turns that into a solid
                        // colour.
                        var bitmapImage = new BitmapImage(textureUri);
                        bitmapImage.CacheOption = BitmapCacheOption.None;
                        var bitmap = new WriteableBitmap(bitmapImage);

                        var name = Path.GetFileNameWithoutExtension(textureUri.AbsolutePath);
                        return new ImageBrush(bitmap)
                        {
                            ViewportUnits = BrushMappingMode.Absolute,
                            TileMode = TileMode.Tile,
                            Stretch = Stretch.Fill
                        };
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }

            return null;
        }

        public static Vector3D FromAssimpVector(Assimp.Vector3D assimpVector)
        {
            return new Vector3D(assimpVector.X, assimpVector.Y, assimpVector.Z);
        }

        /// <summary>
        /// Assimp matrices keep the translation in the fourth column (A4, B4, C4) and apply to
        /// column vectors. WPF keeps it in OffsetX/Y/Z of the last row and applies to row vectors,
        /// so each element is copied transposed. For example, a translation of (5, 0, 0) arrives as
        /// A4 = 5 and ends up in OffsetX.
        /// </summary>
        public static Matrix3D FromAssimpMatrix(Assimp.Matrix4x4 assimpMatrix)
        {
            Matrix3D matrix = new Matrix3D();

            matrix.M11 = assimpMatrix.A1;
            matrix.M21 = assimpMatrix.A2;
            matrix.M31 = assimpMatrix.A3;
            matrix.OffsetX = assimpMatrix.A4;

            matrix.M12 = assimpMatrix.B1;
            matrix.M22 = assimpMatrix.B2;
            matrix.M32 = assimpMatrix.B3;
            matrix.OffsetY = assimpMatrix.B4;

            matrix.M13 = assimpMatrix.C1;
            matrix.M23 = assimpMatrix.C2;
            matrix.M33 = assimpMatrix.C3;
            matrix.OffsetZ = assimpMatrix.C4;

            matrix.M14 = assimpMatrix.D1;
            matrix.M24 = assimpMatrix.D2;
            matrix.M34 = assimpMatrix.D3;
            matrix.M44 = assimpMatrix.D4;

            return matrix;
        }

        /// <summary>
        /// Channels from 0 to 1 are scaled to 0 to 255 and truncated, so 0.5 becomes 127. Alpha at
        /// or below 0.01 is treated as fully opaque, so a colour with zero alpha still shows up.
        /// </summary>
        public static Color FromAssimpColor(Assimp.Color4D assimpColor)
        {
            Color color = new Color();

            color.R = (Byte)(assimpColor.R * 255);
            color.G = (Byte)(assimpColor.G * 255);
            color.B = (Byte)(assimpColor.B * 255);
            if (assimpColor.A > 0.01)
                color.A = (Byte)(assimpColor.A * 255);
            else
                color.A = 255;

            return color;
        }

        /// <summary>
        /// Colours without alpha always come out fully opaque.
        /// </summary>
        public static Color FromAssimpColor(Assimp.Color3D assimpColor)
        {
            Color color = new Color();

            color.R = (Byte)(assimpColor.R * 255);
            color.G = (Byte)(assimpColor.G * 255);
            color.B = (Byte)(assimpColor.B * 255);
            color.A = 255;

            return color;
        }

        /// <summary>
        /// Finds a texture file for a path stored in the model. It first tries the path as given. A
        /// path with directory separators is then reduced to its file name in the model's folder,
        /// so 'maps/wood.png' referenced from a model in folder D is looked for as D\wood.png. A
        /// bare name is looked for directly in that folder. Returns null when nothing exists or
        /// anything throws.
        /// </summary>
        private static Uri GetFileUri(string path, string source)
        {
            string dirname = Path.GetDirectoryName(source);

            try
            {
                if (File.Exists(path))
                {
                    return new Uri(path);
                }
                else if (path.Contains(@"\") || path.Contains(@"/"))
                {
                    // The last element of the split is the file name, whichever separator the
                    // model used.
                    var pathTab = path.Split(new Char[] { '/', '\\' });
                    var pathCombine = dirname + "\\" + pathTab[pathTab.GetLength(0) - 1];
                    if (File.Exists(pathCombine))
                    {
                        return new Uri(pathCombine, System.UriKind.Absolute);
                    }
                }
                else
                {
                    var pathCombine = dirname + "\\" + path;
                    if (File.Exists(pathCombine))
                    {
                        return new Uri(pathCombine, System.UriKind.Absolute);
                    }
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Decodes the embedded textures into an array with one slot per scene texture, so index n
        /// matches the '*n' paths read by FromAssimpTexture. A slot stays null when its texture has
        /// no data, fails to decode, or is neither compressed nor uncompressed. Returns null when
        /// the scene has no embedded textures.
        /// </summary>
        public static BitmapSource[] GetAssimpTextures(Scene scene)
        {
            if (scene.HasTextures)
            {
                int i = 0;
                BitmapSource[] textures = new BitmapSource[scene.TextureCount];

                // Embedded textures (only available for file format with binary data)
                foreach (var texture in scene.Textures)
                {
                    if (texture is UncompressedTexture)
                    {
                        UncompressedTexture uncompressedTexture = texture as UncompressedTexture;
                        if (uncompressedTexture.HasData)
                        {
                            var data = uncompressedTexture.Data;
                            var wb = new WriteableBitmap(uncompressedTexture.Width, uncompressedTexture.Height, 300, 300, PixelFormats.Bgra32, null);

                            // For Bgra32 this gives (32 + 7) / 8 = 4 bytes per pixel, and rows are
                            // packed without padding. A 2 by 2 texture has stride 8 and 16 bytes,
                            // and the loop visits q = 0, 4, 8, 12, reading texel q / 4 each time.
                            int pixelSize = (wb.Format.BitsPerPixel + 7) / 8;
                            int stride = wb.PixelWidth * pixelSize;
                            int arraySize = stride * wb.PixelHeight;

                            byte[] imageData = new byte[arraySize];
                            for (int q = 0; q < imageData.Length; q += pixelSize)
                            {
                                // Each texel's channels are written in the byte order B, G, R, A
                                // that Bgra32 stores.
                                imageData[q] = data[q / pixelSize].B;
                                imageData[q + 1] = data[q / pixelSize].G;
                                imageData[q + 2] = data[q / pixelSize].R;
                                imageData[q + 3] = data[q / pixelSize].A;
                            }

                            wb.WritePixels(new System.Windows.Int32Rect(0, 0, wb.PixelWidth, wb.PixelHeight), imageData, stride, 0);

                            textures[i] = wb;
                        }
                        else
                        {
                            Console.WriteLine("IFWAssimpHelper::GetAssimpTextures: uncompress texture without data.");
                        }
                    }
                    else if (texture is CompressedTexture)
                    {
                        var compressedTexture = texture as CompressedTexture;

                        var mstream = new System.IO.MemoryStream(compressedTexture.Data);

                        try
                        {
                            BitmapImage bi = new BitmapImage();
                            bi.BeginInit();
                            // OnLoad makes EndInit read the whole stream, which is why the stream
                            // can be closed right after.
                            bi.CacheOption = BitmapCacheOption.OnLoad;
                            bi.StreamSource = mstream;
                            bi.EndInit();
                            mstream.Close();

                            var wb = new WriteableBitmap(bi);

                            textures[i] = wb;
                        }
                        catch (Exception)
                        {
                            // A texture that cannot be decoded leaves its slot null, and brushes
                            // that refer to it fall back to a colour.
                            textures[i] = null;
                        }
                    }

                    // The counter advances for every texture, handled or not, so array slots stay
                    // aligned with the scene's texture indices.
                    i++;
                }

                return textures;
            }

            return null;
        }

        /// <summary>
        /// Only the first camera in the scene is used. Returns null when the scene has no cameras
        /// or no node below the root carries the camera's name.
        /// </summary>
        public static Camera GetCamera(Assimp.Scene assimpScene)
        {
            if (assimpScene.HasCameras)
            {
                var assimpCamera = assimpScene.Cameras[0];

                return GetCamera(assimpScene.RootNode, assimpCamera);
            }

            return null;
        }

        /// <summary>
        /// Searches the nodes below the given node depth first for one named like the camera. The
        /// camera position is taken from the translation of that node's local transform alone,
        /// without parent transforms. FieldOfview is half the horizontal angle in radians and is
        /// turned into the full angle in degrees WPF expects, so 0.785 becomes about 90.
        /// </summary>
        public static Camera GetCamera(Assimp.Node assimpNode, Assimp.Camera assimpCamera)
        {
            if (assimpNode.HasChildren)
            {
                foreach (var childNode in assimpNode.Children)
                {
                    // Name equality is the only link between a camera and the node that positions
                    // it.
                    if (childNode.Name == assimpCamera.Name)
                    {
                        var camera = new PerspectiveCamera(new Point3D(childNode.Transform.A4, childNode.Transform.B4, childNode.Transform.C4),
                                                        FromAssimpVector(assimpCamera.Direction),
                                                        FromAssimpVector(assimpCamera.Up),
                                                        assimpCamera.FieldOfview * 2 * 180 / System.Math.PI);
                        return camera;
                    }
                    else
                    {
                        var camera = GetCamera(childNode, assimpCamera);
                        if (camera != null)
                            return camera;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reports whether any material's first diffuse texture has a blend factor below 1.
        /// Materials without diffuse textures are skipped, and the scan stops at the first match.
        /// </summary>
        public static bool HasBlendFactor(Scene assimpScene)
        {
            // Récupération des textures
            if (assimpScene.HasMaterials)
            {
                foreach (var assimpMaterial in assimpScene.Materials)
                {
                    if (assimpMaterial.GetTextureCount(TextureType.Diffuse) == 0)
                        continue;
                    var assimpDiffuseTexture = assimpMaterial.GetTexture(TextureType.Diffuse, 0);
                    if (assimpDiffuseTexture.BlendFactor < 1f)
                        return true;
                }
            }

            return false;
        }
    }
}
