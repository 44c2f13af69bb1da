// Stand-in for VoxelBusters.NativePlugins.Demo.NPDisabledFeatureDemo (VoxelBusters Native Plugins): the base of the demo screens of features that are switched off.
using UnityEngine;

namespace VoxelBusters.NativePlugins.Demo
{
	public class NPDisabledFeatureDemo : MonoBehaviour
	{
	}
}
