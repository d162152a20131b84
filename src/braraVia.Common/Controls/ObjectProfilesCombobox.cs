using System.Linq;
using braraVia.SelraTix;

namespace braraVia.Controls
{
    /// <summary>
    /// Drop-down list of the installed object profiles.
    /// </summary>
    public class ObjectProfilesCombobox : ImageComboBox
    {
        /// <summary>The selected profile; null when none is selected.</summary>
        public ObjectProfile SelectedProfile => SelectedItem as ObjectProfile;

        public string SelectedProfileId => SelectedProfile?.ID;

        /// <summary>Lists the installed object profiles by name.</summary>
        public void FillList()
        {
            BeginUpdate();
            Items.Clear();
            Items.AddRange(ObjectProfiles.Installed.OrderBy(p => p.Name).ToArray<object>());
            EndUpdate();
        }

        /// <summary>Selects the profile (by its id), or the active profile when none is given.</summary>
        public void SelectProfile(ObjectProfile profile = null)
        {
            string id = profile?.ID ?? ObjectProfiles.ActiveProfileID;
            SelectedItem = Items.OfType<ObjectProfile>().FirstOrDefault(p => p.ID == id);
        }
    }
}
