// DiscoRoad names Belvivia.MeshUtility.MeshStuff, and MeshStuffPool imports this namespace (where
// the global MeshStuff still wins). Declaring it also makes `using Belvivia;` valid.
namespace Belvivia.MeshUtility
{
	public class MeshStuff : global::MeshStuff
	{
	}
}
