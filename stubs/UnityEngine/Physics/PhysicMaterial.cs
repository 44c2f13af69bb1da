// Stand-in for UnityEngine.PhysicMaterial (engine): friction and bounciness of a collider surface (averaged between the two surfaces).
namespace UnityEngine
{
	public class PhysicMaterial : Object
	{
		public float dynamicFriction = 0.6f;
		public float staticFriction = 0.6f;
		public float bounciness;

		public PhysicMaterial()
		{
		}

		public PhysicMaterial(string name)
		{
			this.name = name;
		}
	}
}
