    namespace SellaNex.Composer.Controls
{
    /// <summary>
    /// Data class of combobox items
    /// </summary>
    public class ComboBoxSpaceListData
    {
        /// <summary>
        /// These fields are set only in the constructor, so instances are immutable. The values are
        /// stored as given, without any null or range checks, including on deepLevel.
        /// </summary>
        private string guid;
        private string name;
        private int deepLevel;

        /// <summary>
        /// Contrustor of combobox data
        /// </summary>
        /// <param name="guid">unique id of combobox data</param>
        /// <param name="name">name of combobox data</param>
        /// <param name="deepLevel">deep level of combobox data</param>
        public ComboBoxSpaceListData(string guid, string name, int deepLevel)
        {
            this.guid = guid;
            this.name = name;
            this.deepLevel = deepLevel;
        }

        /// <summary>
        /// Getter of unique id of combobox data
        /// </summary>
        public string GUID
        {
            get { return this.guid; }
        }

        /// <summary>
        /// Getter of name of combobox data
        /// </summary>
        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Getter of deep level of combobox data
        /// </summary>
        public int DeepLevel
        {
            get { return this.deepLevel; }
        }
    }
}
