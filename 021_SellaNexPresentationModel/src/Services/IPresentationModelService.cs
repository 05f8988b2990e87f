/*
 * Holds the current PresentationModel and supports copying: Copy returns copies of a set of
 * models, clones are registered against their originals, a clone's context reference can be looked
 * up, links are updated, and a sequence's spaces are cloned.
 */
using System;
using System.Collections.Generic;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Services
{
    public interface IPresentationModelService : IIFWService, IDisposable
    {
        PresentationModel PresentationModel { get; set; }

        IEnumerable<AbstractModel> Copy(IEnumerable<AbstractModel> refModels);

        AbstractModel GetClonedContextReference(AbstractModel model);

        void RegisterClonedModel(AbstractModel refOriginalModel, AbstractModel refClonedModel);

        void UpdateLinks(AbstractModel model);

        void CloneSequenceSpaces(SequenceModel sequence);
    }
}
