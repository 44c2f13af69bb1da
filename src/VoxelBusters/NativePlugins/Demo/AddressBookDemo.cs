/*
 * Address book demo based on NPDisabledFeatureDemo. It holds layout sizes (rows of 150), a cap of
 * 50 contacts, contact and picture arrays, and a scroll view.
 */
using UnityEngine;

namespace VoxelBusters.NativePlugins.Demo
{
    public class AddressBookDemo : NPDisabledFeatureDemo 
	{
        private             float						m_eachColumnWidth;
        private             float						m_eachRowHeight    = 150f;
        private             int							m_maxContactsToRender		    = 50;
        private             AddressBookContact[]		m_contactsInfo;
        private             Texture[]					m_contactPictures;
        private             VoxelBusters.Utility.GUIScrollView m_contactsScrollView;
    }
}
