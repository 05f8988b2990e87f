namespace SellaNex.Composer.Common
{
    using SellaNex.Common;
    using SellaNex.ServicesLocator.Interfaces;
    using System;

    public class UriPropertyEditor : DefaultPropertyEditor
    {
        protected string m_refTextValue = "";
        public string TextValue
        {
            get
            {
                return m_refTextValue;
            }
            set
            {
                string refOldTextValue = m_refTextValue;
                if (m_refTextValue != value)
                {
                    m_refTextValue = value;
                    NotifyPropertyChanged("TextValue");
                    HandleTextValueChanged(refOldTextValue, m_refTextValue);
                }
            }
        }

        protected bool m_refIsErrorInUri = false;
        public bool IsErrorInUri
        {
            get
            {
                return m_refIsErrorInUri;
            }
            set
            {
                if (m_refIsErrorInUri != value)
                {
                    m_refIsErrorInUri = value;
                    NotifyPropertyChanged("IsErrorInUri");
                }
            }
        }

        #region 'Tors

        public UriPropertyEditor()
        {
        }
        /// <summary>
        /// Calls UpdateEditionValue so TextValue starts from the property's current Uri; the
        /// parameterless constructor leaves it empty.
        /// </summary>
        public UriPropertyEditor(IIFWServicesLocator refServicesLocator, DesignPropertyVM refProperty)
            : base(refServicesLocator, refProperty)
        {
            UpdateEditionValue();
        }
        #endregion
        #region Methods

        protected override void UpdateEditionValue()
        {
            base.UpdateEditionValue();

            // Setting TextValue here runs HandleTextValueChanged. Since the text then equals the
            // Uri's original string, that only clears the error flag and builds no new Uri.
            if (EditionValue is Uri
                && (EditionValue as Uri).OriginalString != TextValue)
            {
                TextValue = (EditionValue as Uri).OriginalString;
            }
        }

        private void HandleTextValueChanged(string refOldTextValue, string refNewTextValue)
        {
            IsErrorInUri = false;

            // Empty text leaves the edited value untouched. A non-null value that is not a Uri is
            // never replaced.
            if (!string.IsNullOrEmpty(refNewTextValue))
            {
                if ((EditionValue is Uri && (EditionValue as Uri).OriginalString != refNewTextValue)
                    || EditionValue == null)
                {
                    if (!refNewTextValue.StartsWith("http")
                        && !refNewTextValue.StartsWith("https")
                        && !refNewTextValue.StartsWith("file://"))
                    {
                        string filePattern = @"^(([a-zA-Z]\:)|(/|\\))(/|\\{1}|((/|\\{1})[^/]([^/:*?<>""|]*))+)$";
                        if (System.Text.RegularExpressions.Regex.IsMatch(refNewTextValue, filePattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                        {
                            refNewTextValue = "file:///" + refNewTextValue;
                        }
                        else
                        {
                            refNewTextValue = "http://" + refNewTextValue;
                        }
                    }
                    try
                    {
                        EditionValue = new Uri(refNewTextValue);
                    }
                    catch (UriFormatException)
                    {
                        // On a parse failure the previous edited value stays, and only the flag is
                        // raised.
                        IsErrorInUri = true;
                    }
                }
            }
        }
        #endregion
    }
}
