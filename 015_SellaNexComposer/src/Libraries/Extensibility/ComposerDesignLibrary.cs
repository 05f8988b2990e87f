using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Extensibility;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Extensibility.Libraries;
using SellaNex.Composer.Extensibility.PlugIns;
using System.Reflection;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.Extensibility.Infos;
using SellaNex.Composer.Common;
using SellaNex.Composer.PropertiesManagement;

namespace SellaNex.Composer.Libraries.Extensibility
{
    #region Composer library of design plug-ins

    /// <summary>
    /// Define a library of composer design plug-ins
    /// </summary>
    public class ComposerDesignLibrary : IFWPlugInsLibrary<IComposerDesignPlugIn>, IComposerDesignLibrary
    {
        /// <summary>
        /// The reference name of the perspective owning the current presenter
        /// </summary>
        protected string m_strPerspectiveName = null;

        /// <summary>
        /// The list of the composite design informations
        /// </summary>
        protected List<CompositeDesignInfos> m_lstCompositeDesignInfos = new List<CompositeDesignInfos>( );

        /// <summary>
        /// The list of the containable visual design informations
        /// </summary>
        protected List<ContainableVisualDesignInfos> m_lstContainableVisualDesignInfos = new List<ContainableVisualDesignInfos>( );

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refServicesLocator">The locator of the services used by the current library</param>
        /// <param name="strPerspectiveName">The reference name of the perspective owning the current library</param>
        public ComposerDesignLibrary( IIFWServicesLocator refServicesLocator, string strPerspectiveName ) : base( refServicesLocator )
        {
            // The perspective name must be stored before the plug-in list is built, because the
            // instantiation filter reads it while plug-in types are evaluated.
            m_strPerspectiveName = strPerspectiveName;

            // Plug-ins are loaded, initialized and their descriptors collected once here;
            // descriptors added later are not seen unless this list is rebuilt.
            UpdateAvailableInfosList( );
        }

        #endregion

        #region Public functions - Interface implementation

        /// <summary>
        /// Compares two candidate information structures thanks to their score values.
        /// </summary>
        /// <param name="refCandidate1">The first candidate information structure.</param>
        /// <param name="refCandidate2">The second candidate information structure.</param>
        /// <returns>-1 if the score of the first candidate is higher than the second one's, 0 if they are equal and 1 otherwise.</returns>
        private static int CompareByScore( Tuple<long, CompositeDesignInfos> refCandidate1, Tuple<long, CompositeDesignInfos> refCandidate2 )
        {
            // A null candidate compares as smaller than any non-null candidate, so nulls sort
            // ahead of real candidates.
            if( refCandidate1 == null )
            {
                if( refCandidate2 == null )
                {
                    return ( 0 );
                }
                else
                {
                    return ( -1 );
                }
            }
            else if( refCandidate2 == null )
            {
                return ( 1 );
            }
            // Subtracting the first score from the second gives a descending order: scores 5 and 2
            // give -3, so the candidate scored 5 comes first. The long difference is cast to int,
            // so scores far apart can lose their sign after truncation.
            return ( ( int )( refCandidate2.Item1 - refCandidate1.Item1 ) );
        }

        /// <summary>
        /// Finds the first candidate information structures descriptor implementing the given type.
        /// </summary>
        /// <typeparam name="T">The type of the interface which should be implemented by the design informations structures.</typeparam>
        /// <param name="lstCandidatesDesignInfos">The candidates design informations to examine.</param>
        /// <returns>The properties (defined by T) of the design informations structures if a valid one was found.</returns>
        protected T FindInterfaceInCandidatesList<T>( List<Tuple<long, CompositeDesignInfos>> lstCandidatesDesignInfos ) where T : class
        {
            // Stays null when the list is empty or no candidate exposes properties of type T.
            T refPropertiesToReturn = null;

            // First sorts the candidates list to evaluate them based on their scores
            lstCandidatesDesignInfos.Sort( CompareByScore );
            // The list is sorted in place, so the caller's list is reordered by this call.
            foreach( Tuple<long, CompositeDesignInfos> refCandidate in lstCandidatesDesignInfos )
            {
                // Returns the first candidate (best matching one) which implementes the type required
                refPropertiesToReturn = refCandidate.Item2.GetDesignInfosProperties<T>( );
                // A candidate that matches but does not provide T is skipped, so a lower-scored
                // candidate can still win.
                if( refPropertiesToReturn != null )
                {
                    break;
                }
            }
            return ( refPropertiesToReturn );
        }

        #region Design component informations retrieval properties implementation

