/*
 * Holds one shared DatabaseConfig and its view model, with two flags telling whether the IO tag
 * view or the tag view is open. Disposed clears the shared state only when both flags are false.
 */
using ZALVIRIO.SCADA.Database;

namespace ZALVIRIO.SCADA.UICore.View.ViewModel
{
    public static class TagDbConfigViewModel
    {
        public static bool IOTagViewOpened { get; set; }
        public static bool TagViewOpened { get; set; }
        public static DatabaseConfigViewModel DatabaseConfigViewModel { get; set; }
        public static DatabaseConfig DatabaseConfig { get; set; }
        public static void Disposed()
        {
            if (TagViewOpened || IOTagViewOpened)
                return;
            if (DatabaseConfigViewModel == null)
                return;
            // The children are detached from the view model too, so any other holder of that view
            // model is left without children.
            DatabaseConfigViewModel.DatabaseConnectConfigViewModel = null;
            DatabaseConfigViewModel.DatabaseStrategyViewModel = null;
            DatabaseConfigViewModel = null;
            DatabaseConfig = null;
        }
    }
}
