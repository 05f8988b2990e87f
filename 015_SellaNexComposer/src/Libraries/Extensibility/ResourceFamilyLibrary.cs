using System.Collections.Generic;
using System.Linq;

using SellaNex.Composer.Extensibility.Librairies;
using SellaNex.Composer.Extensibility.PlugIns;

using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Libraries.Extensibility
{
    /// <summary>
    /// Family list built once in the constructor from the installed plug-ins; lookups below scan it
    /// in plug-in order and the first match wins.
    /// </summary>
    public class ResourceFamilyLibrary : SellaNex.Extensibility.Libraries.IFWPlugInsLibrary<IResourceFamilyPlugIn>, IResourceFamilyLibrary
    {
        protected List<Common.DesignResourceFamily> m_lstResourceFamily = new List<Common.DesignResourceFamily>( );

        /// <summary>
        /// Constructeur uniquement utilise pour l'appel des PlugIns
        /// </summary>
        /// <param name="refServicesLocator"></param>
        public ResourceFamilyLibrary( IIFWServicesLocator refServicesLocator )
            : base( refServicesLocator )
        {
            // The list must be filled here because every lookup reads it and none reloads it.
            UpdateAvailableResourceFamilyList( );
        }

        /// <summary>
        /// Retourne la liste des familles de ressources disponible sur le système
        /// </summary>
        /// <returns></returns>
        public List<Common.DesignResourceFamily> ListAvailableResourceFamily( )
        {
            // Returns the live list, not a copy, so a caller that edits it changes what every
            // later lookup sees.
            return m_lstResourceFamily;
        }

        /// <summary>
        /// Retourne la famille d'une ressource d'après son URI
        /// </summary>
        /// <param name="refUri"></param>
        /// <returns></returns>
        public Common.DesignResourceFamily GetResourceFamilyForUri( System.Uri refUri )
        {
            foreach ( Common.DesignResourceFamily refResourceFamily in m_lstResourceFamily )
            {
                // Only the local path of the address is tested, so a query string or fragment
                // plays no part in the match.
                if ( refResourceFamily.IsMatch( refUri.LocalPath ) )
                    return refResourceFamily;
            }
            // An unmatched address yields a new unknown family rather than null, so callers need
            // no null check.
            return new Common.UnknownDesignResourceFamily( );
        }

        /// <summary>
        /// Retourne la famille d'une ressource defini par la librairie
        /// </summary>
        /// <param name="strFamilyName"></param>
        /// <returns></returns>
        public Common.DesignResourceFamily GetResourceFamilyByName( string strFamilyName )
        {
            // A null name skips the search and yields the unknown family.
            if ( strFamilyName != null )
                foreach ( Common.DesignResourceFamily refResourceFamily in m_lstResourceFamily )
                {
                    // Names are compared exactly, case included.
                    if ( refResourceFamily.Name == strFamilyName )
                        return refResourceFamily;
                }
            return new Common.UnknownDesignResourceFamily( );
        }

        /// <summary>
        /// Retourne la famille d'une ressource par son extension de fichier
        /// </summary>
        /// <param name="strExtension"></param>
        /// <returns></returns>
        public Common.DesignResourceFamily GetResourceFamilyByExtension( string strExtension )
        {
            // The argument must carry its leading dot, since each stored extension gets one
            // prepended before comparing: "png" in a family matches ".png" but not "png".
            if ( strExtension != null )
                foreach ( Common.DesignResourceFamily refResourceFamily in m_lstResourceFamily )
                {
                    // A family without extensions is skipped rather than failing the scan.
                    if ( refResourceFamily.Extensions != null )
                        foreach ( string strExt in refResourceFamily.Extensions )
                        {
                            string strLocalExtension = '.' + strExt;
                            if ( strLocalExtension == strExtension )
                                return refResourceFamily;
                        }
                }
            return new Common.UnknownDesignResourceFamily( );
        }

        /// <summary>
        /// Retourne la famille d'un modèle de propriété ressourcee defini par la librairie
        /// </summary>
        /// <param name="refDefinition"></param>
        /// <returns></returns>
        public Common.DesignResourceFamily GetResourceFamilyForDefinition( IResourcePropertyDefinition refDefinition )
        {
            // Unlike the other lookups, a null definition gives null, not the unknown family.
            if ( refDefinition == null )
                return null;
            return GetResourceFamilyByName( refDefinition.AssociatedResourceFamilyName );
        }

        /// <summary>
        /// Retourne la liste des familles de ressource disponible_sur le système grace aux PlugIns
        /// </summary>
        private void UpdateAvailableResourceFamilyList( )
        {
            // The plug-in list is refreshed first so that families come from the plug-ins
            // installed now.
            base.UpdatePlugInsList( );

            //List of all resources enabled, default or not
            m_lstResourceFamily = new List<Common.DesignResourceFamily>( );

            // Each plug-in's families are appended in plug-in order; a family name offered by two
            // plug-ins stays twice, and name lookups return the first.
            foreach ( IResourceFamilyPlugIn refPlugIn in base.PlugIns )
                m_lstResourceFamily = m_lstResourceFamily.Concat( refPlugIn.ListAvailableResourceFamily( ) ).ToList( );
        }

        IIFWServicesLocator IIFWServicesClient.ServicesLocator
        {
            set { base.ServicesLocator = value; }
        }
    }
}
