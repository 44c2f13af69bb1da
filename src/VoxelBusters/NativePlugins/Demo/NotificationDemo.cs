/*
 * Notification demo based on NPDisabledFeatureDemo. It holds a serialized NotificationType marked
 * with EnumMaskField and an initially empty ArrayList of scheduled IDs.
 */
using UnityEngine;

namespace VoxelBusters.NativePlugins.Demo
{
    public class NotificationDemo : NPDisabledFeatureDemo 
	{
        [SerializeField]
        [Utility.EnumMaskField(typeof(NotificationType))]
        private             NotificationType                m_notificationType;
        private             System.Collections.ArrayList    m_scheduledNotificationIDList = new System.Collections.ArrayList();
    }
}
