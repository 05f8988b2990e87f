/*
 * Makes deep copies of a set of presentation models and then re-links the copies. Copy clears the
 * original-to-clone map, clones each model, and replaces every space inside cloned sequences,
 * through nested sequences at any depth, with its own clone. Only after all cloning is done does
 * it call UpdateLinks on each copy and on each space found in cloned sequences, passing the
 * PresentationModel property. RegisterClonedModel fills that map and GetClonedContextReference
 * reads it, falling back to the original model, so lookups see only clones registered since the
 * last Copy or Dispose.
 */
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;

namespace SellaNex.Presentation.Model.Services
{
    public class PresentationModelService : IPresentationModelService
    {
        public IEnumerable<AbstractModel> Copy(IEnumerable<AbstractModel> refModels)
        {
            if (refModels == null)
            {
                // A null list is rejected before the map is cleared, so the registrations of the
                // previous copy survive a failed call.
                throw new ArgumentNullException("The list of models can't be null");
            }

            ClearContext();

            IList<AbstractModel> lstClonedModels = new List<AbstractModel>();
            AbstractModel refClonedModel;

            foreach (AbstractModel refModel in refModels)
            {
                refClonedModel = refModel.Clone(refModel.ServicesLocator) as AbstractModel;
                lstClonedModels.Add(refClonedModel);

                if (refClonedModel is SequenceModel)
                {
                    CloneSequenceSpaces(refClonedModel as SequenceModel);
                }
            }


            // Second pass: links are updated only once every model and nested space has been
            // cloned, as the UpdateLinks summary requires; spaces are gathered with
            // GetSequenceSpaceModels, which walks the same nesting that CloneSequenceSpaces
            // replaced.
            foreach (AbstractModel refClonedModel2 in lstClonedModels)
            {
                UpdateLinks(refClonedModel2);
                if (refClonedModel2 is SequenceModel)
                {
                    var lstSpaceModels = new List<SpaceModel>();
                    GetSequenceSpaceModels(refClonedModel2, lstSpaceModels);
                    foreach (var space in lstSpaceModels)
                    {
                        UpdateLinks(space);
                    }
                }
            }

            return lstClonedModels;
        }

        /// <summary>
        /// Depth-first collection: a space item contributes its space, a sequence recurses into its
        /// items, and anything else adds nothing. For a sequence whose items are [space item A,
        /// sequence [space item B]], the list ends as [A's space, B's space].
        /// </summary>
        protected void GetSequenceSpaceModels(AbstractModel refModel, List<SpaceModel> lstSpaceModels)
        {
            if (refModel is SpaceSequenceItemModel)
            {
                lstSpaceModels.Add((refModel as SpaceSequenceItemModel).GetSpace());
            }
            else if (refModel is SequenceModel)
            {
                foreach (SequenceItemModel item in (refModel as SequenceModel).Items)
                {
                    GetSequenceSpaceModels(item, lstSpaceModels);
                }
            }
        }

        /// <summary>
        /// Get the clone model of the original if exists. The original model if not
        /// </summary>
        /// <param name="model">The original model</param>
        /// <returns>The clone model or the original model if there is no clone</returns>
        public AbstractModel GetClonedContextReference(AbstractModel model)
        {
            if (m_refMapOriginalToClonedModel.ContainsKey(model))
            {
                return m_refMapOriginalToClonedModel[model];
            }
            else
            {
                return model;
            }
        }

        public void RegisterClonedModel(AbstractModel refOriginalModel, AbstractModel refClonedModel)
        {
            // A second registration for the same original replaces the earlier clone instead of
            // throwing.
            if (!m_refMapOriginalToClonedModel.ContainsKey(refOriginalModel))
            {
                m_refMapOriginalToClonedModel.Add(refOriginalModel, refClonedModel);
            }
            else
            {
                m_refMapOriginalToClonedModel[refOriginalModel] = refClonedModel;
            }
        }

        /// <summary>
        /// Update the links of the object model. Warnings : The calls should be done after cloning all models.
        /// </summary>
        /// <param name="model">The model to update</param>
        public void UpdateLinks(AbstractModel model)
        {
            // Passes the current PresentationModel property, which is null after Dispose or if it
            // was never set.
            model.UpdateLinks(PresentationModel);
        }

        public void CloneSequenceSpaces(SequenceModel sequence)
        {
            // Each space item's space is replaced through SetSpace by a clone made with the
            // sequence's services locator, and nested sequences are handled recursively, so spaces
            // at every depth are replaced.
            for (int i = 0; i < sequence.Items.Count; ++i)
            {
                var item = sequence.Items[i];
                if (item is SpaceSequenceItemModel)
                {
                    (item as SpaceSequenceItemModel).SetSpace((SpaceModel)(item as SpaceSequenceItemModel).GetSpace().Clone(sequence.ServicesLocator));
                }
                else if (item is SequenceModel)
                {
                    CloneSequenceSpaces(item as SequenceModel);
                }
            }
        }

        public PresentationModel PresentationModel
        {
            get; set;
        }

        public void Dispose()
        {
            PresentationModel = null;
            ClearContext();
        }

        private void ClearContext()
        {
            m_refMapOriginalToClonedModel.Clear();
        }

        private Dictionary<AbstractModel, AbstractModel> m_refMapOriginalToClonedModel = new Dictionary<AbstractModel, AbstractModel>();
    }
}
