/*
 * Builds a notification record whose fields are set once by Create, with an expiry two days ahead
 * in local time.
 */
using System;

namespace Lanmeno.Beltaro.Server.Core.Models
{
    public class Notification
    {
        public int hashCode { get; set; }

        public bool success { get; set; }

        public string title { get; set; }

        public string detail { get; set; }

        public bool ignored { get; set; }

        public DateTime expiryDate { get; set; }

        public static Notification Create(bool success, string title, string detail)
        {
            var notification = new Notification();
            // Notification does not override GetHashCode, so this is the inherited object hash of
            // the new instance. It is taken before the other fields are set and does not depend on
            // them.
            notification.hashCode = notification.GetHashCode();
            notification.success = success;
            notification.title = title;
            notification.detail = detail;
            notification.ignored = false;
            notification.expiryDate = DateTime.Now.AddDays(2);
            return notification;
        }
    }
}
