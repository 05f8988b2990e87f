/*
 * Takes a snapshot of a reference-counted disposable object for a debug tree view and formats its
 * reference history as semicolon-separated text. The constructor reads the type name, namespace,
 * current reference count, hash code and ToString of the object, plus the local time at which the
 * snapshot is made. The two stack collections start empty and hold StackTraceInfo entries;
 * TraceInfos cancels add/remove pairs that come from the same place and lays the leftovers side by
 * side, one report row per stack line. Every property setter raises a change notification only
 * when the value actually differs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore;


namespace SellaNex.Presentation.Common.Debug
{
    public class StackReferencableInstanceInfo : IFWTreeViewModel, IReferencableInstanceInfo
    {
        #region properties
        /// <summary>
        /// Class Name of the referencable object.
        /// </summary>
        public string ClassName
        {
            get { return m_refClassName; }
            set
            {
                if (m_refClassName != value)
                {
                    m_refClassName = value;
                    NotifyPropertyChanged("ClassName");
                }
            }
        }

        /// <summary>
        /// Namespace.
        /// </summary>
        public string Namespace
        {
            get { return m_refNamespace; }
            set
            {
                if (m_refNamespace != value)
                {
                    m_refNamespace = value;
                    NotifyPropertyChanged("Namespace");
                }
            }
        }

        /// <summary>
        /// Number of references.
        /// </summary>
        public int ReferencesCount
        {
            get { return m_refReferencesCount; }
            set
            {
                if (m_refReferencesCount != value)
                {
                    m_refReferencesCount = value;
                    NotifyPropertyChanged("ReferencesCount");
                }
            }
        }

        /// <summary>
        /// CreationTime of the object.
        /// </summary>
        public string CreationTime
        {
            get { return m_refCreationTime; }
            set
            {
                if (m_refCreationTime != value)
                {
                    m_refCreationTime = value;
                    NotifyPropertyChanged("CreationTime");
                }
            }
        }

        /// <summary>
        /// HashCode of the object.
        /// </summary>
        public string HashCode
        {
            get { return m_refHashCode; }
            set
            {
                if (m_refHashCode != value)
                {
                    m_refHashCode = value;
                    NotifyPropertyChanged("HashCode");
                }
            }
        }

        /// <summary>
        /// Description of the object.
        /// </summary>
        public string Description
        {
            get { return m_refDescription; }
            set
            {
                if (m_refDescription != value)
                {
                    m_refDescription = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Stack traces of added references; the setter swaps the whole collection, and bound views
        /// learn of the swap through the change notification.
        /// </summary>
        public IFWObservableCollectionEx<StackTraceInfo> AddReferenceStacks
        {
            get { return m_refAddReferenceStacks; }
            set
            {
                if (m_refAddReferenceStacks != value)
                {
                    m_refAddReferenceStacks = value;
                    NotifyPropertyChanged("AddReferenceStacks");
                }
            }
        }

        /// <summary>
        /// Counterpart of AddReferenceStacks for removed references; TraceInfos pairs entries
        /// across the two.
        /// </summary>
        public IFWObservableCollectionEx<StackTraceInfo> RemoveReferenceStacks
        {
            get { return m_refRemoveReferenceStacks; }
            set
            {
                if (m_refRemoveReferenceStacks != value)
                {
                    m_refRemoveReferenceStacks = value;
                    NotifyPropertyChanged("RemoveReferenceStacks");
                }
            }
        }

        /// <summary>
        /// Referencers of the object.
        /// </summary>
        public IFWObservableCollectionEx<string> Referencers
        {
            get { return m_refReferencers; }
            set
            {
                if (m_refReferencers != value)
                {
                    m_refReferencers = value;
                    NotifyPropertyChanged("Referencers");
                }
            }
        }
        #endregion


        #region internal variables
        /// properties
        protected string m_refClassName = ""; // Class Name
        protected string m_refNamespace; // Namespace
        protected int m_refReferencesCount;
        protected string m_refCreationTime;
        protected string m_refHashCode;
        protected string m_refDescription;

        /// <summary>
        /// Created with the instance, so TraceInfos and bindings find empty collections rather than
        /// null.
        /// </summary>
        protected IFWObservableCollectionEx<StackTraceInfo> m_refAddReferenceStacks = new IFWObservableCollectionEx<StackTraceInfo>();
        protected IFWObservableCollectionEx<StackTraceInfo> m_refRemoveReferenceStacks = new IFWObservableCollectionEx<StackTraceInfo>();

        protected IFWObservableCollectionEx<string> m_refReferencers = new IFWObservableCollectionEx<string>();
        #endregion

        #region constructor
        /// <summary>
        /// Reads everything from refDisposableObject once; later changes to its reference count are
        /// not reflected unless ReferencesCount is set again.
        /// </summary>
        public StackReferencableInstanceInfo(IFWDisposableObject refDisposableObject)
        {
            Type refType = refDisposableObject.GetType();
            ClassName = refType.Name;
            Namespace = refType.Namespace;
            ReferencesCount = refDisposableObject.ReferencesCount;
            // Records when this snapshot was built, in the current culture's long time format, not
            // when the object itself was created.
            CreationTime = DateTime.Now.ToLongTimeString();
            HashCode = refDisposableObject.GetHashCode().ToString();
            Description = refDisposableObject.ToString();
        }
        #endregion

        #region functions

        /// <summary>
        /// Builds the report in four steps: truncate each stack, cancel matching add/remove pairs,
        /// keep at most five lines of each leftover, then merge both columns row by row. With no
        /// leftover stacks on either side the result is an empty string, without even the class
        /// line.
        /// </summary>
        public string TraceInfos()
        {
            string refRes = "";
            // Prefix for the first row only; later rows replace it with ';;;' so the stack columns
            // stay under the same headings.
            string refLine1 = ClassName + ";" + CreationTime + ";" + ReferencesCount + ';';
   
            List<string> refTrackInfosAdds = new List<string>();
            List<string> refTrackInfosRemoves = new List<string>();
            foreach (var item in AddReferenceStacks)
            {
                // Only the first 500 characters of each stack are kept, which can cut its last
                // kept line short.
                refTrackInfosAdds.Add(item.StackTrace.Substring(0, Math.Min(500, item.StackTrace.Length)));
            }

            foreach (var item in RemoveReferenceStacks)
            {
                refTrackInfosRemoves.Add(item.StackTrace.Substring(0, Math.Min(500, item.StackTrace.Length)));
            }

            // Loops over copies so matched entries can be removed from the live lists mid-loop.
            foreach (var trackInfoAdd in refTrackInfosAdds.ToList())
            {
                var spTrackInfoAdd = trackInfoAdd.Split('\n');
                // Stacks with fewer than three lines are never paired and always reach the report.
                if (spTrackInfoAdd.Count() > 2)  
                {
                    // Compares the first two lines from their first ']' onward, so any prefix
                    // before the bracket is ignored; both lines must contain a ']' or Substring
                    // throws.
                    var addClass = spTrackInfoAdd[0].Substring(spTrackInfoAdd[0].IndexOf(']'));
                    var addFunction = spTrackInfoAdd[1].Substring(spTrackInfoAdd[1].IndexOf(']'));


                    foreach (var trackInfoRemove in refTrackInfosRemoves.ToList())
                    {
                        var spTrackInfoRemove = trackInfoRemove.Split('\n');
                        if (spTrackInfoRemove.Count() > 2) 
                        {
                            var removeClass = spTrackInfoRemove[0].Substring(spTrackInfoRemove[0].IndexOf(']'));
                            var removeFunction = spTrackInfoRemove[1].Substring(spTrackInfoRemove[1].IndexOf(']'));

                            // Each add cancels at most one remove, the first with the same two
                            // lines, so duplicate stacks cancel one for one.
                            if (addClass == removeClass && addFunction == removeFunction)
                            {
                                refTrackInfosAdds.Remove(trackInfoAdd);
                                refTrackInfosRemoves.Remove(trackInfoRemove);
                                break;
                            }
                        }
                    }
                }
            }


            List<string> refTrackLinesAdd = new List<string>();
            foreach (var track in refTrackInfosAdds)
            {
                var refTrackAddLines = track.Split('\n');

                int index = 0;

                foreach (var refLine in refTrackAddLines)
                {
                    // Up to five lines per stack, followed by a blank '  ' entry that separates
                    // stacks in the column.
                    refTrackLinesAdd.Add(refLine);
                    index++;
                    if (index >= 5)
                        break;
                }

                refTrackLinesAdd.Add("  ");
            }

            List<string> refTrackLinesRemove = new List<string>();
            foreach (var track in refTrackInfosRemoves)
            {
                var refTrackRemoveLines = track.Split('\n');
                int index = 0;

                foreach (var refLine in refTrackRemoveLines)
                {
                    refTrackLinesRemove.Add(refLine);
                    index++;
                    if (index >= 5)
                        break;
                }

                refTrackLinesRemove.Add("  ");
            }

            // Walks to the longer of the two columns, padding the shorter side with empty strings.
            // Example: ClassName Foo, CreationTime T, count 2 and one leftover add stack of three
            // lines give four rows: 'Foo;T;2;line1;', ';;;line2;', ';;;line3;' and ';;;  ;', each
            // ending in a newline.
            for (int index = Math.Max(refTrackLinesAdd.Count(), refTrackLinesRemove.Count()), i = 0; i != index; ++i)
            {
                string refStrLineAdd = "";
                string refStrLineRemove = "";
                if (i < refTrackLinesAdd.Count())
                    refStrLineAdd = refTrackLinesAdd[i];

                if (i < refTrackLinesRemove.Count())
                    refStrLineRemove = refTrackLinesRemove[i];
                
                refRes += refLine1 + refStrLineAdd + ";" + refStrLineRemove + "\n";
                refLine1 = ";;;";
            }

            return refRes;
        }
        #endregion
    }
}
