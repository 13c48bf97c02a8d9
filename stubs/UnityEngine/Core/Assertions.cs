// Stand-in for UnityEngine.Assertions.Assert: src only names the namespace, so the type is kept empty.
namespace UnityEngine.Assertions
{
    public static class Assert { }
}
