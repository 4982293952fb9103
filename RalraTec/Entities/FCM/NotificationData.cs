/*
 * Notification payload with push type, type, session token and message text, plus Android and web
 * push sections. Webpush wraps only a headers object.
 */
using RalraTec.Helper;
using System;
using System.ComponentModel.DataAnnotations;

namespace RalraTec.Entities.FCM
{
    public class NotificationData
    {
        public string PushType { get; set; }

        public string Type { get; set; }

        public string SessionToken { get; set; }
        public string Message { get; set; }

        public Android Android { get; set; }

        public Webpush Webpush { get; set; }
    }

    public class Webpush
    {
        public Headers headers { get; set; }
    }

}
