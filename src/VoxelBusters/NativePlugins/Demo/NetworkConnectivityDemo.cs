/*
 * Declares an empty network connectivity demo class that derives from NPDisabledFeatureDemo.
 */
using UnityEngine;

namespace VoxelBusters.NativePlugins.Demo
{
    public class NetworkConnectivityDemo : NPDisabledFeatureDemo 
	{

	}
}
