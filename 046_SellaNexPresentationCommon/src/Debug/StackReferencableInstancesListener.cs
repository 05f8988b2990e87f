/*
 * Tracks reference-counted IFWDisposableObject instances, keeping one
 * StackReferencableInstanceInfo per object together with the call stacks of its adds and removes.
 * Initialize subscribes to the static ReferenceAdded and ReferenceRemoved events. An add creates
 * or updates the object's entry and records the stack; a remove that drops the count to zero
 * forgets the object. Entries are kept both in a dictionary keyed by object and in the observable
 * Instances collection that the debug views read. StackTraceInfo holds one captured trace, with
 * the first caller outside the reference-counting plumbing picked out as DirectCaller.
 */
#region NameSpace

using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using System.Reflection;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore;



#endregion; // NameSpace

namespace SellaNex.Presentation.Common.Debug
{
    public static class StackReferencableInstancesListener
    {
        #region Class attributes

        /// <summary>
        /// Class.Method names belonging to the reference-counting and capture code; GetStackTrace
        /// skips these frames while looking for the first real caller.
        /// </summary>
        private static string[] s_arrIgnoredCallers = new string[] {"IFWDisposableObject.AddReference",
                                                                    "IFWDisposableObject.RemoveReference",
                                                                    "StackReferencableInstancesListener.OnDisposableObjectReferenceAdded",
                                                                    "StackReferencableInstancesListener.OnDisposableObjectReferenceRemoved",
                                                                    "StackReferencableInstancesListener.GetStackTrace",
                                                                    "DesignCompositeManager.GetDesignComposite"};
        #endregion


        #region POCO Properties

        /// <summary>
        /// Set to true by Initialize and never set back to false here.
        /// </summary>
        public static bool                                        IsListening            { get; private set; }

        /// <summary>
        /// Maps each tracked object to its info. Entries are added to and removed from it together
        /// with Instances, so the two stay in step.
        /// </summary>
        public static Dictionary<IFWDisposableObject, StackReferencableInstanceInfo> ReferencablesToInfos { get; private set; }

        public static IFWObservableCollectionEx<StackReferencableInstanceInfo> Instances { get; private set; }

        /// <summary>
        /// Lower-cased type-name substrings; null means every type is tracked.
        /// </summary>
        public static List<string> Filters { get; private set; }

        #endregion; // POCO Properties

        static StackReferencableInstancesListener()
        {
            IsListening         = false;
            ReferencablesToInfos = new Dictionary<IFWDisposableObject, StackReferencableInstanceInfo>();
            Instances           = new IFWObservableCollectionEx<StackReferencableInstanceInfo>();
        }

        /// <summary>
        /// Filters are lower-cased once here because the add handler compares them with the
        /// lower-cased type name.
        /// </summary>
        public static void Initialize(List<string> lstFilters = null)
        {
            // Passing null leaves any earlier Filters in place.
            if (lstFilters != null)
            {
                Filters = lstFilters.Select(item => item.ToLower()).ToList();
            }
            IsListening = true;
            IFWDisposableObject.ReferenceAdded += OnDisposableObjectReferenceAdded;
            IFWDisposableObject.ReferenceRemoved += OnDisposableObjectReferenceRemoved;
        }

        #region Event Handling

        /// <summary>
        /// On the first reference to an object, an info is created unless Filters is set and none
        /// of its entries is a substring of the lower-cased full type name. For example, the filter
        /// "viewmodel" admits Demo.MainViewModel. Later references reuse the stored info.
        /// </summary>
        private static void OnDisposableObjectReferenceAdded(object refSender, IFWDisposableReferencingEventArgs refEventArgs)
        {
            IFWDisposableObject refDisposable = refEventArgs.Disposable;
            StackReferencableInstanceInfo refRefInfos = null;

            if (ReferencablesToInfos.ContainsKey(refDisposable) == false)
            {
                var FilterResult = refDisposable.GetType().ToString().ToLower();
                if (Filters != null)
                {
                    string filter = Filters.Where(item => FilterResult.Contains(item)).Select(item => item).FirstOrDefault();
                    if (filter == null)
                    {
                        // Objects rejected by the filters are not recorded, so each later add
                        // tests them again and their removals are ignored.
                        return;
                    }
                }
                refRefInfos = new StackReferencableInstanceInfo(refDisposable);
                ReferencablesToInfos[refDisposable] = refRefInfos;
                // Objects implementing IDebugReferencableInstance get a back-link to their info,
                // which is cleared when they are forgotten.
                if (refDisposable is IDebugReferencableInstance)
                {
                    (refDisposable as IDebugReferencableInstance).ReferenceInfos = refRefInfos;
                }
                Instances.Add(refRefInfos);
            }
            else
            {
                refRefInfos = ReferencablesToInfos[refDisposable];
            }
            // The count is copied from the object rather than kept here, so it matches the
            // object's own bookkeeping.
            refRefInfos.ReferencesCount = refDisposable.ReferencesCount;
            StackTraceInfo refCallerForAdd = GetStackTrace();
            refRefInfos.AddReferenceStacks.Add(refCallerForAdd);
            // Stores who took the reference; the remove handler takes the releasing caller's name
            // back out.
            refRefInfos.Referencers.Add(refCallerForAdd.DirectCaller);
        }

