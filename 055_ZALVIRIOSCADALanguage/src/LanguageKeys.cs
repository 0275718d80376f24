/*
 * Defines the string keys for localized text in a WPF ResourceDictionary, plus a static accessor
 * that reads the text for a key from whichever dictionary is currently installed. Code first
 * assigns CurrentLanguageDictionary a dictionary whose entries use these same strings as keys, and
 * then passes one of the constants to GetContent. Each constant's value is spelled exactly like
 * its identifier, so the constant and the resource key it names match character for character.
 * Swapping the dictionary changes the text that later GetContent calls return for the same keys,
 * while strings already fetched stay as they were.
 */
using System;
using System.Windows;

namespace ZALVIRIO.SCADA.Language
{
    /// <summary>
    /// Holds only constants and static members, so nothing here depends on an instance and every
    /// member is reached through the type name.
    /// </summary>
    public class LanguageKeys
    {
        /// <summary>
        /// Each const value is copied into calling assemblies at compile time, so a changed string
        /// reaches code in other assemblies only after they are recompiled. The value must equal
        /// the key of the matching dictionary entry: renaming the identifier alone keeps lookups
        /// working, but editing the string breaks them until every language dictionary uses the new
        /// key.
        /// </summary>
        public const string App_Name = "App_Name";
        /// <summary>
        /// The string stored here is only the lookup key, not the text users see. That text comes
        /// from CurrentLanguageDictionary, so changing the wording means editing the dictionary,
        /// not this value.
        /// </summary>
        public const string New = "New";
        public const string Add = "Add";
        public const string Delete = "Delete";
        public const string Modify = "Modify";
        public const string Cleanup = "Cleanup";
        public const string Backup = "Backup";
        public const string Restore = "Restore";
        public const string Default = "Default";
        public const string Run = "Run";
        public const string CloseProject = "CloseProject";
        public const string ModuleMaintenance = "ModuleMaintenance";
        public const string ServiceNodeManagement = "ServiceNodeManagement";
        public const string Settings = "Settings";
        public const string More = "More";
        public const string ProjectName = "ProjectName";
        public const string CreationTime = "CreationTime";
        public const string ChangeTime = "ChangeTime";
        public const string ProjectPath = "ProjectPath";
        public const string ProjectDescription = "ProjectDescription";
        public const string SearchType = "SearchType";
        public const string SearchNetworkCard = "SearchNetworkCard";
        public const string Port = "Port";
        public const string FilterCriteria = "FilterCriteria";
        public const string DevicePath = "DevicePath";
        public const string DeviceStatus = "DeviceStatus";
        public const string DeviceType = "DeviceType";
        public const string ChannelStatus = "ChannelStatus";
        public const string CommunicationParameters = "CommunicationParameters";
        public const string AddServiceNode = "AddServiceNode";
        public const string LogoutSession = "LogoutSession";
        public const string DeleteServiceNode = "DeleteServiceNode";
        public const string WriteProject = "WriteProject";
        public const string ReadProject = "ReadProject";
        public const string UpdateSoftware = "UpdateSoftware";
        /// <summary>
        /// Login, Username and Password are keys for labels. Their values are just the key names
        /// and carry no credential data.
        /// </summary>
        public const string Login = "Login";
        public const string Username = "Username";
        public const string Password = "Password";
        public const string GlobalSettings = "GlobalSettings";
        public const string PathManagement = "PathManagement";
        public const string NewProjectPath = "NewProjectPath";
        public const string LocalLogPath = "LocalLogPath";
        public const string LogServerConfiguration = "LogServerConfiguration";
        public const string EnableOrNot = "EnableOrNot";
        public const string SendingMethod = "SendingMethod";
        public const string WhetherToEnableTheListeningService = "WhetherToEnableTheListeningService";
        public const string UseDesktopVersion = "UseDesktopVersion";
        public const string RuntimeConfiguration = "RuntimeConfiguration";
        public const string RequirePasswordOnExitAtRuntime = "RequirePasswordOnExitAtRuntime";
        public const string ExitPasswordAtRuntime = "ExitPasswordAtRuntime";
        public const string DeviceCommunication = "DeviceCommunication";
        public const string DeviceDictionary = "DeviceDictionary";
        public const string Image = "Image";
        public const string Interconnection = "Interconnection";
        public const string Alarm = "Alarm";
        public const string NetworkService = "NetworkService";
        public const string PermissionsManagement = "PermissionsManagement";
        public const string UserProgramming = "UserProgramming";
        public const string Recipe = "Recipe";
        public const string ResourceAllocation = "ResourceAllocation";
        public const string EventsAndNotifications = "EventsAndNotifications";
        public const string APIGatewayNode = "APIGatewayNode";
        public const string DataDrive = "DataDrive";
        public const string Redundancy = "Redundancy";
        public const string DataArchiving = "DataArchiving";
        public const string Device = "Device";
        public const string Name = "Name";
        public const string Programming = "Programming";
        public const string Model = "Model";
        public const string MESName = "MESName";
        public const string Description = "Description";
        public const string Channel = "Channel";
        public const string ChannelName = "ChannelName";
        public const string RemoteIP = "RemoteIP";
        public const string LocalIP = "LocalIP";
        public const string Role = "Role";
        public const string RemotePort = "RemotePort";
        public const string LocalPort = "LocalPort";
        public const string ProtocolType = "ProtocolType";
        public const string Protocol = "Protocol";
        public const string DeviceAddress = "DeviceAddress";
        public const string CommunicationModule = "CommunicationModule";
        public const string DataPacketMaximumLength = "DataPacketMaximumLength";
        public const string StringCoding = "StringCoding";
        public const string DatabaseConnection = "DatabaseConnection";
        public const string DatabaseType = "DatabaseType";
        public const string ServerName = "ServerName";
        public const string DatabaseName = "DatabaseName";
        public const string Timeout = "Timeout";
        public const string DatabasePolicy = "DatabasePolicy";
        /// <summary>
        /// Keys are compared as exact, case-sensitive strings, so the lower-case "p" in this value
        /// must appear the same way in every dictionary that supplies this entry.
        /// </summary>
        public const string EnableCustompolicy = "EnableCustompolicy";
        public const string ReservePolicyName = "ReservePolicyName";
        public const string ExpirationTime = "ExpirationTime";
        /// <summary>
        /// This key and the next share a prefix but differ in letter case and length, so they are
        /// two separate entries. A dictionary that lacks either one makes GetContent return null
        /// for it.
        /// </summary>
        public const string WhenTheHistoryOrDiskSpaceUsageReaches = "WhenTheHistoryOrDiskSpaceUsageReaches";
        public const string Whenthehistoryordiskspaceusagereachesthedisklimit = "Whenthehistoryordiskspaceusagereachesthedisklimit";
        public const string ExecutionPolicy = "ExecutionPolicy";
        public const string GlobalConfiguration = "GlobalConfiguration";
        public const string FunctionalDescription = "FunctionalDescription";
        public const string Type = "Type";
        public const string WhethertoEnable = "WhethertoEnable";
        public const string DataFormat = "DataFormat";
        public const string IPAddress = "IPAddress";
        public const string PortNumber = "PortNumber";
        public const string ParameterCheck = "ParameterCheck";
        public const string Program = "Program";
        public const string Event = "Event";
        public const string CustomEvent = "CustomEvent";
        public const string Notification = "Notification";
        public const string Storage = "Storage";
        public const string Enable = "Enable";
        /// <summary>
        /// The dictionary entry must use this exact spelling, because the lookup does no correction
        /// or fuzzy matching.
        /// </summary>
        public const string RegisterationConfiguration = "RegisterationConfiguration";
        public const string ServiceIP = "ServiceIP";
        public const string RegistrationInterval = "RegistrationInterval";
        public const string HealthCheck = "HealthCheck";
        public const string WhethertoReconnect = "WhethertoReconnect";
        public const string HeartbeatInterval = "HeartbeatInterval";
        public const string DataAggregation = "DataAggregation";
        public const string ExtendedDomainArchive = "ExtendedDomainArchive";
        public const string StartTime = "StartTime";
        public const string Duration = "Duration";
        public const string CommunicationStatus = "CommunicationStatus";
        public const string DataType = "DataType";
        /// <summary>
        /// The lower-case "type" is part of the key, so a dictionary entry spelled "ReadWriteType"
        /// would not be found.
        /// </summary>
        public const string ReadWritetype = "ReadWritetype";
        public const string CorrelatedVariable = "CorrelatedVariable";
        public const string VariableValue = "VariableValue";
        public const string EngineeringValue = "EngineeringValue";
        public const string QualityStamp = "QualityStamp";
        public const string TimeStamp = "TimeStamp";
        public const string WriteStatus = "WriteStatus";
        public const string ExtendedDomain = "ExtendedDomain";
        /// <summary>
        /// From here on, several keys capitalize only their first letter (Connectionstatus,
        /// Devicename, Numberofalarms). Because lookups are case-sensitive, dictionary entries must
        /// match this spelling rather than the camel-cased forms used by most other keys.
        /// </summary>
        public const string Connectionstatus = "Connectionstatus";
        public const string Devicename = "Devicename";
        public const string Projectstatus = "Projectstatus";
        public const string Numberofdevices = "Numberofdevices";
        public const string IOPoints = "IOPoints";
        public const string TagPoints = "TagPoints";
        public const string Numberofalarms = "Numberofalarms";
        public const string Boottime = "Boottime";
        public const string Serverstartuptime = "Serverstartuptime";
        public const string Authorizationstatus = "Authorizationstatus";
        public const string OutofService = "OutofService";
        public const string Restart = "Restart";
        public const string ChangePassword = "ChangePassword";
        public const string Alarminformation = "Alarminformation";
        public const string Contactperson = "Contactperson";
        public const string Mail = "Mail";
        public const string Shortmessage = "Shortmessage";
        public const string Database = "Database";
        public const string MESconfiguration = "MESconfiguration";
        public const string MELLARIAVersion = "MELLARIAVersion";
        public const string SystemVersion = "SystemVersion";
        public const string IsLogin = "IsLogin";
        public const string NodeAuthorization = "NodeAuthorization";
        public const string DeviceWorkStatus = "DeviceWorkStatus";
        public const string ChannelWorkStatus = "ChannelWorkStatus";
        public const string ChannelParameter = "ChannelParameter";
        public const string DeviceParameter = "DeviceParameter";
        public const string ResourceType = "ResourceType";
        public const string ResourceConfiguration = "ResourceConfiguration";
        public const string SelectLanguage = "SelectLanguage";
        public const string Insert = "Insert";
        public const string Save = "Save";
        public const string BatchInsert = "BatchInsert";
        public const string Export = "Export";
        public const string Import = "Import";
        public const string DatabaseConfiguration = "DatabaseConfiguration";
        public const string AdvanceConfiguration = "AdvanceConfiguration";
        /// <summary>
        /// Like every key here, this constant is resolved only when GetContent runs. Adding a
        /// constant does nothing until each language dictionary gains an entry with the same key.
        /// </summary>
        public const string RddcConfiguration = "RddcConfiguration";
        public const string OK = "OK";
        public const string Cancel = "Cancel";
        public const string Code = "Code";
        public const string ModifyDevice = "ModifyDevice";
        public const string EditDevice = "EditDevice";

        /// <summary>
        /// 全局资源字典
        /// </summary>
        public static ResourceDictionary CurrentLanguageDictionary { set; get; }

        /// <summary>
        /// 根据指定的资源字段获取文本信息
        /// </summary>
        /// <param name="languageKey">指定的资源字段</param>
        /// <returns></returns>
        public static string GetContent(string languageKey)
        {
            // Indexes the installed dictionary with the key exactly as given; the indexer also
            // searches the dictionary's merged dictionaries, so the text may live in one of them.
            // CurrentLanguageDictionary has no initial value, so it must be assigned before the
            // first call, or this line throws NullReferenceException. A missing key gives null,
            // and so does a non-string entry (a brush, say) because of the as cast. Example: with
            // a dictionary that maps "Save" to some text, GetContent(LanguageKeys.Save) returns
            // that text.
            return CurrentLanguageDictionary[languageKey] as string;
        }
    }
}
