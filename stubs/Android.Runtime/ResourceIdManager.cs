// Stand-in for Mono.Android's Android.Runtime.ResourceIdManager: there is no Android runtime here,
// so the generated resource ids of 002_AndroidDroid keep their compiled values.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
