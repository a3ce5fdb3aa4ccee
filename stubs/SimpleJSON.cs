// Stand-in for the SimpleJSON library: nothing of it is used. A namespace with no type is not
// seen from another assembly, so it holds one empty internal marker.
namespace SimpleJSON
{
    internal static class NotUsed { }
}
