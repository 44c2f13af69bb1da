// Pooled fixed-point paths for the clipper to write its results into.
public class IntPathPool : ListPool<ClipperLib.IntPoint>
{
}
