/*
 * On each client connection, checks whether the MSMQ Windows service exists and is running, and
 * whether the server reports an application update. Each problem found is pushed to the connecting
 * client as a notification. It is also stored in that user's list in
 * ApplicationUser.Notifications, which is keyed by identity name, unless a notification with the
 * same title is already there.
 */
using Microsoft.AspNet.SignalR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Server.Core.Models;
using Lanmeno.Beltaro.Server.API;
using Server = Lanmeno.Beltaro.Server.API.Server;
using System.ServiceProcess;

namespace Lanmeno.Beltaro.Server.Core.SignalR {

    public class NotificationHub : Hub {
        private const string msmqNotInstalledMessage = "The metrics subsystem is not working. Please install the MSMQ Windows feature. BeltaroServer will continue to work, but metrics shown on these pages will be incorrect until the problem is resolved.";
        private const string msmqNotRunningMessage = "The metrics subsystem is not working. Please contact support. BeltaroServer will continue to work, but metrics shown on these pages will be incorrect until the problem is resolved.";
        private const string updateAvailableMessage = "A new version of Beltaro is available.";

        private Server beltaroServer;

        public NotificationHub(Server server) {
            beltaroServer = server;
        }

        public override Task OnConnected() {
            checkNotifications();
            return base.OnConnected();
        }

        public void checkNotifications() {
            var MSMQ = ServiceController.GetServices().SingleOrDefault(s => s.ServiceName.Equals("MSMQ", StringComparison.InvariantCultureIgnoreCase));
            // A missing service and a stopped service share the "MSMQ Error" title, so a user's
            // list holds at most one MSMQ notification.
            if (MSMQ == null) {
                checkAndAddUserNotification(Notification.Create(false, "MSMQ Error", msmqNotInstalledMessage));
            }
            else if (MSMQ.Status != ServiceControllerStatus.Running) {
                checkAndAddUserNotification(Notification.Create(false, "MSMQ Error", msmqNotRunningMessage));
            }
            if (beltaroServer.ApplicationUpdateAvailable()) {
                checkAndAddUserNotification(Notification.Create(false, "Update Available", updateAvailableMessage));
            }
        }
        private void checkAndAddUserNotification(Notification notification) {
            // The caller is sent the notification even if the same title is already stored for the
            // user.
            Clients.Caller.checkNotification(notification);
            addUserNotification(notification);
        }

        private void addUserNotification(Notification notification) {
            var user = Context.User.Identity.Name;
            List<Notification> notifications;
            // If the user has no list yet, nothing is stored, because only existing lists are
            // added to.
            ApplicationUser.Notifications.TryGetValue(user, out notifications);
            if (notifications != null) {
                if (!notifications.Exists(x => x.title == notification.title)) {
                    notifications.Add(notification);
                }
            }
        }
    }
}
