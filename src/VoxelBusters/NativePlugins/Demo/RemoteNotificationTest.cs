/*
 * Test class based on NPDisabledFeatureDemo that holds only a serialized NotificationType marked
 * with EnumMaskField.
 */
using UnityEngine;

namespace VoxelBusters.NativePlugins.Demo
{
    public class RemoteNotificationTest : NPDisabledFeatureDemo 
	{
        [SerializeField]
        [Utility.EnumMaskField(typeof(NotificationType))]
        private             NotificationType            m_notificationType;
    }
}
