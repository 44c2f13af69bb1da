// Stand-in for the garbage-free StringBuilder extensions (community snippet) that FPSLabel uses: ConcatFormat and ToGarbageFreeString.
using System.Text;

public static class StringBuilderExtensions
{
	public static StringBuilder ConcatFormat<A>(this StringBuilder builder, string format, A arg)
	{
		return builder.AppendFormat(format, arg);
	}

	public static string ToGarbageFreeString(this StringBuilder builder)
	{
		return builder.ToString();
	}
}
