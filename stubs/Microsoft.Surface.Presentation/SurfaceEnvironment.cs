// Stands in for Microsoft.Surface.SurfaceEnvironment of the Microsoft Surface SDK: tells whether
// the application runs on a Surface device under the Surface shell. There is no Surface hardware
// here, so it never is.
namespace Microsoft.Surface
{
    public static class SurfaceEnvironment
    {
        public static bool IsSurfaceEnvironmentAvailable
        {
            get { return false; }
        }
    }
}
