/*
 * Connects a value read along a property path from a source object to a property on a target
 * object, and keeps a registry of such connections. IFWBinding resolves its source from
 * IFWBindingInfos and splits the source path into segments. It builds a chain of binding cells
 * from those segments and, each time the root cell reports FinalValueChanged, writes the final
 * value to the target through a custom client hook, a library item setter or reflection.
 * IFWBindingService holds created bindings in an observable collection. On each add or remove it
 * indexes the binding by its source and target objects and takes or releases a reference on it,
 * and it drops every binding tied to a source or target that raises Disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using SellaNex.Assets.Bindings.BindingCells;
using SellaNex.Assets.Bindings.Services;
using SellaNex.Assets.Common;
using SellaNex.Events;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Assets.Bindings
{
    /********************************************IFWBinding**************************************************/
    public class IFWBinding : IFWDisposableObject, IIFWBinding
    {
        // Fields
        protected IFWBindingInfos m_refBindingInfos;
        /// <summary>
        /// Head of the cell chain built from the source object along the source path; its
        /// FinalValueChanged drives updates to the target and its final value is what GetValue
        /// returns. It stays null when no source could be resolved.
        /// </summary>
        protected IFWAbstractBindingCell m_refRootBindingCell;
        /// <summary>
        /// Built lazily on the first update when TargetPropertyName has more than one segment; once
        /// set, later updates re-derive TargetObject from it instead of parsing the path again.
        /// </summary>
        protected IFWAbstractBindingCell m_refTargetCell; // Currently used to store path tail of TargetPropertyName when it is path indirect value

        // Properties
        public IFWBindingInfos BindingInfos
        {
            get
            {
                return m_refBindingInfos;
            }
            set
            {
                // Only the reference is swapped; the binding is not rebuilt, so a new value takes
                // effect only through later reads of BindingInfos.
                if (m_refBindingInfos != value)
                {
                    m_refBindingInfos = value;
                }
            }
        }
        public IFWAbstractBindingCell RootBindingCell
        {
            get
            {
                return m_refRootBindingCell;
            }
        }

        // Constructor
        public IFWBinding(IFWBindingInfos refBindingInfos)
        {
            BindingInfos = refBindingInfos;
            // Runs the whole setup, including the first push of the source value into the target,
            // before the constructor returns; when no source can be found the binding is left with
            // a null root cell.
            MakeBinding();
        }

        // Events handling
        protected void OnBindingCellFinalValueChanged(object sender, EventArgs e)
        {
            // Fires whenever the final value at the end of the source chain changes; the value is
            // re-read through GetValue rather than taken from the event arguments.
            SetPropertyOfTargetObject();
        }

        // Methods
        protected void SetPropertyOfTargetObject()
        {
            // Retrieve target object from target cell if target's property name is an indirect path
            if (BindingInfos.TargetObject != null || m_refTargetCell != null)
            {
                // The target path is parsed only once: after a multi-segment parse
                // TargetPropertyName is cut down to its last segment, so a second parse would see
                // a single token and skip the chain creation.
                if (m_refTargetCell == null)
                {
                    // Stays empty for a null TargetPropertyName, which keeps the single-object
                    // case.
                    var lstPath = new List<string>();
                    if (BindingInfos.TargetPropertyName != null)
                    {
                        lstPath = ExtractPropertyPath(BindingInfos.TargetPropertyName);
                    }
                    // A single segment needs no chain because TargetObject itself owns the
                    // property. Example: "Header/Title" gives [Header, Title], a chain is built
                    // from TargetObject and TargetPropertyName becomes "Title".
                    if (lstPath.Count > 1)
                    {
                        // If target property is indirect (path value) then create target cell and get last (tail) property name
                        m_refTargetCell = IFWAbstractBindingCell.PrepareBindingCell(BindingInfos.TargetObject, lstPath, false);
                        BindingInfos.TargetPropertyName = lstPath.Last();
                    }
                }
                if (m_refTargetCell != null)
                {
                    // Walks to the last cell while remembering the one before it; for a chain of
                    // one cell both stay on that cell.
                    IFWAbstractBindingCell refTailBindingCell = m_refTargetCell;
                    IFWAbstractBindingCell refBindingCell = refTailBindingCell;
                    while (refTailBindingCell.FollowingBindingCell != null)
                    {
                        refBindingCell = refTailBindingCell;
                        refTailBindingCell = refTailBindingCell.FollowingBindingCell;
                    }
                    // The cell before the tail supplies the new TargetObject, so the tail name in
                    // TargetPropertyName is set on whatever that cell currently holds; repeating
                    // this on each update follows changes further up the target path.
                    BindingInfos.TargetObject = refBindingCell.CellValue;
                }
            }

            if (BindingInfos.TargetObject != null) //TargetPropertyName retrieved
            {
                // Any exception from reading or writing the value is caught and dropped here, so
                // it never reaches the constructor or whatever raised FinalValueChanged.
                try
                {
                    object value = GetValue();
                    // Write path in priority order: a custom client receives the whole
                    // BindingInfos and the value, a library item goes through its own SetProperty,
                    // and any other object is set by reflection on the tail property name.
                    if (BindingInfos.TargetObject is IIFWCustomBindingClient)
                    {
                        (BindingInfos.TargetObject as IIFWCustomBindingClient).ApplyBindingValue(BindingInfos, value);
                    }
                    else if (BindingInfos.TargetObject is IFWAbstractLibraryItem)
                    {
                        (BindingInfos.TargetObject as IFWAbstractLibraryItem).SetProperty(BindingInfos.TargetPropertyName, value);
                    }
                    else
                    {
                        IFWReflection.SetValueOfProperty(BindingInfos.TargetObject, BindingInfos.TargetPropertyName, value);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        protected void MakeBinding()
        {
            // Without infos there is nothing to resolve; the root cell stays null and GetValue
            // returns null.
            if (BindingInfos == null)
            {
                return;
            }

            // Preparing the source object and property name path
            switch (BindingInfos.SourceType)
            {
                case IFWBindingSourceType.AbsoluteSource:
                    // AbsoluteSource reads from SourceObject, falling back to
                    // RelativeSourceObject; with neither set the binding is left unconnected.
                    if (BindingInfos.SourceObject == null)
                    {
                        if (BindingInfos.RelativeSourceObject == null)
                        {
                            return;
                        }
                        else
                        {
                            BindingInfos.SourceObject = BindingInfos.RelativeSourceObject;
                        }
                    }
                    break;
                case IFWBindingSourceType.BindingContext:
                    if (BindingInfos.RelativeSourceObject == null && BindingInfos.TargetObject == null)
                    {
                        return;
                    }
                    else
                    {
                        // TargetObject serves as the starting point when no relative source is
                        // given.
                        object refTmpSourceObject = BindingInfos.RelativeSourceObject ?? BindingInfos.TargetObject;
                        if (refTmpSourceObject == null)
                        {
                            return;
                        }
                        else
                        {
                            if (refTmpSourceObject is IIFWBindingContextHolder)
                            {
                                BindingInfos.SourceObject = refTmpSourceObject;
                            }
                            else //find the first parent with binding context holder interface
                            {
                                // The starting object is used as is when it holds a binding
                                // context; otherwise the walk climbs Parent links of the
                                // view-model tree. An object that is not an IFWTreeViewModel, or a
                                // tree with no holder up to its root, leaves SourceObject as it
                                // was.
                                var refParentHolder = refTmpSourceObject as IFWTreeViewModel;
                                while (refParentHolder != null)
                                {
                                    if (refParentHolder is IIFWBindingContextHolder)
                                    {
                                        BindingInfos.SourceObject = refParentHolder;
                                        break;
                                    }
                                    else
                                    {
                                        refParentHolder = refParentHolder.Parent;
                                    }
                                }
                            }
                        }
                    }
                    // The source path is rebased on the holder's BindingContext property and
                    // written back into BindingInfos. Example: "Name" becomes
                    // "BindingContext/Name", and a null or empty path becomes just
                    // "BindingContext".
                    BindingInfos.SourcePropertyName = string.IsNullOrEmpty(BindingInfos.SourcePropertyName) ? "BindingContext" : BindingInfos.SourcePropertyName.Insert(0, "BindingContext/");
                    break;
                default:
                    // Any other SourceType value makes construction of the binding throw.
                    throw new ArgumentOutOfRangeException();
            }
            // A BindingContext search that found no holder, with no SourceObject preset, ends
            // here.
            if (BindingInfos.SourceObject == null)
            {
                return;
            }

            // Source object existence is guaranted here !
            List<string> lstSourcePathTokens = new List<string>();
            if (BindingInfos.SourcePropertyName != null)
            {
                lstSourcePathTokens = ExtractPropertyPath(BindingInfos.SourcePropertyName);
            }
            // With a null SourcePropertyName the token list stays empty and the chain is prepared
            // from the source object alone.
            m_refRootBindingCell = IFWAbstractBindingCell.PrepareBindingCell(BindingInfos.SourceObject, lstSourcePathTokens, false);
            if (m_refRootBindingCell != null)
            {
                // Subscribing before the first push below means later source changes keep flowing
                // to the target.
                m_refRootBindingCell.FinalValueChanged += OnBindingCellFinalValueChanged;
            }
            // Initial push, so the target receives the current value without waiting for a change.
            SetPropertyOfTargetObject();
        }
        /// <summary>
        /// Splits a path on '/' or '\\' while ignoring separators inside square brackets, so an
        /// indexer can contain its own path. Example: "Child[items/count]/Name" gives
        /// ["Child[items/count]", "Name"].
        /// </summary>
        protected List<string> ExtractPropertyPath(string strPropertyPath)
        {
            var lstPath = new List<string>();
            int iSquareBracketsBalance = 0;
            string strValueToken = "";
            for (int i = 0; i < strPropertyPath.Length; i++)
            {
                if (iSquareBracketsBalance == 0 && (strPropertyPath[i] == '/' || strPropertyPath[i] == '\\'))
                {
                    // Empty segments from leading, trailing or doubled separators are skipped, and
                    // whitespace-only text is kept and prefixed to the next segment. Example:
                    // "/A//B" gives [A, B].
                    if (string.IsNullOrWhiteSpace(strValueToken))
                    {
                        continue;
                    }
                    lstPath.Add(strValueToken);
                    strValueToken = "";
                }
                else if (strPropertyPath[i] == '[')
                {
                    // Brackets are copied into the segment; the balance only tracks whether a
                    // separator is inside an indexer.
                    iSquareBracketsBalance++;
                    strValueToken += strPropertyPath[i];
                }
                else if (strPropertyPath[i] == ']')
                {
                    iSquareBracketsBalance--;
                    strValueToken += strPropertyPath[i];
                }
                else
                {
                    strValueToken += strPropertyPath[i];
                }
            }

            // The last segment is kept only if every bracket was closed. Example: "A/B[1" yields
            // just [A].
            if (iSquareBracketsBalance == 0 && !string.IsNullOrWhiteSpace(strValueToken))
            {
                lstPath.Add(strValueToken);
                strValueToken = "";
            }

            return lstPath;
        }

        // Abstract methods implementation
        public object GetValue()
        {
            // Returns null when MakeBinding could not resolve a source and after Dispose.
            if (m_refRootBindingCell != null)
            {
                return m_refRootBindingCell.GetFinalValue();
            }
            return null;
        }

        public override void Dispose()
        {
            // The binding owns its BindingInfos and disposes it, which nulls its source, target
            // and path properties for any other holder of that object.
            if (BindingInfos != null)
            {
                BindingInfos.Dispose();
                BindingInfos = null;
            }
            if (m_refRootBindingCell != null)
            {
                // Detached before disposing so the cell chain no longer calls back into this
                // binding.
                m_refRootBindingCell.FinalValueChanged -= OnBindingCellFinalValueChanged;
                m_refRootBindingCell.Dispose();
                m_refRootBindingCell = null;
            }
            base.Dispose();
        }
    }

    /*************************************************************************************************************/



    /*************************************IFWBindingService****************************************************/
    public class IFWBindingService : IFWDisposableObject, IIFWBindingService
    {
        // Fields
        protected IFWObservableCollection<IIFWBinding> m_lstBindings;
        /// <summary>
        /// Maps each source and each target object to the bindings that use it, so ClearBindings
        /// can find every binding tied to an object; when source and target are the same object,
        /// the binding is listed once under that key.
        /// </summary>
        protected ConcurrentDictionary<object, List<IIFWBinding>> m_refBindingMap;

        // Properties
        public IFWObservableCollection<IIFWBinding> Bindings
        {
            get
            {
                return m_lstBindings;
            }
        }

        // Constructors
        public IFWBindingService()
        {
            m_lstBindings = new IFWObservableCollection<IIFWBinding>();
            m_refBindingMap = new ConcurrentDictionary<object, List<IIFWBinding>>();
            // All indexing runs in these handlers, so bindings added to or removed from Bindings
            // directly are tracked the same as those from CreateBinding.
            m_lstBindings.ItemAdded += OnBindingAdded;
            m_lstBindings.ItemRemoved += OnBindingRemoved;
        }

        // Events handling
        protected virtual void OnBindingAdded(object sender, IFWGenericEventArgs<object> e)
        {
            IIFWBinding refBindingAdded = e.Param as IIFWBinding;
            if (refBindingAdded == null)
            {
                return;
            }
            if (refBindingAdded.BindingInfos == null)
            {
                // A binding without infos cannot be indexed, so adding one throws out of this
                // handler.
                throw new InvalidOperationException("A binding must have a not null BindingInfos property");
            }
            // For an IFWBinding, keys are read after its constructor ran, so they are the resolved
            // source and, for a multi-segment target path, the intermediate object written back
            // into TargetObject.
            if (refBindingAdded.BindingInfos.SourceObject != null)
            {
                object refSource = refBindingAdded.BindingInfos.SourceObject;
                // Disposable endpoints are watched so that their disposal clears their bindings.
                if (refSource is IIFWDisposable)
                {
                    (refSource as IIFWDisposable).Disposed += OnSourceOrTargetObjectDisposed;
                }
                // Creates the list on first use of a key; otherwise it appends the binding unless
                // it is already listed.
                m_refBindingMap.AddOrUpdate(refSource, (o) => new List<IIFWBinding>() { refBindingAdded }, (o, list) =>
                {
                    if(!list.Contains(refBindingAdded))
                    {
                        list.Add(refBindingAdded);
                    }
                    return list;
                });
            }
            if (refBindingAdded.BindingInfos.TargetObject != null)
            {
                object refTarget = refBindingAdded.BindingInfos.TargetObject;
                if (refTarget is IIFWDisposable)
                {
                    (refTarget as IIFWDisposable).Disposed += OnSourceOrTargetObjectDisposed;
                }
                m_refBindingMap.AddOrUpdate(refTarget, (o) => new List<IIFWBinding>() { refBindingAdded }, (o, list) =>
                {
                    if(!list.Contains(refBindingAdded))
                    {
                        list.Add(refBindingAdded);
                    }
                    return list;
                });
            }
            // The service holds one reference on each binding it indexes, released in
            // OnBindingRemoved.
            refBindingAdded.AddReference();
        }
        protected virtual void OnSourceOrTargetObjectDisposed(object sender, EventArgs e)
        {
            // The disposed object is the map key, so every binding that used it as source or
            // target is removed.
            ClearBindings(sender);
        }
        protected virtual void OnBindingRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            IIFWBinding refBindingRemoved = e.Param as IIFWBinding;
            if (refBindingRemoved == null)
            {
                return;
            }
            if (refBindingRemoved.BindingInfos != null)
            {
                if (refBindingRemoved.BindingInfos.SourceObject != null)
                {
                    object refSource = refBindingRemoved.BindingInfos.SourceObject;
                    if (refSource is IIFWDisposable)
                    {
                        (refSource as IIFWDisposable).Disposed -= OnSourceOrTargetObjectDisposed;
                    }
                    List<IIFWBinding> refList;
                    if (m_refBindingMap.TryGetValue(refSource, out refList))
                    {
                        refList.Remove(refBindingRemoved);
                        // Empty lists are dropped so the map keeps no keys for objects with no
                        // bindings left.
                        if (refList.Count == 0)
                        {
                            m_refBindingMap.TryRemove(refSource, out refList);
                        }
                    }
                }
                if (refBindingRemoved.BindingInfos.TargetObject != null)
                {
                    object refTarget = refBindingRemoved.BindingInfos.TargetObject;
                    if (refTarget is IIFWDisposable)
                    {
                        (refTarget as IIFWDisposable).Disposed -= OnSourceOrTargetObjectDisposed;
                    }
                    List<IIFWBinding> refList;
                    if (m_refBindingMap.TryGetValue(refTarget, out refList))
                    {
                        refList.Remove(refBindingRemoved);
                        if (refList.Count == 0)
                        {
                            m_refBindingMap.TryRemove(refTarget, out refList);
                        }
                    }
                }
            }
            // Released even when BindingInfos is already null, balancing the AddReference from
            // OnBindingAdded.
            refBindingRemoved.RemoveReference();
        }

        protected IIFWBinding GetBindingByBindingInfos(IFWBindingInfos refBindingInfos)
        {
            // Linear scan returning the first binding whose BindingInfos is this same instance, or
            // null.
            return m_lstBindings.FirstOrDefault((refBinding) => refBinding.BindingInfos == refBindingInfos);
        }
        // Methods
        public virtual IIFWBinding CreateBinding(IFWBindingInfos refBindingInfos)
        {
            // The binding is wired and has pushed its first value before it is added, so
            // OnBindingAdded indexes its resolved endpoints.
            IFWBinding refBinding = new IFWBinding(refBindingInfos);
            m_lstBindings.Add(refBinding);
            return refBinding;
        }
        public virtual object EvaluateBinding(IFWBindingInfos refBindingInfos)
        {
            object refValue = null;
            if (refBindingInfos != null)
            {
                // Construction runs MakeBinding, so a TargetObject in these infos is also written
                // once before the value is returned.
                IFWBinding refBinding = new IFWBinding(refBindingInfos);
                refValue = refBinding.GetValue();
                refBinding.Dispose(); // BindingInfos is owned by the binding object and must be disposed for disposing bindingInfos argument passed to the function through constructor of IFWBinding
            }
            return refValue;
        }
        public virtual bool RemoveBinding(IFWBindingInfos refBindingInfos)
        {
            IIFWBinding refBindingObject = GetBindingByBindingInfos(refBindingInfos);
            if (refBindingObject == null)
            {
                return false;
            }
            // Map cleanup and reference release happen in OnBindingRemoved, not here.
            return m_lstBindings.Remove(refBindingObject);
        }
        public virtual void ClearBindings(object refSourceOrTargetObject)
        {
            List<IIFWBinding> refList;
            // The key is removed before its bindings, so OnBindingRemoved finds no list under it
            // and cleans only each binding's other endpoint; an object with no bindings is a
            // no-op.
            if (m_refBindingMap.TryRemove(refSourceOrTargetObject, out refList))
            {
                foreach (var refBinding in refList)
                {
                    m_lstBindings.Remove(refBinding);
                }
            }
        }

        /// <summary>
        /// After this, Bindings returns null.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (m_lstBindings != null)
            {
                m_lstBindings.Clear();
                m_lstBindings.ItemAdded -= OnBindingAdded;
                m_lstBindings.ItemRemoved -= OnBindingRemoved;
                m_lstBindings = null;
            }
        }
    }
    /*************************************************************************************************************/
}
