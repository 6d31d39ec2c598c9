// Stands in for Inv.AndroidActivity: on create it makes the Inv.Application, lets the subclass Install into it, and starts it.
namespace Inv
{
    public abstract class AndroidActivity : Android.App.Activity
    {
        public Application Application { get; private set; }

        protected override void OnCreate()
        {
            this.Application = new Application();
            Install(Application);
            Application.Start();
        }
        protected virtual void Install(Application Application)
        {
        }
    }
}
