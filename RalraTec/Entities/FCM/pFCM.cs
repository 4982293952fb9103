/*
 * Data shapes for push notifications. FCMSession holds one device registration, its locale and
 * timing settings, a payload and credentials; Android and Headers each hold one string setting.
 */
namespace RalraTec.Entities.FCM
{
    using System;

    public class Android
    {
        public String Priority { get; set; }
    }

    public class FCMSession
    {
        public String RegistrationId { get; set; }
        public String DeviceTypeId { get; set; }
        public String GmtMinute { get; set; }
        public String LanguageId { get; set; }
        public String NotificationData { get; set; }
        /// <summary>
        /// These five public fields have initialisers, so pUtil.GetConfigStr runs for each of them
        /// every time an FCMSession is constructed. A caller can still overwrite them afterwards.
        /// </summary>
        public String ApiKey = pUtil.GetConfigStr("FCMApiKey", "");
        public String ApiPass = pUtil.GetConfigStr("FCMApiPass", "");
        public String ClientName = pUtil.GetConfigStr("FCMClientName", "");
        public String ClientPass = pUtil.GetConfigStr("FCMClientPass", "");
        public String UniqueId = pUtil.GetConfigStr("FCMUniqueId", "");
        public String ActivationDate { get; set; }
    }

    public class Headers
    {
        public String Urgency { get; set; }
    }
}
