// Stands in for Android.OS.StrictMode: the thread policy is accepted and ignored, since nothing here flags work on the main thread.
namespace Android.OS
{
    public static class StrictMode
    {
        public static void SetThreadPolicy(ThreadPolicy Policy)
        {
        }

        public sealed class ThreadPolicy
        {
            private ThreadPolicy()
            {
            }

            public sealed class Builder
            {
                public Builder PermitAll() => this;
                public ThreadPolicy Build() => new ThreadPolicy();
            }
        }
    }
}
