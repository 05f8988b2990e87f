/*
 * Describes one selectable container style for the designer. It stores a services locator, a
 * priority and the collection view, container and style names it was built from, then fills
 * display data (name, description, icons, title, demo video) from the design parts library. Most
 * setters follow one pattern: a virtual Validate…Change hook decides whether to accept the value,
 * and by default accepts it only when it differs. The field is then stored and a change
 * notification is raised. The three name setters also call a virtual Handle…Changed hook before
 * the notification and raise a typed old/new event after it. The constructor runs every input
 * through these setters, so hooks and events fire during construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using SellaNex.Composer.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public abstract class AbstractDesignContainerStyleDefinition : IFWViewModel
    {
        #region Members

        /// <summary>
        /// Stores the value only when it differs and, unlike the other properties, raises no change
        /// notification.
        /// </summary>
        protected IIFWServicesLocator m_refServicesLocator;
        public IIFWServicesLocator ServicesLocator
        {
            get { return m_refServicesLocator; }
            set
            {
                if (m_refServicesLocator != value)
                {
                    m_refServicesLocator = value;
                }
            }
        }

        protected int m_refPriority;
        /// <summary>
        /// An overriding ValidatePriorityChange can reject values. The default accepts any value
        /// except the current one, so assigning the same number raises no Priority notification.
        /// </summary>
        public int Priority
        {
            get { return m_refPriority; }
            set
            {
                int refOldValue = m_refPriority;
                if (ValidatePriorityChange(refOldValue, value) == true)
                {
                    m_refPriority = value;
                    NotifyPropertyChanged("Priority");
                }
            }
        }
        protected virtual bool ValidatePriorityChange(int refOldValue, int refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Starts as an empty string, not null. When the constructor finds no container info, Name
        /// stays "", and that value matches no video key.
        /// </summary>
        protected string m_refName = "";
        public string Name
        {
            get { return m_refName; }
            set
            {
				string refOldValue = m_refName;
				if (ValidateNameChange(refOldValue, value) == true)
                {
                    m_refName = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }
		protected virtual bool ValidateNameChange(string refOldValue, string refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

        protected string m_refDescription = "";
        public string Description
        {
            get { return m_refDescription; }
            set
            {
                string refOldValue = m_refDescription;
                if (ValidateDescriptionChange(refOldValue, value) == true)
                {
                    m_refDescription = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }
        protected virtual bool ValidateDescriptionChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Stays null unless the constructor finds an existing video file for the final Name.
        /// </summary>
        protected string m_refVideoUrl = null;
        public string VideoUrl
        {
            get 
            { 
                return m_refVideoUrl; 
            }
            set
            {
                if (m_refVideoUrl != value)
                {
                    m_refVideoUrl = value;
                    NotifyPropertyChanged("VideoUrl");
                }
            }
        }


        protected string m_refCollectionViewName;
        public string CollectionViewName
        {
            get
            {
                return m_refCollectionViewName;
            }
            set
            {
                string refOldValue = m_refCollectionViewName;
                if (ValidateCollectionViewNameChange(refOldValue, value) == true)
                {
                    m_refCollectionViewName = value;
                    // Order matters to subclasses. The Handle hook sees the new value already
                    // stored before PropertyChanged listeners run, and CollectionViewNameChanged
                    // subscribers are told last, with both old and new values.
                    HandleCollectionViewNameChanged(refOldValue, m_refCollectionViewName);
                    NotifyPropertyChanged("CollectionViewName");
                    RaiseCollectionViewNameChanged(refOldValue, m_refCollectionViewName);
                }
            }
        }

        /// <summary>
        /// Raised only for accepted changes, after the generic PropertyChanged notification.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> CollectionViewNameChanged;

        protected void RaiseCollectionViewNameChanged(string refOldValue, string refNewValue)
        {
            if (CollectionViewNameChanged != null)
            {
                CollectionViewNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateCollectionViewNameChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Empty by default. Overrides run inside the setter, including the assignment made by this
        /// class's constructor, before the derived class's own constructor body has executed.
        /// </summary>
        protected virtual void HandleCollectionViewNameChanged(string refOldValue, string refNewValue) { }

        protected string m_refContainerName;
        public string ContainerName
        {
            get
            {
                return m_refContainerName;
            }
            set
            {
                string refOldValue = m_refContainerName;
                if (ValidateContainerNameChange(refOldValue, value) == true)
                {
                    m_refContainerName = value;
                    HandleContainerNameChanged(refOldValue, m_refContainerName);
                    NotifyPropertyChanged("ContainerName");
                    RaiseContainerNameChanged(refOldValue, m_refContainerName);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> ContainerNameChanged;

        protected void RaiseContainerNameChanged(string refOldValue, string refNewValue)
        {
            if (ContainerNameChanged != null)
            {
                ContainerNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateContainerNameChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleContainerNameChanged(string refOldValue, string refNewValue) { }

        protected string m_refStyleName;
        public string StyleName
        {
            get
            {
                return m_refStyleName;
            }
            set
            {
                string refOldValue = m_refStyleName;
                if (ValidateStyleNameChange(refOldValue, value) == true)
                {
                    m_refStyleName = value;
                    HandleStyleNameChanged(refOldValue, m_refStyleName);
                    NotifyPropertyChanged("StyleName");
                    RaiseStyleNameChanged(refOldValue, m_refStyleName);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> StyleNameChanged;

        protected void RaiseStyleNameChanged(string refOldValue, string refNewValue)
        {
            if (StyleNameChanged != null)
            {
                StyleNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateStyleNameChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleStyleNameChanged(string refOldValue, string refNewValue) { }

        /// <summary>
        /// Icon, Title, IconOver and BigIcon are plain auto-properties that raise no change
        /// notification. In this class they are only assigned in the constructor, from the
        /// container's icon set.
        /// </summary>
        public string Icon
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        public string IconOver
        {
            get;
            set;
        }

        public string BigIcon
        {
            get;
            set;
        }

        #region Videos Map

        /// <summary>
        /// Keys are compared with the default case-sensitive string comparer against the final
        /// Name. Values are paths relative to the directory of the executing assembly.
        /// </summary>
        private Dictionary<string, string> m_mapVideosToContainers = new Dictionary<string, string>() { 
            {"Free",          "Resources/Video/Container_Free.mp4"},
            {"Pinnable",      "Resources/Video/Container_Pinnable.mp4"},
            {"Static",        "Resources/Video/Container_Static.mp4"},
            {"No resize",     "Resources/Video/Container_No_Resize.mp4"},
            {"Resize",        "Resources/Video/Container_Resize.mp4"},
            {"Scale",         "Resources/Video/Container_Scale.mp4"}
        };
        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Whenever strContainerName is non-null, the locator must be able to resolve
        /// IPlayerPerspectiveProviderService.
        /// </summary>
        public AbstractDesignContainerStyleDefinition(IIFWServicesLocator refServicesLocator, int nPriority, string strCollectionViewName, string strContainerName, string strStyleName)
        {
            this.ServicesLocator = refServicesLocator;
            this.Priority = nPriority;
            this.CollectionViewName = strCollectionViewName;
            this.ContainerName = strContainerName;
            this.StyleName = strStyleName;

            // Tests the property, which after the setter holds strContainerName.
            if (ContainerName != null)
            {
                // Queries the design parts library for this collection view and container. A null
                // result leaves Name at "" and Description, icons and Title at their defaults.
                var refContainerInfo = refServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.DesignPartsLibrary.GetContainerInfos(strCollectionViewName, strContainerName);

                if (refContainerInfo != null)
                {

                    // Icons and Title are copied only when the container info has an icon set;
                    // otherwise they stay null.
                    if (refContainerInfo.IconsSet != null)
                    {
                        Icon = refContainerInfo.IconsSet.Icon;
                        IconOver = refContainerInfo.IconsSet.IconOver;
                        BigIcon = refContainerInfo.IconsSet.BigIcon;
                        Title = refContainerInfo.IconsSet.Name;
                    }

                    Name = refContainerInfo.Name;
                    // Example: container info named Resize with style Dark gives Name "Resize
                    // (Dark)". A null or whitespace style keeps the plain "Resize".
                    if (!String.IsNullOrWhiteSpace(strStyleName))
                        Name += " (" + strStyleName + ")";
                    Description = refContainerInfo.Description;
                }
            }
            else
            {
                // With no container, the name is just the style in parentheses, e.g. "(Dark)"; a
                // null style gives "()".
                Name = "(" + strStyleName + ")";
              
            }

            // The lookup uses the final Name, so a video is found only when Name equals a key
            // exactly, e.g. plain "Free". "Free (Dark)" or any parenthesised name matches none.
            if (m_mapVideosToContainers != null && m_mapVideosToContainers.ContainsKey(Name))
            {
                // Builds an absolute path in the folder of the executing assembly, e.g. that
                // folder plus Resources/Video/Container_Free.mp4.
                string fullVideoPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), m_mapVideosToContainers[Name]);
                if (!String.IsNullOrEmpty(fullVideoPath))
                {
                    // A missing file leaves VideoUrl null rather than pointing at a path that does
                    // not exist.
                    if (File.Exists(fullVideoPath))
                    { 
                        VideoUrl = fullVideoPath;
                    }
                }
            }
            
        }
        #endregion
    }
}
