/*
 * Compiles the two source texts produced by IFWAssetViewsCodeGenerator for one interface type into
 * an in-memory assembly and exposes the resulting view-model and control types. The constructor
 * stores its inputs, creates the code generator and calls BuildTypes, so both types are ready, or
 * left null, once construction returns. Compiler references come from three sources, merged by
 * simple assembly name: a fixed list, the interface assembly's own references located among loaded
 * assemblies, and the interface assembly itself. Compile errors are logged as warnings, and
 * compiled types that cannot be found are logged as an error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.CodeDom.Compiler;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Helpers;
using SellaNex.IO;

namespace SellaNex.Assets.PlugIns.GreyBox
{
    /// <summary>
    /// Build the AssetView & ViewControl type
    /// </summary>
    public class IFWAssetViewsTypeGenerator
    {

        #region Fields

        /// <summary>
        /// Used only for logging; compile-error warnings are written only when it is non-null.
        /// </summary>
        protected IIFWServicesLocator m_refServicesLocator = null;
        protected Type m_typGreyBoxType = null;
        protected IFWAssetViewsCodeGenerator m_refCodeGenerator = null;

        #endregion


        #region Properties

        /// <summary>
        /// Gets the built "AssetView" type.
        /// </summary>
        public Type AssetViewVM { get; protected set; }

        /// <summary>
        /// Gets the built "ViewControl" type.
        /// </summary>
        public Type AssetViewControl { get; protected set; }

        #endregion

        #region Constructors

        public IFWAssetViewsTypeGenerator(IIFWServicesLocator refServicesLocator, Type typGreyboxInterface)
        {

            m_refServicesLocator = refServicesLocator;
            m_typGreyBoxType = typGreyboxInterface;

            // The generator reads its templates and collects the exported properties, events and
            // methods in its constructor, so it is ready before BuildTypes asks it for source
            // text.
            m_refCodeGenerator = new IFWAssetViewsCodeGenerator(typGreyboxInterface);

            #region Build both types

            BuildTypes();

            #endregion
        }

        #endregion

        #region Methods

        private void BuildTypes()
        {
            string strAssetViewVMCode = m_refCodeGenerator.GenerateAssetViewVMSourceCode();
            string strAssetViewControlCode = m_refCodeGenerator.GenerateAssetViewControlSourceCode();


            CompilerParameters refOptions = new CompilerParameters()
            {
                GenerateExecutable = false,
                GenerateInMemory = true,
                IncludeDebugInformation = false
            };

            // If the directory cannot be created, compilation falls back to the current directory.
            string strCompilationTemporaryDirectory = IFWFileHelper.GetSessionTempDirectory("GreyboxTempFiles");
            if (Directory.Exists(strCompilationTemporaryDirectory) == false)
            {
                try
                {
                    Directory.CreateDirectory(strCompilationTemporaryDirectory);
                }
                catch (Exception)
                {
                    strCompilationTemporaryDirectory = ".";
                }
            }

            // The false argument means intermediate compiler files are not kept.
            refOptions.TempFiles = new TempFileCollection(strCompilationTemporaryDirectory, false);


            // Keyed by simple assembly name, so a later entry replaces an earlier one. For
            // example, if the interface assembly references System and System is loaded, its
            // actual location replaces "System.dll".
            Dictionary<string, string> refReferences = new Dictionary<string, string>();

            // ADD: mandatories references
            refReferences["System"] = "System.dll";
            refReferences["System.Core"] = "System.Core.dll";
            refReferences["System.Data"] = "System.Data.dll";
            refReferences["System.Data.DataSetExtensions"] = "System.Data.DataSetExtensions.dll";
            refReferences["System.Xml"] = "System.Xml.dll";
            refReferences["System.Xml.Linq"] = "System.Xml.Linq.dll";
            refReferences["System.ComponentModel.Composition"] = "System.ComponentModel.Composition.dll";
            refReferences["System.Xaml"] = "System.Xaml.dll";
            refReferences["WindowsBase"] = "WPF\\WindowsBase.dll";
            refReferences["PresentationCore"] = "WPF\\PresentationCore.dll";
            refReferences["PresentationFramework"] = "WPF\\PresentationFramework.dll";
            refReferences["IFWCore"] = "IFWCore.dll";
            refReferences["EvsaRa.Core"] = "EvsaRa.Core.dll";



            // ADD: type declaring assembly's references
            foreach (AssemblyName refCurReferenceAssemblyName in m_typGreyBoxType.Assembly.GetReferencedAssemblies())
            {
                // Returns null when no loaded assembly has that simple name; such references are
                // skipped.
                string strFullAssemblyName = GetFullAssemblyName(refCurReferenceAssemblyName);
                if (string.IsNullOrEmpty(strFullAssemblyName) == false)
                {
                    refReferences[refCurReferenceAssemblyName.Name] = strFullAssemblyName;
                }
            }


            // ADD: type declaring assembly
            if (refReferences.ContainsKey(m_typGreyBoxType.Assembly.GetName().Name) == false)
            {
                // The interface assembly is added only when no entry with its simple name exists
                // yet.
                string strTypeDeclaringAssemblyFullName = m_typGreyBoxType.Assembly.Location;
                refReferences[m_typGreyBoxType.Assembly.GetName().Name] = strTypeDeclaringAssemblyFullName;
            }

            // ADD all references to CompilerParameters
            foreach (string strCurReferenceFullName in refReferences.Values)
            {
                refOptions.ReferencedAssemblies.Add(strCurReferenceFullName);
            }

            // compile
            CodeDomProvider refCompiler = CodeDomProvider.CreateProvider("CSharp", new Dictionary<string, string> { { "CompilerVersion", "v4.0" } });
            string[] strSources = { strAssetViewVMCode, strAssetViewControlCode };
            // The handler stays attached through compilation and type lookup so the in-memory
            // assembly can resolve dependencies to assemblies already loaded in this domain. It is
            // detached at the end of the method.
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
            var refResults = refCompiler.CompileAssemblyFromSource(refOptions, strSources);
            if (refResults.Errors.HasErrors == false)
            {
                // GetType returns null when the generated namespace or class name does not match
                // the expected full name.
                AssetViewVM = refResults.CompiledAssembly.GetType(m_refCodeGenerator.AssetViewFullClassName);
                AssetViewControl = refResults.CompiledAssembly.GetType(m_refCodeGenerator.ViewControlFullClassName);

                if (AssetViewVM == null || AssetViewControl == null)
                {
                    string strErrorMessage = "";
                    try
                    {
                        // GetTypes is called only to provoke a load exception whose message goes
                        // into the log; the result is discarded.
                        var dummy = refResults.CompiledAssembly.GetTypes();
                    }
                    catch (Exception refCurException)
                    {
                        strErrorMessage = refCurException.Message;
                    }
                    IFWLoggerHelper.WriteErrorEntry(m_refServicesLocator, "Cannot load grey box stubs from memory ! " + strErrorMessage, IFWLogPriority.High);
                }
            }
            else
            {
                // write report
                if (m_refServicesLocator != null)
                {
                    foreach (var refError in refResults.Errors)
                    {
                        IFWLoggerHelper.WriteWarningEntry(m_refServicesLocator, refError.ToString(), IFWLogPriority.High);
                    }
                }
            }
            AppDomain.CurrentDomain.AssemblyResolve -= OnAssemblyResolve;
        }

        /// <summary>
        /// Matches on the exact full name, version included, and returns null when nothing matches,
        /// so normal resolution continues.
        /// </summary>
        protected Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            var refAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            return refAssemblies.FirstOrDefault(t => t.FullName == args.Name);
        }

        protected string GetFullAssemblyName(AssemblyName refAssemblyName)
        {
            // Matches on simple name only, ignoring version, and takes the Location of the first
            // loaded match.
            var strAssemblyLocation = AppDomain.CurrentDomain.GetAssemblies().Where((refAssembly) => (refAssembly.GetName().Name == refAssemblyName.Name)).Select((refAssembly) => (refAssembly.Location)).FirstOrDefault();
            return strAssemblyLocation;    
        }


        #endregion
    }
}