        /// <summary>
        /// Returns the domain properties of the composite definition defined by the given identifier.
        /// </summary>
        /// <typeparam name="T">The type of the properties to return.</typeparam>
        /// <param name="refCompositeDefinition">The identifier of the composite definition we want to get the domain properties</param>
        /// <returns>The properties (defined by T) of the domain associated to the composite definition defined by the given identifier if they exist.</returns>
        public T GetCompositeDesignInfoProperties<T>( DesignCompositeDefinitionVM refCompositeDefinition ) where T : class
        {
            // Gets the list of the descriptor definitions matching for the given composite
            List<Tuple<long, CompositeDesignInfos>> lstCandidatesDesignInfos = new List<Tuple<long, CompositeDesignInfos>>( );
            // A score of zero means no match; any other score makes the descriptor a candidate
            // ranked by that score.
            foreach( CompositeDesignInfos refItem in m_lstCompositeDesignInfos )
            {
                long lMatchingScore = refItem.MatchesComposite( refCompositeDefinition );
                if( lMatchingScore != 0 )
                {
                    lstCandidatesDesignInfos.Add( new Tuple<long, CompositeDesignInfos>( lMatchingScore, refItem ) );
                }
            }
            return ( FindInterfaceInCandidatesList<T>( lstCandidatesDesignInfos ) );
        }

        /// <summary>
        /// Returns the properties of the asset defined by the arguments describing its informations if matching descriptors exist.
        /// </summary>
        /// <typeparam name="T">The type of the asset property descriptor.</typeparam>
        /// <param name="strDomainComponentName">The name of the component of the domain containing the asset which configuration will be retrieved</param>
        /// <param name="strViewName">The name of the view defining the type of the asset</param>
        /// <param name="strParentCollectionName">The name of the composite containing the asset which configuration will be retrieved</param>
        /// <param name="strContainerName">The name of the container containing the asset which configuration will be retrieved</param>
        /// <returns>The properties (defined by T) of the asset defined by the arguments if matching (and by order of importance) informations exist.</returns>
        public T GetAssetDesignInfoProperties<T>( string strDomainComponentName, string strViewName, string strParentCollectionName, string strContainerName = null )
            where T : class
        {
            // Gets the list of the descriptor definitions matching the given arguments
            List<Tuple<long, CompositeDesignInfos>> lstCandidatesDesignInfos = new List<Tuple<long, CompositeDesignInfos>>( );
            // Collection, space, layer and external asset descriptors never describe an asset, so
            // they are left out before scoring.
            foreach( CompositeDesignInfos refItem in m_lstCompositeDesignInfos )
            {
                if( refItem is CollectionDesignInfos )
                {
                    continue;
                }
                if( refItem is SpaceDesignInfos )
                {
                    continue;
                }
                if( refItem is LayerDesignInfos )
                {
                    continue;
                }
                if( refItem is ExternalAssetDesignInfos )
                {
                    continue;
                }
                long lMatchingScore = 0;
                // The asset test must come before the containable visual test so that each
                // descriptor is scored by its own most specific rule.
                if( refItem is AssetDesignInfos)
                {
                    lMatchingScore = ( refItem as AssetDesignInfos ).MatchesInfos( strDomainComponentName, strViewName, strParentCollectionName, strContainerName );
                 }
                else if( refItem is ContainableVisualDesignInfos )
                {
                    // A containable visual descriptor is scored only on the parent collection and
                    // container, ignoring domain component and view.
                    lMatchingScore = ( refItem as ContainableVisualDesignInfos ).MatchesInfos( strParentCollectionName, strContainerName );
                }
                else if( ( refItem is VisualDesignInfos ) || ( refItem != null ) )
                {
                    // The right side of this test holds for every non-null item, so any remaining
                    // descriptor joins with the lowest score of 1 and acts as a fallback behind
                    // specific matches.
                    lMatchingScore = 1;
                }
                if( lMatchingScore != 0 )
                {
                    lstCandidatesDesignInfos.Add( new Tuple<long, CompositeDesignInfos>( lMatchingScore, refItem ) );
                }
            }
            return ( FindInterfaceInCandidatesList<T>( lstCandidatesDesignInfos ) );
        }

