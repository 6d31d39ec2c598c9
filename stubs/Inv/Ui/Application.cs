// Stands in for Inv.Application and Inv.Window: the host starts and stops the application, runs posted work and frames with Process, and resizes the window.
using System.Collections.Concurrent;

namespace Inv
{
    public sealed class Application
    {
        public Application()
        {
            this.Window = new Window(this);
        }

        public Window Window { get; }
        public Keyboard Keyboard { get; } = new Keyboard();
        public Web Web { get; } = new Web();
        public Audio Audio { get; } = new Audio();
        public event Action StartEvent;
        public event Action StopEvent;

        public void Start() => StartEvent?.Invoke();
        public void Stop() => StopEvent?.Invoke();
    }

    public sealed class Window
    {
        internal Window(Application Application)
        {
            this.Application = Application;
        }

        public Application Application { get; }
        public int Width { get; private set; } = 1280;
        public int Height { get; private set; } = 720;
        public Surface ActiveSurface { get; private set; }
        public TimeSpan DefaultTransitionDuration { get; } = TimeSpan.FromMilliseconds(300);

        public Surface NewSurface() => new Surface(this);
        public bool IsActiveSurface(Surface Surface) => ActiveSurface == Surface;
        // The stand-in shows the surface at once and arranges it.
        public Transition Transition(Surface Surface)
        {
            this.ActiveSurface = Surface;
            Surface?.Rearrange();
            return new Transition();
        }
        // Work posted from any thread runs on the next Process.
        public void Post(Action Action) => PostQueue.Enqueue(Action);

        public void Resize(int Width, int Height)
        {
            this.Width = Width;
            this.Height = Height;
            ActiveSurface?.Rearrange();
        }
        // One frame: the posted work, then the running animations complete, then the active surface composes.
        public void Process()
        {
            while (PostQueue.TryDequeue(out var Action))
                Action();

            foreach (var Animation in AnimationList.ToArray())
                Animation.Complete();

            ActiveSurface?.Compose();
        }

        internal readonly List<Animation> AnimationList = new List<Animation>();

        private readonly ConcurrentQueue<Action> PostQueue = new ConcurrentQueue<Action>();
    }
}
