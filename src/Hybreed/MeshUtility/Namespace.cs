// DynamicMesh imports this namespace; the MeshStuff it uses is the global one, so it stays empty.
namespace Hybreed.MeshUtility
{
}
