/*
 * Adds a priority, renderer names and gesture descriptions to the library item infos of a view
 * type. Gestures are read once, during construction, from the type's gesture definition
 * attributes.
 */
using System;
using System.Collections.Generic;

using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using SellaNex.Assets.Common;
using SellaNex.Assets.Attributes;

namespace SellaNex.Assets.Infos
{
    /// <summary>
    /// Base object representing informations about a view that is used in the library
    /// </summary>
    public abstract class IFWViewInfos : IFWLibraryItemInfos
    {
        /// <summary>
        /// Holds a single renderer name until a derived constructor or a caller assigns Renderer.
        /// </summary>
        private string[] m_strRenderer = { "WPF 2D" };
        protected int m_nPriority;
        protected List<IFWGestureInfos> m_lstGestureInfos;

        #region Properties
        public int Priority
        {
            get { return m_nPriority; }
            // Stays 0 unless a derived constructor sets it.
            protected set { m_nPriority = value; }
        }

        public List<IFWGestureInfos> GestureInfos
        {
            get
            {
                // Returns the internal list itself, so changes made by callers show up in these
                // infos.
                return m_lstGestureInfos;
            }
        }

        public string[] Renderer
        {
            get
            {
                return m_strRenderer;
            }
            set
            {
                m_strRenderer = value;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor using a type
        /// </summary>
        /// <param name="typViewType">The type of the view</param>
        public IFWViewInfos(System.Type typViewType)
            : base(typViewType)
        {
            m_lstGestureInfos = new List<IFWGestureInfos>();
            
            // Inherited attributes are included, so gestures declared on base view types appear
            // too. Filtering by type lets the foreach cast each element without failing.
            var objListGestures = typViewType.GetCustomAttributes(typeof(IFWGestureDefinitionAttribute), true);
            foreach (IFWGestureDefinitionAttribute objGesture in objListGestures)
            {
                IFWGestureInfos infos = new IFWGestureInfos(objGesture.Name, objGesture.Description, objGesture.DisplayedName, objGesture.Category, objGesture.IsBrowsable, objGesture.HasSpecifications, objGesture.SpecificationDisplayedName);
                m_lstGestureInfos.Add(infos);
            }
        }
        #endregion
    }
}