        /// <summary>
        /// Only objects that are already tracked are handled; others pass through untouched.
        /// </summary>
        private static void OnDisposableObjectReferenceRemoved(object refSender, IFWDisposableReferencingEventArgs refEventArgs)
        {
            IFWDisposableObject refDisposable = refEventArgs.Disposable;
            if (ReferencablesToInfos.ContainsKey(refDisposable))
            {
                StackReferencableInstanceInfo refRefInfos      = ReferencablesToInfos[refDisposable];
                refRefInfos.ReferencesCount               = refDisposable.ReferencesCount;
                StackTraceInfo refCallerForRemove  = GetStackTrace();
                refRefInfos.RemoveReferenceStacks.Add(GetStackTrace());
                // This removes the releasing method's name, which matches an earlier add entry
                // only when the same method both took and released the reference.
                refRefInfos.Referencers.Remove(refCallerForRemove.DirectCaller);

                // At zero references the dictionary entry, the back-link and the list entry are
                // all dropped, so a later add starts a fresh info with empty stacks.
                if (refDisposable.ReferencesCount == 0)
                {
                    ReferencablesToInfos.Remove(refDisposable);
                    if (refDisposable is IDebugReferencableInstance)
                    {
                        (refDisposable as IDebugReferencableInstance).ReferenceInfos = null;
                    }
                    Instances.Remove(refRefInfos);
                }
            }
        }
        #endregion

        #region Utilities

        /// <summary>
        /// Walks the frames from innermost outward and drops them until one is found outside
        /// s_arrIgnoredCallers. That frame becomes DirectCaller and starts the text, and every
        /// outer frame is appended after it, one per line, as "[file, line N] Class.Method" or "[]
        /// Class.Method" when there is no file name. If every frame is ignored, both strings stay
        /// empty.
        /// </summary>
        private static StackTraceInfo GetStackTrace()
        {
            string strDirectCaller = "";
            string strStackTrace   = "";

            // Passing true requests file and line details, which are present only where symbols
            // are available.
            StackTrace refCurStackTrace = new StackTrace (true);
            for (int nCurIndex = 0; nCurIndex < refCurStackTrace.FrameCount; nCurIndex++)
            {
                StackFrame refCurStackFrame = refCurStackTrace.GetFrame (nCurIndex);
                MethodBase refCurMethod     = refCurStackFrame.GetMethod();
                string     strCurFrame      = "";
                // ReflectedType is null for dynamic methods, so such a frame gets an empty class name.
                string     strClassName     = (refCurMethod.ReflectedType != null) ? refCurMethod.ReflectedType.Name : "";
                int        nLineNumber      = refCurStackFrame.GetFileLineNumber();
                var refFileName      = refCurStackFrame.GetFileName();
                if (! string.IsNullOrEmpty(refFileName))
                {
                    strCurFrame = "[" + Path.GetFileName(refFileName) + ", " + "line " + nLineNumber + "] ";
                }
                else
                {
                    strCurFrame = "[] ";
                }

                if (string.IsNullOrEmpty(strDirectCaller))
                {
                    string strCurCaller = strClassName + "." + refCurMethod.Name;
                    if (! s_arrIgnoredCallers.Contains(strCurCaller))
                    {
                        strDirectCaller = strCurCaller;
                        strCurFrame += strClassName + "." + refCurMethod.Name + "\n";
                        strStackTrace += strCurFrame;
                    }
                }
                else
                {
                    strCurFrame += strClassName + "." + refCurMethod.Name + "\n";
                    strStackTrace += strCurFrame;
                }
            }
            return new StackTraceInfo(strDirectCaller, strStackTrace);
        }
        #endregion


        #region Common Methods

        /// <summary>
        /// Returns the tracked objects of type T paired with their infos. The dictionary is created
        /// in the static constructor and its setter is private, so it is non-null here.
        /// </summary>
        public static List<KeyValuePair<IFWDisposableObject, IReferencableInstanceInfo>> GetReferencedItem<T>()
        {
            if (ReferencablesToInfos != null)
            {
                var result = ReferencablesToInfos.Where(item => item.Key is T).Select(item => new KeyValuePair<IFWDisposableObject, IReferencableInstanceInfo>(item.Key, item.Value));
                return result.ToList();
            }
            return null;
        }
        #endregion
    }



    /// <summary>
    /// One captured trace; each setter raises a change notification only when the text actually
    /// changes.
    /// </summary>
    public class StackTraceInfo : IFWTreeViewModel
    {
        public string DirectCaller
        {
            get
            {
                return m_refDirectCaller;
            }
            set
            {
                if (m_refDirectCaller != value)
                {
                    m_refDirectCaller = value;
                    NotifyPropertyChanged("DirectCaller");
                }
            }
        }

        public string StackTrace
        {
            get
            {
                return m_refStackTrace;
            }
            set
            {
                if (m_refStackTrace != value)
                {
                    m_refStackTrace = value;
                    NotifyPropertyChanged("StackTrace");
                }
            }
        }

        /// <summary>
        /// Both start empty, so the constructor raises notifications only for non-empty values.
        /// </summary>
        protected string m_refDirectCaller = "";
        protected string m_refStackTrace   = "";

        public StackTraceInfo(string strDirectCaller, string strStackTrace)
        {
            DirectCaller = strDirectCaller;
            StackTrace   = strStackTrace;
        }
    }
}
