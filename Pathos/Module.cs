namespace Pathos
{
    /// <summary>
    /// A world-building module: the card that offers it (handle, name, description, colour and the
    /// email of its author); Execute builds its world through the generator. Nothing in this version
    /// plays a module's sounds or title track, names its author or lists its terms: the module hands
    /// them over and they are not kept.
    /// </summary>
    internal abstract class Module
    {
        protected Module(string Handle, string Name, string Description, Inv.Colour Colour, string Author, string Email, bool RequiresMasterMode)
        {
            this.Handle = Handle;
            this.Name = Name;
            this.Description = Description;
            this.Colour = Colour;
            this.Email = Email;
            this.RequiresMasterMode = RequiresMasterMode;
        }

        public string Handle { get; }
        public string Name { get; }
        public string Description { get; }
        public Inv.Colour Colour { get; }
        public string Email { get; }
        public bool RequiresMasterMode { get; }

        public abstract void Execute(Generator Generator);

        protected void SetIntroduction(Sonic Introduction)
        {
        }
        protected void SetConclusion(Sonic Conclusion)
        {
        }
        protected void SetTrack(Track Track)
        {
        }
        protected void AddTerms(IEnumerable<string> Terms)
        {
        }
    }
}
