// Stands in for Inv.Animation: Start commences at once and the animation completes on the window's next frame.
namespace Inv
{
    public sealed class Animation
    {
        internal Animation(Window Window)
        {
            this.Window = Window;
        }

        public bool IsActive { get; private set; }
        public event Action CommenceEvent;
        public event Action CompleteEvent;

        public AnimationTarget AddTarget(Panel Panel) => new AnimationTarget(Panel);
        public void Start()
        {
            IsActive = true;
            Window.AnimationList.Add(this);
            CommenceEvent?.Invoke();
        }
        public void Stop()
        {
            IsActive = false;
            Window.AnimationList.Remove(this);
        }

        internal void Complete()
        {
            Stop();
            CompleteEvent?.Invoke();
        }

        private readonly Window Window;
    }

    public sealed class AnimationTarget
    {
        internal AnimationTarget(Panel Panel)
        {
            this.Panel = Panel;
        }

        public Panel Panel { get; }
        public TimeSpan Duration { get; private set; }
        public float Opacity { get; private set; }

        public void FadeOpacityIn(TimeSpan Duration) => Fade(Duration, 1.0F);
        public void FadeOpacityOut(TimeSpan Duration) => Fade(Duration, 0.0F);

        /// <summary>
        /// Only records the duration and end opacity and leaves the panel as it is, where Inv fades
        /// the panel's opacity to that value over the duration.
        /// </summary>
        private void Fade(TimeSpan Duration, float Opacity)
        {
            this.Duration = Duration;
            this.Opacity = Opacity;
        }
    }
}
