// Stand-in for the VoxelBusters.Utility types (VoxelBusters Native Plugins) that the demo screens name.
using System;

namespace VoxelBusters.Utility
{
	public class GUIScrollView
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class EnumMaskFieldAttribute : Attribute
	{
		public EnumMaskFieldAttribute(Type enumType)
		{
		}
	}
}
