// Stand-in for the UnityEngine.Assertions namespace (Unity engine core module); written from Unity's documentation,
// not Unity's code. Generated code imports the namespace and calls none of its members.
namespace UnityEngine.Assertions
{
    public static class Assert { }
}