        /// <summary>
        /// Returns the properties of the collection defined by the arguments describing its informations if matching descriptors exist.
        /// </summary>
        /// <typeparam name="T">The type of the collection property descriptor.</typeparam>
        /// <param name="strViewName">The name of the view defining the type of the collection</param>
        /// <param name="strParentCollectionName">The name of the composite containing the asset which configuration will be retrieved</param>
        /// <param name="strContainerName">The name of the container containing the collection which configuration will be retrieved</param>
        /// <returns>The properties (defined by T) of the collection defined by the arguments if matching (and by order of importance) informations exist.</returns>
        public T GetCollectionDesignInfoProperties<T>( string strViewName, string strParentCollectionName, string strContainerName = null )
            where T : class
        {
            // Gets the list of the descriptor definitions matching the given arguments
            List<Tuple<long, CompositeDesignInfos>> lstCandidatesDesignInfos = new List<Tuple<long, CompositeDesignInfos>>( );
            foreach( CompositeDesignInfos refItem in m_lstCompositeDesignInfos )
            {
                // Asset, space, layer and external asset descriptors never describe a collection,
                // so they are left out before scoring.
                if( refItem is AssetDesignInfos )
                {
                    continue;
                }
                if( refItem is SpaceDesignInfos )
                {
                    continue;
                }
                if( refItem is LayerDesignInfos )
                {
                    continue;
                }
                if( refItem is ExternalAssetDesignInfos )
                {
                    continue;
                }
                long lMatchingScore = 0;
                // Collection descriptors are scored on view, parent collection and container;
                // containable visuals only on the last two.
                if( refItem is CollectionDesignInfos)
                {
                    lMatchingScore = ( refItem as CollectionDesignInfos ).MatchesInfos( strViewName, strParentCollectionName, strContainerName );
                }
                else if( refItem is ContainableVisualDesignInfos )
                {
                    lMatchingScore = ( refItem as ContainableVisualDesignInfos ).MatchesInfos( strParentCollectionName, strContainerName );
                }
                else if( ( refItem is VisualDesignInfos ) || ( refItem != null ) )
                {
                    // Any other non-null descriptor joins with score 1 and can answer only when no
                    // better-scored candidate provides T.
                    lMatchingScore = 1;
                }
                if( lMatchingScore != 0 )
                {
                    lstCandidatesDesignInfos.Add( new Tuple<long, CompositeDesignInfos>( lMatchingScore, refItem ) );
                }
            }
            return ( FindInterfaceInCandidatesList<T>( lstCandidatesDesignInfos ) );
        }

        /// <summary>
        /// Returns the properties of the space defined by the arguments describing its informations if matching descriptors exist.
        /// </summary>
        /// <typeparam name="T">The type of the space property descriptor.</typeparam>
        /// <param name="strViewName">The name of the view defining the type of the collection</param>
        /// <returns>The properties (defined by T) of the space defined by the arguments if matching (and by order of importance) informations exist.</returns>
        public T GetSpaceDesignInfoProperties<T>( string strViewName ) where T : class
        {
            // Gets the list of the descriptor definitions matching the given arguments
            List<Tuple<long, CompositeDesignInfos>> lstCandidatesDesignInfos = new List<Tuple<long, CompositeDesignInfos>>( );
            foreach( CompositeDesignInfos refItem in m_lstCompositeDesignInfos )
            {
                // Asset, layer, collection and external asset descriptors are left out;
                // containable visual descriptors are not, and fall into the score-1 branch below.
                if( refItem is AssetDesignInfos )
                {
                    continue;
                }
                if( refItem is LayerDesignInfos )
                {
                    continue;
                }
                if( refItem is CollectionDesignInfos )
                {
                    continue;
                }
                if( refItem is ExternalAssetDesignInfos )
                {
                    continue;
                }
                long lMatchingScore = 0;
                if( refItem is SpaceDesignInfos )
                {
                    // Space descriptors are scored only on the view name.
                    lMatchingScore = ( refItem as SpaceDesignInfos ).MatchesInfos( strViewName );
                }
                else if( ( refItem is VisualDesignInfos ) || ( refItem != null ) )
                {
                    // Every other non-null descriptor joins with score 1, ranking behind any space
                    // descriptor whose score is above 1.
                    lMatchingScore = 1;
                }
                if( lMatchingScore != 0 )
                {
                    lstCandidatesDesignInfos.Add( new Tuple<long, CompositeDesignInfos>( lMatchingScore, refItem ) );
                }
            }
            return ( FindInterfaceInCandidatesList<T>( lstCandidatesDesignInfos ) );
        }

