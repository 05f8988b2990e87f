using System.Collections.Generic;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Resources;
using System.Linq;
using System;
using SellaNex.Presentation.Model.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using System.Diagnostics;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;

namespace SellaNex.Presentation.Model.MashUp
{
    /// <summary>
    /// Subclasses change behaviour by overriding the protected Validate and Handle hooks, because
    /// the properties themselves are not virtual. NotifyPropertyChanged comes from AbstractModel
    /// and is called by every setter.
    /// </summary>
    public class ModelsMashupModel : AbstractModel
    {
        /// <summary>
        /// Raised last in the ApiNumber setter, after the Handle hook and NotifyPropertyChanged,
        /// with the value from before and after the assignment.
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> ApiNumberChanged;

        public int ApiNumber
        {
            get { return m_refApiNumber; }
            set
            {
                // The old value is captured before the field is overwritten so the hook and the
                // event both receive it. If ValidateApiNumberChange returns false, nothing is
                // assigned and no notification of any kind is sent.
                int refOldValue = m_refApiNumber;
                if (ValidateApiNumberChange(refOldValue, value))
                {
                    m_refApiNumber = value;

                    // The hook runs after the field is written but before any listener hears of
                    // the change, so an override sees the new value and can adjust related state
                    // first. An exception thrown here skips both notifications.
                    HandleApiNumberChanged(refOldValue, m_refApiNumber);
                    NotifyPropertyChanged("ApiNumber");
                    RaiseApiNumberChanged(refOldValue, m_refApiNumber);
                }
            }
        }

