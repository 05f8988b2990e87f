/*
 * Loads and saves WPF object trees as XAML files, and counts the mesh content of a 3D scene. Read
 * checks the path, resolves relative references against the file's own folder, and returns the
 * parsed object or null. Save first registers IFWBindingConvertor for BindingExpression, then
 * serializes in expression mode, so bindings are written as markup. The CountItems overloads
 * recurse from a Viewport3D through visuals, groups and meshes, adding to the caller's two running
 * totals.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media.Media3D;
using System.Text;
using System.Xml;

namespace SellaNex.Helpers
{
    public static class IFWXamlHelper
    {
        #region Public Methods

        /// <summary>
        /// Read XAML file
        /// </summary>
        /// <param name="strXAMLFile"></param>
        /// <returns>The reconstructed object.</returns>
        public static object Read(string strXAMLFile)
        {
            // A null or missing path is logged to the console and yields null instead of an
            // exception.
            if (strXAMLFile == null || !File.Exists(strXAMLFile))
            {
                Console.WriteLine("XamlHeper: " + strXAMLFile + " does'nt exist.");
                return null;
            }

            // Read extension of file
            string strExtFile = Path.GetExtension(strXAMLFile);
            // The extension test ignores case, so "Scene.XAML" passes, and a file with no
            // extension is rejected.
            if (strExtFile == null || strExtFile.ToLower() != ".xaml")
            {
                Console.WriteLine("XamlHeper: " + strXAMLFile + " is not a xaml file.");
                return null;
            }

            FileStream fileReader = new FileStream(strXAMLFile, FileMode.Open, FileAccess.Read);
            string strDirectoryFile = Path.GetDirectoryName(strXAMLFile);
            // The trailing separator matters because URI resolution drops a last segment that does
            // not end in a separator, so without it relative references would resolve against the
            // parent folder.
            Uri myUri = new Uri(strDirectoryFile + Path.DirectorySeparatorChar, UriKind.RelativeOrAbsolute);
            var parserContext = new ParserContext();

            // An absolute directory is used as the base URI as it is. A relative one is joined to
            // the current working directory and used only if that folder exists; otherwise parsing
            // runs with no base URI.
            if (myUri.IsAbsoluteUri)    
            {           
                parserContext.BaseUri = myUri;           
            }           
            else                    
            {           
                string strCurrentDir = System.IO.Directory.GetCurrentDirectory();
                string strFinalDir = strCurrentDir + System.IO.Path.DirectorySeparatorChar + strDirectoryFile + System.IO.Path.DirectorySeparatorChar;             

                if(System.IO.Directory.Exists(strFinalDir))
                {        
                   parserContext.BaseUri = new System.Uri(strFinalDir, System.UriKind.RelativeOrAbsolute);                
                } 

            }
            object objLoaded = null;

            try
            {
                objLoaded = XamlReader.Load(fileReader, parserContext);
            }
            catch (Exception exception)
            {
                // Parse errors are logged, not rethrown, so a file that fails to parse also
                // returns null.
                Console.WriteLine("XamlHeper: Parse error for file " + strXAMLFile + ". " + exception.Message );
            }
            finally
            {
                fileReader.Close();
            }

            return objLoaded;
        }

        /// <summary>
        /// Save XAML file
        /// </summary>
        /// <param name="objToSave"></param>
        /// <param name="strXAMLFile"></param>
        public static void Save(object objToSave, string strXAMLFile)
        {
            if (objToSave != null)
            {
                // With Expression writer mode set below, XamlWriter asks this converter to turn
                // each BindingExpression into its Binding, so a {Binding ...} is written instead
                // of the property's current value.
                IFWEditorHelper.Register<BindingExpression, IFWBindingConvertor>();
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.OmitXmlDeclaration = true;
                string strDir = Path.GetDirectoryName(strXAMLFile);
                // A bare file name gives an empty directory and takes the else branch, so nothing
                // is written; the folder is never created here.
                if (!string.IsNullOrEmpty(strDir) && Directory.Exists(strDir))
                {
                    StringBuilder sbXaml = new StringBuilder();
                    XmlWriter writer = XmlWriter.Create(sbXaml, settings);
                    XamlDesignerSerializationManager manager = new XamlDesignerSerializationManager(writer);
                    manager.XamlWriterMode = XamlWriterMode.Expression;
                    try
                    {
                        // A serialization failure is logged and rethrown; the target file is only
                        // written once serialization has completed.
                        XamlWriter.Save(objToSave, manager);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("XamlHelper.Save: " + ex);
                        writer.Close();
                        throw;
                    }
                    // Closing the writer flushes its buffered output into sbXaml, which must
                    // happen before the builder is read.
                    writer.Close();
                    // settings.Encoding is left at its XmlWriterSettings default of UTF-8.
                    File.WriteAllText(strXAMLFile, sbXaml.ToString(), settings.Encoding);
                }
                else
                {
                    Console.WriteLine("XamlHelper: Directory " + strDir + " is missing");
                }
            }
        }

        /// <summary>
        /// Xaml object composition.
        /// <seealso cref="https://social.msdn.microsoft.com/Forums/vstudio/en-US/f1c1cf9b-322e-4c47-9760-f9a46908becd/xaml-file-contains-object-how-i-programmatically-read-properties?forum=wpf"/>
        /// </summary>
        /// <param name="refViewport3D"></param>
        /// <param name="nTriangleCount">Triangle count</param>
        /// <param name="nVertexCount">Vertex count</param>
        public static void CountItems(Viewport3D refViewport3D, ref long nTriangleCount, ref long nVertexCount)
        {
            // The totals are added to and never reset, so callers start both at zero; calling this
            // again sums further viewports.
            foreach (Visual3D v3dCurrent in refViewport3D.Children)
            {
                CountItems(v3dCurrent, ref nTriangleCount, ref nVertexCount);
            }
        }

        /// <summary>
        /// Get triangle number to the given visual 3d object.
        /// </summary>
        /// <param name="refVisual3D"></param>
        /// <param name="nTriangleCount"></param>
        /// <param name="nVertexCount"></param>
        public static void CountItems(Visual3D refVisual3D, ref long nTriangleCount, ref long nVertexCount)
        {
            // Only ModelVisual3D is inspected; other Visual3D types add nothing, even if they have
            // children. Content is counted before child visuals are walked.
            if (refVisual3D is ModelVisual3D)
            {
                ModelVisual3D v3dCurrent = refVisual3D as ModelVisual3D;
                if (v3dCurrent.Content != null)
                {
                    CountItems(v3dCurrent.Content, ref nTriangleCount, ref nVertexCount);
                }
                foreach (Visual3D v3dCurrent2 in v3dCurrent.Children)
                {
                    CountItems(v3dCurrent2, ref nTriangleCount, ref nVertexCount);
                }
            }
        }

        /// <summary>
        /// Get triangle number to the given model 3d object.
        /// </summary>
        /// <param name="refModel3D"></param>
        /// <param name="nTriangleCount"></param>
        /// <param name="nVertexCount"></param>
        public static void CountItems(Model3D refModel3D, ref long nTriangleCount, ref long nVertexCount)
        {
            // Geometry other than MeshGeometry3D, and Model3D types other than GeometryModel3D and
            // Model3DGroup, such as lights, add nothing.
            if (refModel3D is GeometryModel3D)
            {
                GeometryModel3D gm3dCurrent = refModel3D as GeometryModel3D;
                if (gm3dCurrent.Geometry != null && gm3dCurrent.Geometry is MeshGeometry3D)
                {
                    MeshGeometry3D meshCurrent = gm3dCurrent.Geometry as MeshGeometry3D;
                    nVertexCount += meshCurrent.Positions.Count;
                    // Integer division drops leftover indices, so 7 indices count as 2 triangles.
                    // Vertices come from Positions, so a position shared by several triangles
                    // counts once.
                    nTriangleCount += meshCurrent.TriangleIndices.Count / 3;
                }
            }
            else if (refModel3D is Model3DGroup)
            {
                Model3DGroup m3gCurrent = refModel3D as Model3DGroup;
                foreach (Model3D m3dCurrent in m3gCurrent.Children)
                {
                    CountItems(m3dCurrent, ref nTriangleCount, ref nVertexCount);
                }
            }
        }
		#endregion
	}

    /// <summary>
    /// Converter that Save registers for BindingExpression. It offers conversion only to
    /// MarkupExtension, the form XamlWriter requests in expression mode.
    /// </summary>
    public class IFWBindingConvertor : ExpressionConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(MarkupExtension))
            {
                return true;
            }
            return false;
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(MarkupExtension))
            {
                // ParentBinding is the Binding object, itself a markup extension, so the
                // serializer writes the binding declaration. Any value that is not a
                // BindingExpression, null included, raises an exception.
                BindingExpression be = value as BindingExpression;
                if (be == null)
                {
                    throw new Exception();
                }
                return be.ParentBinding;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
