// Stand-in for the SimpleJSON library's namespace: one engine file imports it and none calls into it.
namespace SimpleJSON
{
	internal static class SimpleJSONNamespace
	{
	}
}
