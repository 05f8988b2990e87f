/*
 * Keeps names unique within a presentation for sequences, resource keys, assets and any named
 * model. Each kind pairs a Get method that returns a unique name with an Is method that checks a
 * candidate name. Scoped forms take a collection to search and an ignore list of models to skip.
 */
using System.Collections;
using System.Collections.Generic;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Services
{
    public interface IPlayerNamingService : IIFWService, IIFWServicesClient
    {
        PresentationModel CurrentPresentationModel { get; set; }

        string GetUniqueSequenceModelName(SequenceModel refModel, string strName, List<INamedModel> lstIgnoreList);
        bool IsUniqueSequenceModelNameWithin(SequenceModel refModel, string strNewName, ICollection colScope, List<INamedModel> lstIgnoreList);

        string GetUniqueResourceModelKey(ResourceModel refModel, string strName);
        bool IsUniqueResourceModelKey(ResourceModel refModel, string strNewName);

        /// <summary>
        /// The asset Get method is scoped by a SpaceModel, while the asset Is check beside it takes
        /// a plain collection.
        /// </summary>
        string GetUniqueAssetModelNameWithin(INamedModel refModel, string strName, SpaceModel refSpaceModel, List<INamedModel> lstIgnoreList);
        bool IsUniqueAssetModelNameWithin(INamedModel refModel, string strNewName, ICollection colScope, List<INamedModel> lstIgnoreList);

        bool IsUniqueModelNameWithin(INamedModel refModel, string strNewName, ICollection colScope, List<INamedModel> lstIgnoreList);
        string GetUniqueModelName(INamedModel refModel,string strName);
        string GetUniqueModelNameWithin(INamedModel refModel,string strName, ICollection colScope, List<INamedModel> lstIgnoreList);

        /// <summary>
        /// Recursive forms apply naming starting from a sequence, or from a space for one newly
        /// added model.
        /// </summary>
        void PerformNamingRecursivelyFromSequence(SequenceModel refSequenceModel);
        void PerformNamingRecursivelyFromSpace(SpaceModel refSpaceModel, INamedModel refNewModel);

        void RenameSequenceTree(SequenceModel refModel);
    }
}
