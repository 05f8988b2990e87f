using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Extensibility.Libraries;
using SellaNex.Composer.Extensibility.PlugIns;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Composer.Extensibility
{
    /// <summary>
    /// Describe the view model part of a domain definition part.
    /// </summary>
    public abstract class DesignPartDefinitionVM : MVVM.ViewModel.IFWViewModel
    {
        /// <summary>
        /// Gets the class of element managed by the instances of this view model.
        /// </summary>
        public abstract Presentation.Model.Common.PartEnumType Part { get; }

        /// <summary>
        /// Gets the name of the element designed by the current definition descriptor.
        /// </summary>
        public virtual string Name { get { return ( "" ); } }

        /// <summary>
        /// Gets the description of the element designed by the current definition descriptor.
        /// </summary>
        public virtual string Description { get { return ( "" ); } }

        /// <summary>
        /// Gets the locator of the services used by the current library.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="refServicesLocator">The locator of the services used by the current definition.</param>
        public DesignPartDefinitionVM( IIFWServicesLocator refServicesLocator )
        {
            // Stored for derived parts, which hand it to instance managers and converters they
            // create.
            this.ServicesLocator = refServicesLocator;
        }

        /// <summary>
        /// Performs actions required once the view model has been attached to a definition.
        /// </summary>
        /// <param name="refCompositeDefinition">The composite definition to which is attached the view model.</param>
        public virtual void AttachedToDefinition( Common.DesignLocalCompositeDefinitionVM refCompositeDefinition )
        {
        }

        /// <summary>
        /// Performs actions required once the view model has been detached from a definition.
        /// </summary>
        /// <param name="refCompositeDefinition">The composite definition from which is detached the view model.</param>
        public virtual void DetachedFromDefinition( Common.DesignLocalCompositeDefinitionVM refCompositeDefinition )
        {
        }

        /// <summary>
        /// Retrieves the descriptors of the possible properties declared by this definition part in a given composite.
        /// </summary>
        /// <param name="refComposite">The composite the definition part view model was configured for.</param>
        /// <returns></returns>
        public virtual List<Common.DesignPropertyDefinitionVM> DeclareCustomProperties( Common.DesignCompositeDefinitionVM refComposite )
        {
            return ( new List<Common.DesignPropertyDefinitionVM>( ) );
        }

        /// <summary>
        /// Retrieves the descriptors of the possible event triggers declared by this definition part in a given composite.
        /// </summary>
        /// <param name="refComposite">The composite the definition part view model was configured for.</param>
        /// <returns></returns>
        public virtual List<Common.DesignTriggerDefinitionVM> DeclareCustomEventTrigger( Common.DesignCompositeDefinitionVM refComposite )
        {
            return ( new List<Common.DesignTriggerDefinitionVM>( ) );
        }

        /// <summary>
        /// Retrieves the descriptors of the possible actions declared by this definition part in a given composite.
        /// </summary>
        /// <param name="refComposite">The composite the definition part view model was configured for.</param>
        /// <returns></returns>
        public virtual List<Common.DesignActionDefinitionVM> DeclareCustomAction( Common.DesignCompositeDefinitionVM refComposite )
        {
            return ( new List<Common.DesignActionDefinitionVM>( ) );
        }

        /// <summary>
        /// Retrieves the names of the possible properties declared by this definition part in a given composite as ignored by the code generator.
        /// </summary>
        /// <param name="refComposite">The composite the definition part view model was configured for.</param>
        /// <returns></returns>
        public virtual List<string> DeclareIgnoredGeneratedProperties( Common.DesignCompositeDefinitionVM refComposite )
        {
            return ( new List<string>( ) );
        }

        /// <summary>
        /// Retrieves the names of the possible event triggers declared by this definition part in a given composite as ignored by the code generator.
        /// </summary>
        /// <param name="refComposite">The composite the definition part view model was configured for.</param>
        /// <returns></returns>
        public virtual List<string> DeclareIgnoredGeneratedTriggers( Common.DesignCompositeDefinitionVM refComposite )
        {
            return ( new List<string>( ) );
        }

        /// <summary>
        /// Retrieves the name of the possible actions declared by this definition part in a given composite as ignored by the code generator.
        /// </summary>
        /// <param name="refComposite">The composite the definition part view model was configured for.</param>
        /// <returns></returns>
        public virtual List<string> DeclareIgnoredGeneratedActions( Common.DesignCompositeDefinitionVM refComposite )
        {
            return ( new List<string>( ) );
        }

        /// <summary>
        /// Retrieves the instance of the Properties view manager of the properties of the element designed by this component.
        /// </summary>
        /// <returns></returns>
        public virtual Common.Interfaces.IPropertiesViewImpactor GetEditionImpactor( )
        {
            return ( null );
        }

        /// <summary>
        /// Retrieves the definition structure of the general properties declared for the element designed by this definition part.
        /// </summary>
        /// <returns></returns>
        public virtual PropertiesManagement.PropertiesStructureDefinition GetStructureDefinition( )
        {
            return ( null );
        }
    }

    /// <summary>
    /// Describe the view model part of a view definition part.
    /// </summary>
    public abstract class DesignPartViewDefinitionVM : DesignPartDefinitionVM
    {
        /// <summary>
        /// Gets the class of element managed by the instances of this view model.
        /// </summary>
        public override Presentation.Model.Common.PartEnumType Part { get { return ( Presentation.Model.Common.PartEnumType.Visual ); } }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="refServicesLocator">The locator of the services used by the current definition.</param>
        public DesignPartViewDefinitionVM( IIFWServicesLocator refServicesLocator )
            : base( refServicesLocator )
        {
        }

        /// <summary>
        /// Retrieves the name of the container to use by default for the specified collection view.
        /// </summary>
        /// <param name="strCollectionViewName">The name of the collection view instances of the containers by default are searched for.</param>
        /// <returns></returns>
        public virtual string GetDefaultContainerForCollection( string strCollectionViewName )
        {
            // Views with no override always suggest the container named Default.
            return ( "Default" );
        }
    }

    /// <summary>
    /// Describe the view model part of a screen view definition part.
    /// </summary>
    public class DesignPartScreenViewDefinitionVM : DesignPartViewDefinitionVM
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="refServicesLocator">The locator of the services used by the current definition.</param>
        public DesignPartScreenViewDefinitionVM( IIFWServicesLocator refServicesLocator )
            : base( refServicesLocator )
        {
        }
    }

    /// <summary>
    /// Describe the view model part of an asset view definition part.
    /// </summary>
    public class DesignPartAssetViewDefinitionVM : DesignPartViewDefinitionVM
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="refServicesLocator">The locator of the services used by the current definition.</param>
        public DesignPartAssetViewDefinitionVM( IIFWServicesLocator refServicesLocator )
            : base( refServicesLocator )
        {
        }
    }

    /// <summary>
    /// Describe the view model part of a collection view definition part.
    /// </summary>
    public class DesignPartCollectionViewDefinitionVM : DesignPartViewDefinitionVM
    {
        /// <summary>
        /// Indicates that the attached element can be  ungrouped : this default behavior can be overriden by an implementation of this class.
        /// </summary>
        public virtual bool CanBeUnGrouped { get { return ( true ); } }

        /// <summary>
        /// Indicates that this collection allows spreading or alignment of its items contained.
        /// </summary>
        public virtual bool CanApplySpreadingOrAlignment { get { return ( false ); } }

        /// <summary>
        /// The description instances of properties associated with the instances of the instance managers created for a collection of items of this type.
        /// </summary>
        protected Dictionary<Common.DesignLocalCompositeDefinitionVM, IDesignPartCollectionViewInstanceManager> m_mapDefinitionToInstanceManagers
            = new Dictionary<Common.DesignLocalCompositeDefinitionVM, IDesignPartCollectionViewInstanceManager>( );

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="refServicesLocator">The locator of the services used by the current definition.</param>
        public DesignPartCollectionViewDefinitionVM( IIFWServicesLocator refServicesLocator )
            : base( refServicesLocator )
        {
        }

        /// <summary>
        /// Creates a new instance of collection item properties manager for a view including collections of these items.
        /// </summary>
        /// <returns></returns>
        protected virtual IDesignPartCollectionViewInstanceManager CreateDefinitionInstanceManager( )
        {
            // Returning null means no instance manager is created or tracked when attached to a
            // definition.
            return ( null );
        }

        /// <summary>
        /// Retrieves the name of the container to use by default for the specified collection view.
        /// </summary>
        /// <param name="strCollectionViewName">The name of the collection view instances of the containers by default are searched for.</param>
        /// <returns></returns>
        public override string GetDefaultContainerForCollection( string strCollectionViewName )
        {
            // Collection views named Group use Default and those named Pinboard use Static; any
            // other name falls back to the base default.
            if( strCollectionViewName == "Group" )
            {
                return ( "Default" );
            }
            if( strCollectionViewName == "Pinboard" )
            {
                return ( "Static" );
            }
            return ( base.GetDefaultContainerForCollection( strCollectionViewName ) );
        }

        /// <summary>
        /// Performs actions required once the view model has been attached to a definition.
        /// </summary>
        /// <param name="refCompositeDefinition">The composite definition to which is attached the view model.</param>
        public override void AttachedToDefinition( Common.DesignLocalCompositeDefinitionVM refCompositeDefinition )
        {
            base.AttachedToDefinition( refCompositeDefinition );
            // A new manager is created for each attached definition; attaching the same definition
            // twice replaces the stored manager without releasing the earlier one.
            IDesignPartCollectionViewInstanceManager refDefinitionInstanceManager = this.CreateDefinitionInstanceManager( );
            if( refDefinitionInstanceManager != null )
            {
                // The manager receives the definition as a collection definition; the cast yields
                // null when the definition is of another kind.
                refDefinitionInstanceManager.Initialize( ServicesLocator, refCompositeDefinition as Common.DesignLocalCollectionDefinitionVM );
                m_mapDefinitionToInstanceManagers[ refCompositeDefinition ] = refDefinitionInstanceManager;
            }
        }

        /// <summary>
        /// Performs actions required once the view model has been detached from a definition.
        /// </summary>
        /// <param name="refCompositeDefinition">The composite definition from which is detached the view model.</param>
        public override void DetachedFromDefinition( Common.DesignLocalCompositeDefinitionVM refCompositeDefinition )
        {
            base.DetachedFromDefinition( refCompositeDefinition );
            // Definitions never attached, or attached while no manager was created, are ignored
            // here.
            if( this.m_mapDefinitionToInstanceManagers.ContainsKey( refCompositeDefinition ) == true )
            {
                IDesignPartCollectionViewInstanceManager refDefinitionInstanceManager = this.m_mapDefinitionToInstanceManagers[ refCompositeDefinition ];
                // The manager is released before its entry is removed, so release still runs for
                // the definition being detached.
                refDefinitionInstanceManager.Release( refCompositeDefinition as Common.DesignLocalCollectionDefinitionVM );
                m_mapDefinitionToInstanceManagers.Remove( refCompositeDefinition );
            }
        }
    }

    #region Domain and containers definition parts view models

    /// <summary>
    /// Describe the view model part of a container element definition part.
    /// </summary>
    public class DesignPartContainerDefinitionVM : DesignPartDefinitionVM
    {
        /// <summary>
        /// The icons set defining the container.
        /// </summary>
        protected Common.Infos.IconsSetDefinition m_refIconsSet = null;

        #region Public methods

        /// <summary>
        /// Gets the icons set defining the container.
        /// </summary>
        public Common.Infos.IconsSetDefinition IconsSet
        {
            get { return ( m_refIconsSet ); }
            set
            {
                // Change notification is raised only when the reference actually changes, avoiding
                // redundant updates to bound views.
                if( m_refIconsSet != value )
                {
                    m_refIconsSet = value;
                    NotifyPropertyChanged( "IconsSet" );
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets the class of element managed by the instances of this view model.
        /// </summary>
        public override Presentation.Model.Common.PartEnumType Part { get { return ( Presentation.Model.Common.PartEnumType.Container ); } }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="refServicesLocator">The locator of the services used by the current definition.</param>
        public DesignPartContainerDefinitionVM( IIFWServicesLocator refServicesLocator )
            : base( refServicesLocator )
        {
        }
    }

    /// <summary>
    /// Describes the view model part of a domain definition part.
    /// </summary>
    public class DesignPartDomainDefinitionVM : DesignPartDefinitionVM
    {
        /// <summary>
        /// Gets the class of element managed by the instances of this view model.
        /// </summary>
        public override Presentation.Model.Common.PartEnumType Part { get { return ( Presentation.Model.Common.PartEnumType.Domain ); } }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="refServicesLocator">The locator of the services used by the current definition.</param>
        public DesignPartDomainDefinitionVM( IIFWServicesLocator refServicesLocator )
            : base( refServicesLocator )
        {
        }
    }

    /// <summary>
    /// Describes the view model part of an external asset definition part.
    /// </summary>
    public class DesignPartExternalAssetDefinitionVM : DesignPartDefinitionVM
    {
        /// <summary>
        /// Gets the class of element managed by the instances of this view model.
        /// </summary>
        public override Presentation.Model.Common.PartEnumType Part { get { return ( Presentation.Model.Common.PartEnumType.Domain ); } }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="refServicesLocator">The locator of the services used by the current definition.</param>
        public DesignPartExternalAssetDefinitionVM( IIFWServicesLocator refServicesLocator )
            : base( refServicesLocator )
        {
        }
    }
    #endregion

    /// <summary>
    /// Defines a library of the composer domain definition parts exported by design plug-in plan components.
    /// </summary>
    public class DesignPartsLibrary : IFWPlugInsLibrary<IDesignPartsLibraryPlugIn>, IDesignPartsLibrary
    {
        /// <summary>
        /// The reference name of the perspective owning the current library.
        /// </summary>
        protected string m_strPerspectiveName = null;

        /// <summary>
        /// The default domain definition part used when not found.
        /// </summary>
        protected DesignPartDomainDefinitionVM m_refDefaultDomainDefinition = null;

        /// <summary>
        /// The default asset view definition part used when not found.
        /// </summary>
        protected DesignPartAssetViewDefinitionVM m_refDefaultAssetViewDefinition = null;

        /// <summary>
        /// The default screen view definition part used when not found.
        /// </summary>
        protected DesignPartScreenViewDefinitionVM m_refDefaultScreenViewDefinition = null;

        /// <summary>
        /// The default collection view definition part used when not found.
        /// </summary>
        protected DesignPartCollectionViewDefinitionVM m_refDefaultCollectionViewDefinition = null;

        /// <summary>
        /// The default container definition part used when not found.
        /// </summary>
        protected DesignPartContainerDefinitionVM m_refDefaultContainerDefinition = null;

        /// <summary>
        /// The default external asset definition part used when not found.
        /// </summary>
        protected DesignPartExternalAssetDefinitionVM m_refDefaultExternalAssetDefinition = null;

        /// <summary>
        /// The list of views of plug Ins items.
        /// </summary>
        protected Dictionary<int, List<IDesignPartsLibraryPlugIn>> m_mapPlugInIDsToInstances = new Dictionary<int, List<IDesignPartsLibraryPlugIn>>( );

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="refServicesLocator">The locator of the services used by the current library.</param>
        /// <param name="strPerspectiveName">The reference name of the perspective owning the current library.</param>
        public DesignPartsLibrary( IIFWServicesLocator refServicesLocator, string strPerspectiveName ) : base( refServicesLocator )
        {
            // The perspective name must be stored before plug-ins are loaded, because the
            // instantiation filter reads it.
            m_strPerspectiveName = strPerspectiveName;
            UpdateAvailableInfosList( );

            // The default parts are shared single instances, so every lookup that finds no plug-in
            // answer returns the same object.
            m_refDefaultDomainDefinition = new DesignPartDomainDefinitionVM( ServicesLocator );
            m_refDefaultAssetViewDefinition = new DesignPartAssetViewDefinitionVM( ServicesLocator );
            m_refDefaultScreenViewDefinition = new DesignPartScreenViewDefinitionVM( ServicesLocator );
            m_refDefaultCollectionViewDefinition = new DesignPartCollectionViewDefinitionVM( ServicesLocator );
            m_refDefaultContainerDefinition = new DesignPartContainerDefinitionVM( ServicesLocator );
            m_refDefaultExternalAssetDefinition = new DesignPartExternalAssetDefinitionVM( ServicesLocator );
        }

        /// <summary>
        /// Retrieves the descriptions of the view parts of the domain definition of the specified domain component.
        /// </summary>
        /// <param name="strDomainComponentName"></param>
        /// <returns></returns>
        public DesignPartDomainDefinitionVM GetDomainInfos( string strDomainComponentName )
        {
            // A null, empty or whitespace name skips the plug-ins and goes straight to the default
            // part.
            if( string.IsNullOrWhiteSpace( strDomainComponentName ) == false )
            {
                // Plug-ins are asked in list order and the first non-null answer wins; there is no
                // scoring between them.
                foreach( IDesignPartsLibraryPlugIn refPlugIn in PlugIns )
                {
                    DesignPartDomainDefinitionVM refDefinition = refPlugIn.GetDomainInfos( strDomainComponentName );
                    if( refDefinition != null )
                    {
                        return ( refDefinition );
                    }
                }
            }
            return ( m_refDefaultDomainDefinition );
        }

        /// <summary>
        /// Retrieves the descriptions of the view parts of asset view definition defined with the specified view name.
        /// </summary>
        /// <param name="strViewName"></param>
        /// <returns></returns>
        public DesignPartAssetViewDefinitionVM GetAssetViewInfos( string strViewName )
        {
            if( string.IsNullOrWhiteSpace( strViewName ) == false )
            {
                foreach( IDesignPartsLibraryPlugIn refPlugIn in PlugIns )
                {
                    DesignPartAssetViewDefinitionVM refDefinition = refPlugIn.GetAssetViewInfos( strViewName );
                    if( refDefinition != null )
                    {
                        return ( refDefinition );
                    }
                }
            }
            return ( m_refDefaultAssetViewDefinition );
        }

        /// <summary>
        /// Retrieves the descriptions of the view parts of collection view definition defined with the specified view name.
        /// </summary>
        /// <param name="strViewName"></param>
        /// <returns></returns>
        public DesignPartCollectionViewDefinitionVM GetCollectionViewInfos( string strViewName )
        {
            if( string.IsNullOrWhiteSpace( strViewName ) == false )
            {
                foreach( IDesignPartsLibraryPlugIn refPlugIn in PlugIns )
                {
                    DesignPartCollectionViewDefinitionVM refDefinition = refPlugIn.GetCollectionViewInfos( strViewName );
                    if( refDefinition != null )
                    {
                        return ( refDefinition );
                    }
                }
            }
            return ( m_refDefaultCollectionViewDefinition );
        }

        /// <summary>
        /// Retrieves the descriptions of the view parts of screen view definition defined with the specified view name.
        /// </summary>
        /// <param name="strViewName"></param>
        /// <returns></returns>
        public DesignPartScreenViewDefinitionVM GetScreenViewInfos( string strViewName )
        {
            if( string.IsNullOrWhiteSpace( strViewName ) == false )
            {
                foreach( IDesignPartsLibraryPlugIn refPlugIn in PlugIns )
                {
                    DesignPartScreenViewDefinitionVM refDefinition = refPlugIn.GetScreenViewInfos( strViewName );
                    if( refDefinition != null )
                    {
                        return ( refDefinition );
                    }
                }
            }
            return ( m_refDefaultScreenViewDefinition );
        }

        /// <summary>
        /// Retrieves the descriptions of the view parts of the container within the collection with the specified name.
        /// </summary>
        /// <param name="strParentCollectionViewName"></param>
        /// <param name="strContainerName"></param>
        /// <returns></returns>
        public DesignPartContainerDefinitionVM GetContainerInfos( string strParentCollectionViewName, string strContainerName )
        {
            // Both names must be non-blank for plug-ins to be asked; otherwise the default
            // container part is returned.
            if( ( string.IsNullOrWhiteSpace( strParentCollectionViewName ) == false ) && ( string.IsNullOrWhiteSpace( strContainerName ) == false ) )
            {
                foreach( IDesignPartsLibraryPlugIn refPlugIn in PlugIns )
                {
                    DesignPartContainerDefinitionVM refDefinition = refPlugIn.GetContainerInfos( strParentCollectionViewName, strContainerName );
                    if( refDefinition != null )
                    {
                        return ( refDefinition );
                    }
                }
            }
            return ( m_refDefaultContainerDefinition );
        }

        /// <summary>
        /// Retrieves the descriptions of the view parts of the container within the external asset with the specified name.
        /// </summary>
        /// <param name="strExternalAssetName"></param>
        /// <returns></returns>
        public DesignPartExternalAssetDefinitionVM GetExternalAssetInfos( string strExternalAssetName )
        {
            if( string.IsNullOrWhiteSpace( strExternalAssetName ) == false )
            {
                foreach( IDesignPartsLibraryPlugIn refPlugIn in PlugIns )
                {
                    DesignPartExternalAssetDefinitionVM refDefinition = refPlugIn.GetExternalAssetInfos( strExternalAssetName );
                    if( refDefinition != null )
                    {
                        return ( refDefinition );
                    }
                }
            }
            return ( m_refDefaultExternalAssetDefinition );
        }

        /// <summary>
        /// Retrieves the native converter definition identified by the specified name.
        /// </summary>
        /// <param name="strName">The name used to identify the native converter from plan and descriptors.</param>
        /// <param name="refMethodInfos">The information structure about the class type and method to use when the code generator calls this converter.</param>
        /// <returns></returns>
        public Common.DesignNativeConverterDefinitionVM GetDesignNativeConverterDefinition( string strName, IFWMethodInfo refMethodInfos )
        {
            // Unlike the part lookups, the name is not checked here, so plug-ins are asked even
            // for a blank name.
            foreach( IDesignPartsLibraryPlugIn refPlugIn in PlugIns )
            {
                Common.DesignNativeConverterDefinitionVM refDefinition = refPlugIn.GetDesignNativeConverterDefinition( strName, refMethodInfos );
                if( refDefinition != null )
                {
                    return ( refDefinition );
                }
            }
            // When no plug-in answers, a new definition is built on every call instead of reusing
            // a shared default.
            return ( new Common.DesignNativeConverterDefinitionVM( ServicesLocator, strName, refMethodInfos ) );
        }

        /// <summary>
        /// Retrieves the converter of external assets definition identified by the specified name.
        /// </summary>
        /// <param name="refExternalAssetDescriptor"></param>
        /// <param name="strName">The name used to identify the converter of external assets from plan and descriptors.</param>
        /// <param name="refMethodInfos">The information structure about the class type and method to use when the code generator calls this converter.</param>
        /// <returns></returns>
        public Common.DesignExternalAssetConverterDefinitionVM GetDesignExternalAssetConverterDefinition( Common.ExternalAssets.ComposerExternalAssetDescriptor refExternalAssetDescriptor, string strName, IFWMethodInfo refMethodInfos )
        {
            foreach( IDesignPartsLibraryPlugIn refPlugIn in PlugIns )
            {
                Common.DesignExternalAssetConverterDefinitionVM refDefinition = refPlugIn.GetDesignExternalAssetConverterDefinition( refExternalAssetDescriptor, strName, refMethodInfos );
                if( refDefinition != null )
                {
                    return ( refDefinition );
                }
            }
            // When no plug-in answers, a new converter definition is built on every call from the
            // given arguments.
            return ( new Common.DesignExternalAssetConverterDefinitionVM( ServicesLocator, refExternalAssetDescriptor, strName, refMethodInfos ) );
        }

        /// <summary>
        /// Initializes the list of the available definition parts.
        /// </summary>
        private void UpdateAvailableInfosList( )
        {
            UpdatePlugInsList( );

            foreach( IDesignPartsLibraryPlugIn refPlugIn in PlugIns )
            {
                // Every loaded plug-in has its resources initialized once, with null as the second
                // argument.
                refPlugIn.InitializePlugInRessources( ServicesLocator, null );
            }
        }

        /// <summary>
        /// Indicates if the plug-in should be instanciated for the given Type.
        /// </summary>
        /// <param name="typPlugInType">The Type to evaluate.</param>
        /// <returns>true : The plug-in should be instanciated / false : the plug-in musn't be instanciated.</returns>
        protected override bool EvaluateCreateInstanceForPlugInType( Type typPlugInType )
        {
            // Attributes are looked up including inherited ones; a plug-in is created only when
            // one of them names this perspective.
            object[] lstPerspectiveAttributes = typPlugInType.GetCustomAttributes( typeof( AssociatedPerspectiveAttribute ), true );
            foreach( Object refItem in lstPerspectiveAttributes )
            {
                if( ( refItem as AssociatedPerspectiveAttribute ).Perspective == m_strPerspectiveName )
                {
                    return ( true );
                }
            }
            return ( false );
        }
    }
}
