// Stand-in for AMS.Profile.Profile (an outside settings library no registry serves): a named
// store of entries grouped in sections. Only the members frmEIS uses.
namespace AMS.Profile
{
    public abstract class Profile
    {
        private string name;

        protected Profile(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// The full path of the file that holds the profile.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// The entry's value, or null when the file, the section or the entry is missing.
        /// </summary>
        public abstract object GetValue(string section, string entry);

        /// <summary>
        /// Stores the value, creating the file, section and entry as needed, and saves at once.
        /// </summary>
        public abstract void SetValue(string section, string entry, object value);
    }
}
