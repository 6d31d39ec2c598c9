// Stands in for Android.OS.StrictMode: the thread policy is only recorded, since nothing here flags work on the main thread.
namespace Android.OS
{
    public static class StrictMode
    {
        public static ThreadPolicy Policy { get; private set; }

        public static void SetThreadPolicy(ThreadPolicy Policy) => StrictMode.Policy = Policy;

        public sealed class ThreadPolicy
        {
            private ThreadPolicy(bool IsPermitAll) => this.IsPermitAll = IsPermitAll;

            public bool IsPermitAll { get; }

            public sealed class Builder
            {
                public Builder PermitAll()
                {
                    IsPermitAll = true;
                    return this;
                }
                public ThreadPolicy Build() => new ThreadPolicy(IsPermitAll);

                private bool IsPermitAll;
            }
        }
    }
}
