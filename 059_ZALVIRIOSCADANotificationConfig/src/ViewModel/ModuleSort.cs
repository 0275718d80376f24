/*
 * Carries a module's name, display name and index, so a list of modules can be sorted by index
 * when ordering module display names.
 */
namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel
{
    public class ModuleSort : System.IComparable<ModuleSort>
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public int Index { get; set; }

        public ModuleSort(string name, string display,int index)
        {
            this.Name = name;
            this.DisplayName = display;
            this.Index = index;
        }

        public int CompareTo(ModuleSort other)
        {
            // A lower Index sorts first, so index 1 comes before index 3.
            return this.Index.CompareTo(other.Index);
        }
    }
}
