/*
 * Declares an empty billing demo class that derives from NPDisabledFeatureDemo.
 */
using UnityEngine;

namespace VoxelBusters.NativePlugins.Demo
{
    public class BillingDemo : NPDisabledFeatureDemo 
	{
    }
}