        protected void RaiseApiNumberChanged(int refOldValue, int refNewValue)
        {
            // The delegate is copied to a local before the null test, so a handler removed on
            // another thread between the test and the call cannot leave a null delegate to invoke.
            IFWPropertyChangedEventHandler<int> onApiNumberChanged = ApiNumberChanged;
            if (onApiNumberChanged != null)
            {
                onApiNumberChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The default rule accepts only a different value. For example, assigning 17 while the
        /// field already holds 17 is ignored. An override can return false to veto other values as
        /// well.
        /// </summary>
        protected virtual bool ValidateApiNumberChange(int refOldValue, int refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }

        /// <summary>
        /// This is an empty extension point. An override runs inside the setter, with the field
        /// already updated and before either notification.
        /// </summary>
        protected virtual void HandleApiNumberChanged(int refOldValue, int refNewValue)
        {
        }

        /// <summary>
        /// Follows the same order as ApiNumberChanged: the Handle hook, then NotifyPropertyChanged,
        /// then this event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> NameChanged;

        public string Name
        {
            get { return m_refName; }
            set
            {
                string refOldValue = m_refName;
                if (ValidateNameChange(refOldValue, value))
                {
                    m_refName = value;

                    HandleNameChanged(refOldValue, m_refName);
                    NotifyPropertyChanged("Name");
                    RaiseNameChanged(refOldValue, m_refName);
                }
            }
        }

        protected void RaiseNameChanged(string refOldValue, string refNewValue)
        {
            IFWPropertyChangedEventHandler<string> onNameChanged = NameChanged;
            if (onNameChanged != null)
            {
                onNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateNameChange(string refOldValue, string refRequestedValue)
        {
            // String != compares contents ordinally and case-sensitively, so changing "abc" to
            // "ABC" counts as a change. Changing null to "" also counts, because null and the
            // empty string differ.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleNameChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// Raised only when the text actually differs; setting the same description again does
        /// nothing.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> DescriptionChanged;

        public string Description
        {
            get { return m_refDescription; }
            set
            {
                string refOldValue = m_refDescription;
                if (ValidateDescriptionChange(refOldValue, value))
                {
                    m_refDescription = value;

                    HandleDescriptionChanged(refOldValue, m_refDescription);
                    NotifyPropertyChanged("Description");
                    RaiseDescriptionChanged(refOldValue, m_refDescription);
                }
            }
        }

        protected void RaiseDescriptionChanged(string refOldValue, string refNewValue)
        {
            IFWPropertyChangedEventHandler<string> onDescriptionChanged = DescriptionChanged;
            if (onDescriptionChanged != null)
            {
                onDescriptionChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateDescriptionChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleDescriptionChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// Category follows the same validate, assign, hook and notify sequence as Name.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> CategoryChanged;

        public string Category
        {
            get { return m_refCategory; }
            set
            {
                string refOldValue = m_refCategory;
                if (ValidateCategoryChange(refOldValue, value))
                {
                    m_refCategory = value;

                    HandleCategoryChanged(refOldValue, m_refCategory);
                    NotifyPropertyChanged("Category");
                    RaiseCategoryChanged(refOldValue, m_refCategory);
                }
            }
        }

        protected void RaiseCategoryChanged(string refOldValue, string refNewValue)
        {
            IFWPropertyChangedEventHandler<string> onCategoryChanged = CategoryChanged;
            if (onCategoryChanged != null)
            {
                onCategoryChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateCategoryChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleCategoryChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// Author and AuthorId are separate properties with separate events, so changing one does
        /// not touch or notify the other.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> AuthorChanged;

        public string Author
        {
            get { return m_refAuthor; }
            set
            {
                string refOldValue = m_refAuthor;
                if (ValidateAuthorChange(refOldValue, value))
                {
                    m_refAuthor = value;

                    HandleAuthorChanged(refOldValue, m_refAuthor);
                    NotifyPropertyChanged("Author");
                    RaiseAuthorChanged(refOldValue, m_refAuthor);
                }
            }
        }

        protected void RaiseAuthorChanged(string refOldValue, string refNewValue)
        {
            IFWPropertyChangedEventHandler<string> onAuthorChanged = AuthorChanged;
            if (onAuthorChanged != null)
            {
                onAuthorChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateAuthorChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleAuthorChanged(string refOldValue, string refNewValue)
        {
        }

        public event IFWPropertyChangedEventHandler<string> AuthorIdChanged;

        public string AuthorId
        {
            get { return m_refAuthorId; }
            set
            {
                string refOldValue = m_refAuthorId;
                if (ValidateAuthorIdChange(refOldValue, value))
                {
                    m_refAuthorId = value;

                    HandleAuthorIdChanged(refOldValue, m_refAuthorId);
                    NotifyPropertyChanged("AuthorId");
                    RaiseAuthorIdChanged(refOldValue, m_refAuthorId);
                }
            }
        }

        protected void RaiseAuthorIdChanged(string refOldValue, string refNewValue)
        {
            IFWPropertyChangedEventHandler<string> onAuthorIdChanged = AuthorIdChanged;
            if (onAuthorIdChanged != null)
            {
                onAuthorIdChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateAuthorIdChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleAuthorIdChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// Icon is stored as a string and passed to listeners unchanged.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> IconChanged;

        public string Icon
        {
            get { return m_refIcon; }
            set
            {
                string refOldValue = m_refIcon;
                if (ValidateIconChange(refOldValue, value))
                {
                    m_refIcon = value;

                    HandleIconChanged(refOldValue, m_refIcon);
                    NotifyPropertyChanged("Icon");
                    RaiseIconChanged(refOldValue, m_refIcon);
                }
            }
        }

        protected void RaiseIconChanged(string refOldValue, string refNewValue)
        {
            IFWPropertyChangedEventHandler<string> onIconChanged = IconChanged;
            if (onIconChanged != null)
            {
                onIconChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIconChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIconChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// This event fires only when a different collection object is assigned to Roots, not when
        /// items inside the current collection change.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<MashupItemModel>> RootsChanged;

        [IFWRegisterChildrenCollection]
        public IFWObservableCollection<MashupItemModel> Roots
        {
            get { return m_refRoots; }
            set
            {
                IFWObservableCollection<MashupItemModel> refOldValue = m_refRoots;
                // Adding or removing items in the current collection does not go through this
                // setter, so it raises neither RootsChanged nor a "Roots" property notification.
                if (ValidateRootsChange(refOldValue, value))
                {
                    m_refRoots = value;

                    HandleRootsChanged(refOldValue, m_refRoots);
                    NotifyPropertyChanged("Roots");
                    RaiseRootsChanged(refOldValue, m_refRoots);
                }
            }
        }

        protected void RaiseRootsChanged(IFWObservableCollection<MashupItemModel> refOldValue, IFWObservableCollection<MashupItemModel> refNewValue)
        {
            IFWPropertyChangedEventHandler<IFWObservableCollection<MashupItemModel>> onRootsChanged = RootsChanged;
            if (onRootsChanged != null)
            {
                onRootsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<MashupItemModel>>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateRootsChange(IFWObservableCollection<MashupItemModel> refOldValue, IFWObservableCollection<MashupItemModel> refRequestedValue)
        {
            // Assigning the collection that is already held is ignored; any other collection
            // object counts as a change.
            return !(refOldValue == refRequestedValue);
        }

        public event IFWPropertyChangedEventHandler<string> OriginalLocalPathChanged;

        /// <summary>
        /// The backing field starts as "" rather than null, so assigning null later counts as a
        /// change and raises the events.
        /// </summary>
        public string OriginalLocalPath
        {
            get { return m_refOriginalLocalPath; }
            set
            {
                string refOldValue = m_refOriginalLocalPath;
                if (ValidateOriginalLocalPathChange(refOldValue, value))
                {
                    m_refOriginalLocalPath = value;

                    HandleOriginalLocalPathChanged(refOldValue, m_refOriginalLocalPath);
                    NotifyPropertyChanged("OriginalLocalPath");
                    RaiseOriginalLocalPathChanged(refOldValue, m_refOriginalLocalPath);
                }
            }
        }

        protected void RaiseOriginalLocalPathChanged(string refOldValue, string refNewValue)
        {
            IFWPropertyChangedEventHandler<string> onOriginalLocalPathChanged = OriginalLocalPathChanged;
            if (onOriginalLocalPathChanged != null)
            {
                onOriginalLocalPathChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        public event IFWPropertyChangedEventHandler<string> OriginalDataPathChanged;

        /// <summary>
        /// OriginalDataPath also starts as "", with the same null-versus-empty rule as
        /// OriginalLocalPath.
        /// </summary>
        public string OriginalDataPath
        {
            get { return m_refOriginalDataPath; }
            set
            {
                string refOldValue = m_refOriginalDataPath;
                if (ValidateOriginalDataPathChange(refOldValue, value))
                {
                    m_refOriginalDataPath = value;

                    HandleOriginalDataPathChanged(refOldValue, m_refOriginalDataPath);
                    NotifyPropertyChanged("OriginalDataPath");
                    RaiseOriginalDataPathChanged(refOldValue, m_refOriginalDataPath);
                }
            }
        }

        protected void RaiseOriginalDataPathChanged(string refOldValue, string refNewValue)
        {
            IFWPropertyChangedEventHandler<string> onOriginalDataPathChanged = OriginalDataPathChanged;
            if (onOriginalDataPathChanged != null)
            {
                onOriginalDataPathChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        public event IFWPropertyChangedEventHandler<int> OriginalProcessIDChanged;

        /// <summary>
        /// Set once by the constructor to the current process id, and settable afterwards like any
        /// other property.
        /// </summary>
        public int OriginalProcessID
        {
            get { return m_refOriginalProcessID; }
            set
            {
                int refOldValue = m_refOriginalProcessID;
                if (ValidateOriginalProcessIDChange(refOldValue, value))
                {
                    m_refOriginalProcessID = value;

                    HandleOriginalProcessIDChanged(refOldValue, m_refOriginalProcessID);
                    NotifyPropertyChanged("OriginalProcessID");
                    RaiseOriginalProcessIDChanged(refOldValue, m_refOriginalProcessID);
                }
            }
        }

        protected void RaiseOriginalProcessIDChanged(int refOldValue, int refNewValue)
        {
            IFWPropertyChangedEventHandler<int> onOriginalProcessIDChanged = OriginalProcessIDChanged;
            if (onOriginalProcessIDChanged != null)
            {
                onOriginalProcessIDChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        public event IFWPropertyChangedEventHandler<string> OriginalXpIdChanged;

        /// <summary>
        /// Unlike the two path properties, OriginalXpId starts as null.
        /// </summary>
        public string OriginalXpId
        {
            get { return m_refOriginalXpId; }
            set
            {
                string refOldValue = m_refOriginalXpId;
                if (ValidateOriginalXpIdChange(refOldValue, value))
                {
                    m_refOriginalXpId = value;

                    HandleOriginalXpIdChanged(refOldValue, m_refOriginalXpId);
                    NotifyPropertyChanged("OriginalXpId");
                    RaiseOriginalXpIdChanged(refOldValue, m_refOriginalXpId);
                }
            }
        }

        protected void RaiseOriginalXpIdChanged(string refOldValue, string refNewValue)
        {
            IFWPropertyChangedEventHandler<string> onOriginalXpIdChanged = OriginalXpIdChanged;
            if (onOriginalXpIdChanged != null)
            {
                onOriginalXpIdChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateOriginalXpIdChange(string refOldValue, string refRequestedValue)
        {
            // Only a differing string is accepted, with the same ordinal comparison as the other
            // string properties.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleOriginalXpIdChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// The backing fields are protected, so a subclass can write them directly and bypass
        /// validation, the hooks and every notification.
        /// </summary>
        protected string m_refName;
        protected string m_refDescription;
        protected string m_refCategory;
        protected string m_refAuthor;
        protected string m_refAuthorId;
        protected string m_refIcon;
        protected int m_refOriginalProcessID;
        protected string m_refOriginalXpId;
        /// <summary>
        /// ApiNumber starts at 17 without going through the setter, so no event is raised for the
        /// initial value.
        /// </summary>
        protected int m_refApiNumber = 17;
        /// <summary>
        /// Roots starts as an empty collection, so lookups on a fresh instance find nothing and
        /// return null.
        /// </summary>
        protected IFWObservableCollection<MashupItemModel> m_refRoots = new IFWObservableCollection<MashupItemModel>();
        protected string m_refOriginalLocalPath = "";
        protected string m_refOriginalDataPath = "";

        /// <summary>
        /// OriginalProcessID is assigned through its setter, so the validate and handle hooks run
        /// if the id differs from the field's default of 0. Overrides of those hooks therefore
        /// execute before any derived constructor body. No handler can have subscribed yet, so the
        /// typed event reaches no one.
        /// </summary>
        public ModelsMashupModel()
        {
            OriginalProcessID = Process.GetCurrentProcess().Id;
        }

        /// <summary>
        /// The default rule is shared with the other path property: the value is accepted only when
        /// the string differs.
        /// </summary>
        protected virtual bool ValidateOriginalLocalPathChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual bool ValidateOriginalDataPathChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// An int comparison, so only a different process id is accepted.
        /// </summary>
        protected virtual bool ValidateOriginalProcessIDChange(int refOldValue, int refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }

        /// <summary>
        /// Receives the previous collection object along with the new one, so an override can
        /// compare the two or react to the replacement.
        /// </summary>
        protected virtual void HandleRootsChanged(IFWObservableCollection<MashupItemModel> refOldValue, IFWObservableCollection<MashupItemModel> refNewValue)
        {
        }

        protected virtual void HandleOriginalLocalPathChanged(string refOldValue, string refNewValue)
        {
        }

        protected virtual void HandleOriginalDataPathChanged(string refOldValue, string refNewValue)
        {
        }

        protected virtual void HandleOriginalProcessIDChanged(int refOldValue, int refNewValue)
        {
        }

        /// <summary>
        /// Returns the matching composite, or null. strPropertyPath always ends up set: it is empty
        /// by default and holds the leftover segments joined by '/'. For visual addresses it is
        /// overwritten by the overload.
        /// </summary>
        public CompositeModel GetCompositeByPath(string strFullPath, out string strPropertyPath)
        {
            var composite = default(CompositeModel);
            strPropertyPath = string.Empty;
            strFullPath = Uri.UnescapeDataString(strFullPath);
            strFullPath = strFullPath.Replace('\\', '/');
            // None of the four prefixes starts with another, so at most one of these blocks runs.
            // Any other address returns null with an empty property path.
            if (strFullPath.StartsWith("mashup://converters/"))
            {
                string strFullConverterPath = strFullPath.Substring("mashup://converters/".Length);
                // Example: "Conv/A/B" splits into [Conv, A, B]. The first segment is the contract
                // name, and the rest form the property path.
                List<string> lstPath = strFullConverterPath.Split(new[] { '/' }).ToList<string>();
                string strContractName = lstPath[0];
                lstPath.RemoveAt(0);
                {
                    var list = lstPath;
                    // Each remaining segment is appended with a trailing slash. For example, [A,
                    // B] gives "A/B/", and the next step trims that to "A/B". With no remaining
                    // segments the path stays "".
                    strPropertyPath = list.Aggregate(strPropertyPath, (current, path) => current + (path + "/"));
                }
                if (strPropertyPath.Length > 0)
                {
                    // Only one trailing slash is removed. "Conv/" leaves [""], which becomes "/"
                    // and then "". "Conv/A/" leaves [A, ""], which becomes "A//" and then "A/".
                    strPropertyPath = strPropertyPath.Substring(0, strPropertyPath.Length - 1);
                }
                // The contract name is matched against a converter root's composite name with
                // exact case. If several roots match, the first in Roots order wins; if none
                // matches, the result is null. The property path stays set in either case.
                composite = (from item in Roots.Where<MashupItemModel>(item => item is MashupExternalConvertersModel && (item as MashupExternalConvertersModel).Composite.Name == strContractName)
                    select (item as MashupExternalConvertersModel).Composite).FirstOrDefault<CompositeModel>();
            }
            if (strFullPath.StartsWith("mashup://externals/"))
            {
                // The parsing is the same as in the converters block, but here the name is matched
                // against MashupExternalAssetModel roots.
                string strFullContractPath = strFullPath.Substring("mashup://externals/".Length);
                List<string> lstPath2 = strFullContractPath.Split(new[] { '/' }).ToList<string>();
                string strContractName2 = lstPath2[0];
                lstPath2.RemoveAt(0);
                {
                    var collection = lstPath2;
                    strPropertyPath = collection.Aggregate(strPropertyPath, (current, path) => current + (path + "/"));
                }
                if (strPropertyPath.Length > 0)
                {
                    strPropertyPath = strPropertyPath.Substring(0, strPropertyPath.Length - 1);
                }
                composite = (from item in Roots.Where<MashupItemModel>(item => item is MashupExternalAssetModel && (item as MashupExternalAssetModel).Composite.Name == strContractName2)
                    select (item as MashupExternalAssetModel).Composite).FirstOrDefault<CompositeModel>();
            }
            if (strFullPath.StartsWith("mashup://sharedcontracts/"))
            {
                // The parsing is the same again, but here the name is matched against
                // MashupSharedContractModel roots.
                string strFullContractPath2 = strFullPath.Substring("mashup://sharedcontracts/".Length);
                List<string> lstPath3 = strFullContractPath2.Split(new[] { '/' }).ToList<string>();
                string strContractName3 = lstPath3[0];
                lstPath3.RemoveAt(0);
                {
                    var enumerable = lstPath3;
                    strPropertyPath = enumerable.Aggregate(strPropertyPath, (current, path) => current + (path + "/"));
                }
                if (strPropertyPath.Length > 0)
                {
                    strPropertyPath = strPropertyPath.Substring(0, strPropertyPath.Length - 1);
                }
                composite = (from item in Roots.Where<MashupItemModel>(item => item is MashupSharedContractModel && (item as MashupSharedContractModel).Composite.Name == strContractName3)
                    select (item as MashupSharedContractModel).Composite).FirstOrDefault<CompositeModel>();
            }
            if (strFullPath.StartsWith("mashup://visuals/"))
            {
                string fullVisualPath = "";
                if (strFullPath.StartsWith("mashup://visuals/"))
                {
                    fullVisualPath = strFullPath.Substring("mashup://visuals/".Length);
                }
                // Unlike the other kinds, the visual's own name stays in the segment list, because
                // the overload checks that name again as its first step.
                List<string> lstPathSegments = fullVisualPath.Split(new[] { '/' }).ToList<string>();
                string refFirstItem = lstPathSegments.FirstOrDefault<string>();
                if (refFirstItem != null)
                {
                    // The visual is matched by name with exact case here, while the overload
                    // compares names case-insensitively. If no root matches, refVisual is null and
                    // the overload returns null.
                    var refVisual = (from item in Roots.Where<MashupItemModel>(item => item is MashupVisualModel && (item as MashupVisualModel).Name == refFirstItem)
                        select item as IPresentationModelNode).FirstOrDefault<IPresentationModelNode>();
                    // The overload consumes segments from lstPathSegments while it descends, and it always
                    // sets strPropertyPath, replacing anything set above.
                    composite = GetCompositeByPath(refVisual, lstPathSegments, out strPropertyPath);
                }
            }
            return composite;
        }

        /// <summary>
        /// Returns the resource of the first MashupResourceModel root whose key equals
        /// strResourceKey with exact case, or null if there is none.
        /// </summary>
        public ResourceModel GetResourceByKey(string strResourceKey)
        {
            return (from item in Roots.Where<MashupItemModel>(item => item is MashupResourceModel && (item as MashupResourceModel).Resource.Key == strResourceKey)
                select (item as MashupResourceModel).Resource).FirstOrDefault<ResourceModel>();
        }

        /// <summary>
        /// Walks down from refVisual, consuming one segment per level while the next segment names
        /// a child. It stops at the deepest node reached, and the segments still unconsumed become
        /// the property path.
        /// </summary>
        public static CompositeModel GetCompositeByPath(IPresentationModelNode refVisual, List<string> lstPath, out string strPropertyPath)
        {
            strPropertyPath = string.Empty;
            // Callers must pass a non-empty list, because Enumerable.First throws on an empty one.
            // The name test ignores case, so the segment "main" matches a node named "Main".
            if (refVisual == null || Enumerable.First(lstPath).ToLowerInvariant() != refVisual.Name.ToLowerInvariant())
            {
                return null;
            }
            // A single segment names the node itself, so the property path stays empty.
            if (Enumerable.Count(lstPath) == 1)
            {
                return refVisual as CompositeModel;
            }
            if (refVisual != null)
            {
                IPresentationModelNode presentationModelNode = refVisual;
                // This changes the caller's list. After the walk, the list holds only the segments
                // that were not consumed as node names.
                lstPath.RemoveAt(0);
                string refFirstItem = Enumerable.First(lstPath);
                // When the next segment names a child, the search continues in that child with the
                // shortened list, whose first segment is the child's name.
                var child = presentationModelNode.GetChild(refFirstItem);
                if (child != null)
                {
                    return GetCompositeByPath(child, lstPath, out strPropertyPath);
                }
            }
            // A leftover segment that equals this node's name in exact case is dropped, so it does
            // not become part of the property path.
            if (lstPath.Count > 0 && lstPath[0] == refVisual.Name)
            {
                lstPath.RemoveAt(0);
            }
            // Example: for [Main, Panel, Text, Value], Main matches, and Panel is found as a child
            // and matches in turn. If Text is not a child of Panel, the remaining [Text, Value] is
            // joined into "Text/Value/" and then trimmed to "Text/Value".
            strPropertyPath = Enumerable.Aggregate(lstPath, strPropertyPath, (current, path) => current + (path + "/"));
            if (strPropertyPath.Length > 0)
            {
                strPropertyPath = strPropertyPath.Substring(0, strPropertyPath.Length - 1);
            }
            // The deepest node reached is returned as a CompositeModel. If that node is some other
            // type, the result is null even though strPropertyPath was filled.
            return refVisual as CompositeModel;
        }

        /// <summary>
        /// The base class fills its own properties first. The mashup-specific copying happens only
        /// when the source is a ModelsMashupModel; any other object, or null, gets only the base
        /// behaviour.
        /// </summary>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);
            if (refObj is ModelsMashupModel)
            {
                var refToMashup = refObj as ModelsMashupModel;
                // Assigning a new collection raises RootsChanged while that collection is still
                // empty; the cloned items are added to it afterwards. A source whose Roots is null
                // leaves this model with an empty collection.
                Roots = new IFWObservableCollection<MashupItemModel>();
                if (refToMashup.Roots != null)
                {
                    foreach (MashupItemModel item in refToMashup.Roots)
                    {
                        // Items are cloned in source order with the services locator that was
                        // passed in, so the new roots keep the source's order.
                        Roots.Add(item.Clone(refServicesLocator) as MashupItemModel);
                    }
                }
                // Only these three scalar values are copied here, through their setters, so each
                // one fires its events when it differs. ApiNumber, OriginalProcessID, OriginalXpId
                // and the descriptive fields are not touched by this override.
                Name = refToMashup.Name;
                OriginalDataPath = refToMashup.OriginalDataPath;
                OriginalLocalPath = refToMashup.OriginalLocalPath;
            }
        }
    }
}
