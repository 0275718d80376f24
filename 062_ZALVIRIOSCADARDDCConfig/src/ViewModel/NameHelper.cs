/*
 * Keeps fixed service-name strings in one internal class so other code can share them as
 * constants.
 */
namespace ZALVIRIO.SCADA.RDDCConfig.ViewModel
{
    class NameHelper
    {
        public const string IOLink_Name = "IOLink" ;
        public const string TagLink_Name = "TagServer";
        public const string AlarmLink_Name = "AlarmServer";
        public const string DataService_Name = "DataService";
        public const string Permission_Name = "PermissionServer";
    }
}
