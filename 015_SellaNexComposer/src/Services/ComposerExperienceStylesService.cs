/*
 * Extends the experience styles service with a registry of composites added temporarily while
 * composing, each keyed by its instance with the tag it was registered under; null composites are
 * ignored, and the registered composites can be listed.
 */
using System.Collections.Generic;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Services;

namespace SellaNex.Composer.Services
{
    public class ComposerExperienceStylesService : ExperienceStylesService
    {
        /// <summary>
        /// Registering a composite that is already present keeps its first tag; the later tag is
        /// not stored.
        /// </summary>
        public void RegisterTemporaryComposite(CompositeModel refComposite, string strCompositeReferenceTag)
        {
            if (refComposite == null) return;
            if (!m_mapExperienceStyleModelToRegistrationTag.ContainsKey(refComposite))
            {
                m_mapExperienceStyleModelToRegistrationTag[refComposite] = strCompositeReferenceTag;
            }
        }

        /// <summary>
        /// Removes the composite's entry; a composite that was never registered is ignored.
        /// </summary>
        public void UnRegisterTemporaryComposite(CompositeModel refComposite, string strCompositeReferenceTag)
        {
            if (refComposite == null) return;
            if (m_mapExperienceStyleModelToRegistrationTag.ContainsKey(refComposite))
            {
                m_mapExperienceStyleModelToRegistrationTag.Remove(refComposite);
            }

        }

        /// <summary>
        /// Returns a new list, so callers may change it without touching the registry; it is empty
        /// when nothing is registered.
        /// </summary>
        public List<CompositeModel> GetExperienceStyleCompositeModels()
        {
            List<CompositeModel> lstCompositeModels = new List<CompositeModel>();
            foreach (var registeredCompositeModels in m_mapExperienceStyleModelToRegistrationTag)
            {
                lstCompositeModels.Add(registeredCompositeModels.Key);
            }
            return lstCompositeModels;
        }

        /// <summary>
        /// Keys use CompositeModel's equality, so registering the same instance twice leaves one
        /// entry.
        /// </summary>
        protected Dictionary<CompositeModel, string> m_mapExperienceStyleModelToRegistrationTag = new Dictionary<CompositeModel, string>();
    }
}
