/*
 * Upgrades a presentation model or a design-accelerator mashup from API number 14 to 15 in place.
 * Each conversion first creates a new "Data Tracking" contract, then UpgradeModel walks the whole
 * tree recursively. On the way it turns plain-text fonts into XML typefaces, serializes the SMTP
 * password as an IFWEncryptedString, and retargets analytics InvokeService actions to the new
 * contract. For presentations only, Convert then strips the old "Analytics" external assets and
 * "AnalyticsActivity" contracts, and adds the new contract when a Log or send rewrite flagged it.
 * The new API number is stamped last.
 */
using System;
using System.Linq;
using SellaNex.Cryptography;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Model.Targets;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Presentation.ViewModel.Bridge
{
    /// <summary>
    /// Presentation version 15 viewmodel bridging.
    /// </summary>
    public class PresentationBridgeV15: AbstractPresentationBridge
    {
        /// <summary>
        /// Target shared by every action rewritten during one conversion, so all of them point at
        /// the same contract instance; Convert adds this instance to Contracts when
        /// m_bAnalyticsUpdated is set.
        /// </summary>
        private ContractModel m_refEnterpriseAnalyticsModel;
        /// <summary>
        /// Set by UpgradeModel when UpdateLogAction or UpdateAnalyticsIAAction returns true;
        /// Convert reads it to decide whether the new contract joins the model's Contracts.
        /// </summary>
        private bool m_bAnalyticsUpdated;
        
        #region Ctor.

        /// <summary>
        /// Initializes a new instance of the <see cref="PresentationBridgeV15"/> class.
        /// </summary>
        public PresentationBridgeV15() : base(14, 15) { }

        #endregion

        #region Public methods.

        /// <summary>
        /// Converts the specified presentation model.
        /// </summary>
        /// <param name="presentationModel">The presentation model.</param>
        /// <exception cref="System.Exception">Invalid VM version to convert. ApiNumber should be  + FromApiNumber</exception>
        public override void Convert(PresentationModel presentationModel)
        {
            // Only models at API number 14 are accepted; a null model or any other number throws
            // before anything is changed.
            if (presentationModel == null || presentationModel.ApiNumber != FromApiNumber)
            {
                throw new Exception("Invalid VM version to convert. ApiNumber should be " + FromApiNumber);
            }

            // A new instance on each call, so separate conversions never share one contract.
            m_refEnterpriseAnalyticsModel = new ContractModel { Name = "Data Tracking", Domain = "EnterpriseAnalytics" };

            // The tree walk runs before the cleanup, so actions are rewritten while the old
            // analytics asset and contract are still in the model's lists.
            UpgradeModel(presentationModel);
            //Clean old Analytics : external asset and contract
            CleanUpOldAnalytics(presentationModel);

            if(m_bAnalyticsUpdated)
            {
                // Older models can have a null Contracts list, so one is created before the new
                // contract is added.
                if (presentationModel.Contracts == null)
                {
                    presentationModel.Contracts = new SellaNex.SystemCore.IFWObservableCollectionEx<ContractModel>();
                }

                presentationModel.Contracts.Add(m_refEnterpriseAnalyticsModel);
            }
            // Stamped last, so if any earlier step throws, the model keeps API number 14.
            presentationModel.ApiNumber = ToApiNumber;
        }

        /// <summary>
        /// convert a design accelerator
        /// </summary>
        /// <param name="mashupModel"></param>
        public override void ConvertDesignAccelerator(ModelsMashupModel mashupModel)
        {
            if (mashupModel == null || mashupModel.ApiNumber != FromApiNumber)
            {
                throw new Exception("Invalid Model version to convert. ApiNumber should be " + FromApiNumber);
            }

            // The mashup path runs the same tree upgrade so that rewritten actions get a target,
            // but it neither cleans up old analytics nor adds this contract to any collection.
            m_refEnterpriseAnalyticsModel = new ContractModel { Name = "Data Tracking", Domain = "EnterpriseAnalytics" };
            UpgradeModel(mashupModel);
            mashupModel.ApiNumber = ToApiNumber;
        }

        #endregion

        #region Private methods.

        private void UpgradeModel(IFWTreeViewModel refModel)
        {
            // Each node gets at most one type-specific upgrade, checked in this order, and then
            // its children are visited regardless of type.
            if (refModel is CollectionModel)
            {
                UpgradeCollection((CollectionModel)refModel);
            }
            else if (refModel is AssetModel)
            {
                UpgradeAsset((AssetModel)refModel);
            }
            else if (refModel is InvokeServiceModel)
            {
                UpdateInvokeServiceAction((InvokeServiceModel)refModel);
                // Because of the short-circuit, UpdateAnalyticsIAAction is skipped when
                // UpdateLogAction has already rewritten the action; either true result marks the
                // analytics contract as needed.
                if (UpdateLogAction((InvokeServiceModel)refModel) || UpdateAnalyticsIAAction((InvokeServiceModel)refModel))
                {
                    m_bAnalyticsUpdated = true;
                }
            }
            else if (refModel is ExternalAssetModel)
            {
                ExternalAssetModel refExtAssetModel = (ExternalAssetModel) refModel;
                // Only SMTP mail external assets carry a password that needs converting.
                if (refExtAssetModel.ExternalAssetName == "SmtpMail")
                {
                    UpdateSmtpPassword(refExtAssetModel);
                }
            }

            // Depth-first recursion: a parent is upgraded before its children, and every
            // descendant is visited.
            foreach (var child in refModel.Children)
            {
                UpgradeModel(child);
            }
        }

        private void UpgradeCollection(CollectionModel collectionModel)
        {
            // Timeline collections keep their scale font in "TimescaleFont".
            if (collectionModel.Visual == "Timeline")
            {
                UpgradeFontProperty(collectionModel, "TimescaleFont");
            }
        }

        private void UpgradeAsset(AssetModel assetModel)
        {
            // The six text-bearing visuals get their "Font" upgraded; "Text input" also has
            // "InstructionFont". Other visuals are left unchanged.
            if (assetModel.Visual == "DefaultText" || assetModel.Visual == "Button" || assetModel.Visual == "ImageButton" ||
                assetModel.Visual == "ToggleButton" || assetModel.Visual == "ImageToggleButton" || assetModel.Visual == "Text input")
            {
                UpgradeFontProperty(assetModel, "Font");

                if (assetModel.Visual == "Text input")
                {
                    UpgradeFontProperty(assetModel, "InstructionFont");
                }
            }
        }

        private void UpdateInvokeServiceAction(InvokeServiceModel invokeServiceModel)
        {
            // Only the first parameter named "value" that holds a ValueParameterModel is
            // converted; later matches are ignored.
            if (invokeServiceModel.Name == "SetFont")
            {
                //find the parameter for the value of the interactive application service.
                var param = invokeServiceModel.Parameters.FirstOrDefault(setFontParam => (setFontParam.ParamName == "value" && (setFontParam.Parameter as ValueParameterModel != null)));

                //if the param is found with a value format valuePropertyValueModel
                if (param != null)
                {
                    var valueParam = (ValueParameterModel)param.Parameter;
                    var valueProperty = valueParam.Value as ValuePropertyValueModel;
                    // Only plain-format values are converted, so values already in XML format are
                    // skipped and a second run changes nothing.
                    if (valueProperty != null && valueProperty.ValueFormat == ValuePropertyValueFormats.ePlain)
                    {
                        var oldFont = valueProperty.ExplicitValue;

                        // When the lookup gives null, the old plain value stays and a warning is
                        // logged instead of throwing.
                        var fontInfo = IFWFontHelper.GetFontInfo(oldFont);
                        if (fontInfo != null)
                        {
                            var newFont = fontInfo.GetDefaultTypeface();
                            // The parameter's value is replaced by the serialized default
                            // typeface, and its format is switched to XML so the plain-format
                            // check skips it afterwards.
                            valueParam.Value = new ValuePropertyValueModel { ExplicitValue = newFont.Serialize().ToString(), ValueFormat = ValuePropertyValueFormats.eXml };
                        }
                        else
                        {
                            IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Bridge 15: Can't bridge font '" + oldFont + "' in SetFont action.", IFWLogPriority.High);
                        }
                    }
                }
            }
        }

        private void UpdateSmtpPassword(ExternalAssetModel externalAsset)
        {
            // Defaults to false, so when no runtime service is registered the password is left as
            // it is.
            bool bIsDesignmode = false;
            if (ServicesLocator.HasService<IIFWRuntimeService>())
            {
                bIsDesignmode = ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode;
            }

            if(!bIsDesignmode)
            {
                return;
            }

            // The name match is case-sensitive, and only the first "password" property is used.
            var passwordProperty = externalAsset.Properties.FirstOrDefault(prop => (prop.Name == "password"));
            if (passwordProperty != null)
            {
                if (passwordProperty.RuntimeData != null)
                {
                    // The clear text comes from RuntimeData; null, empty or whitespace leaves the
                    // property untouched.
                    var password = passwordProperty.RuntimeData.ToString();
                    if (!string.IsNullOrWhiteSpace(password))
                    {
                        var encryptedPassword = new IFWEncryptedString(password);

                        // The stored value becomes the serialized IFWEncryptedString in XML
                        // format, replacing whatever Value held before.
                        passwordProperty.Value = new ValuePropertyValueModel { ExplicitValue = encryptedPassword.Serialize().ToString(), ValueFormat = ValuePropertyValueFormats.eXml };
                    }
                }
            }
        }

        private void UpgradeFontProperty(VisualModel visual, string propertyName)
        {
            var fontProperty = visual.Properties.FirstOrDefault(prop => (prop.Name == propertyName));
            // All four conditions must hold: the property exists, its value is a
            // ValuePropertyValueModel, runtime data is present and the format is plain. Otherwise
            // the property is left as it is.
            if (fontProperty != null && fontProperty.Value is ValuePropertyValueModel && fontProperty.RuntimeData != null && ((ValuePropertyValueModel)fontProperty.Value).ValueFormat == ValuePropertyValueFormats.ePlain)
            {
                // Unlike the SetFont path, which reads ExplicitValue, the font text here comes
                // from RuntimeData.
                var oldFont = fontProperty.RuntimeData.ToString();

                var fontInfo = IFWFontHelper.GetFontInfo(oldFont);

                if (fontInfo != null)
                {
                    var newFont = fontInfo.GetDefaultTypeface();
                    fontProperty.Value = new ValuePropertyValueModel { ExplicitValue = newFont.Serialize().ToString(), ValueFormat = ValuePropertyValueFormats.eXml };
                }
                else
                {
                    // The warning names the visual so the unconverted property can be found; its
                    // plain value stays.
                    IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Bridge 15: Can't bridge font '" + oldFont + "' on Visual '" + visual.Name + "'.", IFWLogPriority.High);
                }
            }
        }

        private void CleanUpOldAnalytics(PresentationModel presentationModel)
        {
            if (presentationModel.ExternalAssets != null)
            {
                // The index only advances when nothing is removed, because RemoveAt shifts the
                // next item into the same slot. For example, [Analytics, Analytics, X] removes at
                // 0 twice and then keeps X.
                for (int index = 0; index < presentationModel.ExternalAssets.Count;)
                {
                    ExternalAssetModel refExtAssetModel = presentationModel.ExternalAssets[index];

                    if (refExtAssetModel.ExternalAssetName == "Analytics")
                    {
                        presentationModel.ExternalAssets.RemoveAt(index);
                    }
                    else
                    {
                        index++;
                    }
                }
            }

            if (presentationModel.Contracts != null)
            {
                // Same removal pattern for contracts: every "AnalyticsActivity" entry goes, and
                // the rest keep their order.
                for (int index = 0; index < presentationModel.Contracts.Count;)
                {
                    ContractModel refContractModel = presentationModel.Contracts[index];

                    if (refContractModel.Name == "AnalyticsActivity")
                    {
                        presentationModel.Contracts.RemoveAt(index);
                    }
                    else
                    {
                        index++;
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites a "Log" action whose local target is a shared contract named
        /// "AnalyticsActivity" into a "Send" on the new contract. It returns true only when it made
        /// that rewrite.
        /// </summary>
        private bool UpdateLogAction(InvokeServiceModel action)
        {
            if (action == null)
            {
                return false;
            }

            if (!(action.Target is LocalTargetReferenceModel))
            {
                return false;
            }

            PropertyValueModel refPropertyValue = ((LocalTargetReferenceModel)action.Target).Target;
            if (refPropertyValue == null ||
                !(refPropertyValue is SharedContractPropertyValueModel))
            {
                return false;
            }

            ContractModel refContractModel = ((SharedContractPropertyValueModel)refPropertyValue).GetComposite() as ContractModel;
            if (refContractModel.Name == "AnalyticsActivity" && action.Name == "Log")
            {
                // The target is replaced by a new reference to the shared "Data Tracking"
                // contract, so the old contract reference is dropped.
                action.Target = new LocalTargetReferenceModel() { Target = new SharedContractPropertyValueModel() { Composite = m_refEnterpriseAnalyticsModel } };
                action.Name = "Send";
                // Keeps only parameters named "value" in any letter case and renames them to
                // "Value". For example, [name, VALUE, extra] becomes [Value], and EventName is
                // then appended.
                for (int i = 0; i < action.Parameters.Count; )
                {
                    if (action.Parameters[i].ParamName.ToLower() != "value")
                    {
                        action.Parameters.RemoveAt(i);
                    }
                    else
                    {
                        action.Parameters[i].ParamName = "Value";
                        ++i;
                    }
                }
                // Every converted Log becomes a Send with a fixed "LogInteraction" event name.
                action.Parameters.Add(new ServiceParameterModel { ParamName = "EventName", Parameter = new ValueParameterModel() { Value = new ValuePropertyValueModel() { ExplicitValue = "LogInteraction" } } });

                return true;
            }

            return false;
        }

        /// <summary>
        /// Rewrites actions aimed at the old "Analytics" external asset. It returns true only for
        /// the lowercase "send" case; "Setenabled" is retargeted but reports false.
        /// </summary>
        private bool UpdateAnalyticsIAAction(InvokeServiceModel action)
        {
            if (action == null)
            {
                return false;
            }

            if (!(action.Target is LocalTargetReferenceModel))
            {
                return false;
            }

            PropertyValueModel refPropertyValue = ((LocalTargetReferenceModel)action.Target).Target;
            if (refPropertyValue == null ||
                !(refPropertyValue is ExternalAssetPropertyValueModel))
            {
                return false;
            }

            ExternalAssetModel refExternalAssetModel = ((ExternalAssetPropertyValueModel)refPropertyValue).GetComposite() as ExternalAssetModel;
            if (refExternalAssetModel == null || (refExternalAssetModel != null && refExternalAssetModel.ExternalAssetName != "Analytics"))
            {
                return false;
            }

            // The names are matched exactly, so "Send" or "SetEnabled" with other casing fall
            // through to the final false.
            if (action.Name == "send")
            {
                action.Target = new LocalTargetReferenceModel() { Target = new SharedContractPropertyValueModel() { Composite = m_refEnterpriseAnalyticsModel } };
                action.Name = "Send";

                if (action.Parameters != null)
                {
                    AbstractParameterModel nameParam = null;
                    AbstractParameterModel valueParam = null;
                    AbstractParameterModel scoreParam = null;

                    // Each recognised parameter's inner model is moved out, and its old wrapper is
                    // nulled before the list is cleared. If a name repeats, the last one wins, and
                    // unrecognised names are dropped.
                    foreach (var param in action.Parameters)
                    {
                        if (param != null)
                        {
                            if (param.ParamName == "key")
                            {
                                nameParam = param.Parameter;
                                param.Parameter = null;
                            }
                            else if (param.ParamName == "value")
                            {
                                valueParam = param.Parameter;
                                param.Parameter = null;
                            }
                            else if (param.ParamName == "comment")
                            {
                                scoreParam = param.Parameter;
                                param.Parameter = null;
                            }
                        }
                    }

                    // The list is rebuilt in a fixed order: EventName from "key", then Value from
                    // "value", then Comment from "comment". For example, [comment, key] becomes
                    // [EventName, Comment].
                    action.Parameters.Clear();

                    if (nameParam != null)
                    {
                        action.Parameters.Add(new ServiceParameterModel { ParamName = "EventName", Parameter = nameParam });
                    }

                    if (valueParam != null)
                    {
                        action.Parameters.Add(new ServiceParameterModel { ParamName = "Value", Parameter = valueParam });
                    }

                    if (scoreParam != null)
                    {
                        action.Parameters.Add(new ServiceParameterModel { ParamName = "Comment", Parameter = scoreParam });
                    }
                }

                // Counts as an update even when Parameters is null and nothing was remapped.
                return true;
            }
            else if (action.Name == "Setenabled")
            {
                action.Target = new LocalTargetReferenceModel() { Target = new SharedContractPropertyValueModel() { Composite = m_refEnterpriseAnalyticsModel } };
                bool bValue = GetSetCollectAnalyticsActionValue(action);
                // The boolean from the first parameter picks the new action name: true gives
                // "Resume" and false gives "Pause". All parameters are then removed.
                action.Name = bValue ? "Resume" : "Pause";

                action.Parameters.Clear();

                return false;  // don't count that case as analytics update
            }

            return false;
        }

        #region Action Helpers

        /// <summary>
        /// Defaults to true (Resume) unless the first parameter is a ValueParameterModel whose Data
        /// parses with bool.TryParse. For example, "False" gives Pause, while "0" or a missing
        /// value gives Resume.
        /// </summary>
        private bool GetSetCollectAnalyticsActionValue(InvokeServiceModel action)
        {
            if (action.Parameters != null && action.Parameters.Count > 0 && action.Parameters[0] != null && action.Parameters[0].Parameter is SellaNex.Presentation.Model.Parameters.ValueParameterModel)
            {
                bool bValue;
                var parameter = action.Parameters[0].Parameter as SellaNex.Presentation.Model.Parameters.ValueParameterModel;
                if (parameter.Value != null && parameter.Value.Data != null && bool.TryParse(parameter.Value.Data.ToString(), out bValue))
                {
                    return bValue;
                }
            }

            return true;
        }

        #endregion Action Helpers

        #endregion
    }
}