        /// <summary>
        /// Returns the local properties of the containable visual defined by the given arguments describing its informations if matching properties exist.
        /// </summary>
        /// <typeparam name="T">The type of the containable visual property structure to retrieve</typeparam>
        /// <param name="refContainableVisualDefinition">The definition of the managed containable visual</param>
        /// <returns>The properties (defined by T) of the containable visual defined by the given arguments if matching (and by order of importance) informations exist.</returns>
        public T GetRestrictedContainableVisualDesignInfoProperties<T>( DesignLocalContainableVisualDefinitionVM refContainableVisualDefinition) where T : class
        {
            // Gets the list of the descriptor definitions matching the given arguments
            List<Tuple<long, CompositeDesignInfos>> lstCandidatesDesignInfos = new List<Tuple<long, CompositeDesignInfos>>( );
            // Only descriptors whose exact type is ContainableVisualDesignInfos are searched here,
            // as gathered when the plug-ins were loaded.
            foreach( ContainableVisualDesignInfos refItem in m_lstContainableVisualDesignInfos )
            {
                long lMatchingScore = refItem.MatchesComposite( refContainableVisualDefinition );
                if( lMatchingScore != 0 )
                {
                    lstCandidatesDesignInfos.Add( new Tuple<long, CompositeDesignInfos>( lMatchingScore, refItem) );
                }
            }
            // Sorts the candidates list to evaluate them based on their scores
            lstCandidatesDesignInfos.Sort( CompareByScore );
            foreach( Tuple<long, CompositeDesignInfos> refCandidate in lstCandidatesDesignInfos )
            {
                // Returns the first candidate (best matching one) which implementes the type required
                T refPropertiesToReturn = refCandidate.Item2.GetDesignInfosProperties<T>( );
                if( refPropertiesToReturn != null )
                {
                    // The first candidate in score order that provides T is returned; null means
                    // none did.
                    return ( refPropertiesToReturn );
                }
            }
            return ( null );
        }

        #endregion

        #endregion

        #region Protected functions

        /// <summary>
        /// Initializes the list of the available design component informations descriptors.
        /// </summary>
        private void UpdateAvailableInfosList( )
        {
            // The plug-in list must be refreshed before the descriptor lists are rebuilt from it.
            UpdatePlugInsList( );

            // Both lists are recreated so that a repeated call does not keep descriptors from an
            // earlier load.
            m_lstCompositeDesignInfos = new List<CompositeDesignInfos>( );
            m_lstContainableVisualDesignInfos = new List<ContainableVisualDesignInfos>( );
            foreach( IComposerDesignPlugIn refPlugIn in PlugIns )
            {
                // Each plug-in is initialized before its descriptors are requested, as the listing
                // may rely on the services locator.
                refPlugIn.InitializePlugIn( ServicesLocator );
                List<CompositeDesignInfos> lstPlugInCompositeDesignInfos = refPlugIn.ListAvailableCompositeDesignInfos( );
                // Descriptors are appended in plug-in order; ties in score then depend on that
                // order and on the sort, which does not preserve order.
                m_lstCompositeDesignInfos = m_lstCompositeDesignInfos.Concat(lstPlugInCompositeDesignInfos).ToList( );
                // The exact type comparison excludes subclasses of ContainableVisualDesignInfos
                // from the restricted list, though they stay in the composite list.
                IEnumerable<ContainableVisualDesignInfos> lstConatinableVisualDesignInfos =
                    lstPlugInCompositeDesignInfos.Where( item => item.GetType( ) == typeof( ContainableVisualDesignInfos ) ).Select( item => item as ContainableVisualDesignInfos );
                m_lstContainableVisualDesignInfos = m_lstContainableVisualDesignInfos.Concat( lstConatinableVisualDesignInfos ).ToList( );
            }
        }

        /// <summary>
        /// Indicates if the plug-in should be instanciated for the given Type.
        /// </summary>
        /// <param name="typPlugInType">The Type to evaluate.</param>
        /// <returns>true : The plug-in should be instanciated / false : the plug-in musn't be instanciated.</returns>
        protected override bool EvaluateCreateInstanceForPlugInType( Type typPlugInType )
        {
            // Attributes are looked up including inherited ones, so a plug-in type inherits its
            // base type's perspective association.
            object[] lstPerspectiveAttributes = typPlugInType.GetCustomAttributes( typeof( AssociatedPerspectiveAttribute ), true );
            foreach( Object refItem in lstPerspectiveAttributes )
            {
                // A plug-in is created when any one of its attributes names this perspective; a
                // type with no attribute is never created.
                if( ( refItem as AssociatedPerspectiveAttribute ).Perspective == m_strPerspectiveName )
                {
                    return ( true );
                }
            }
            return ( false );
        }

        #endregion
    }

    #endregion
}
