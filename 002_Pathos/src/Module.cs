namespace Pathos
{
    /// <summary>
    /// A world-building module: the card that offers it (handle, name, description, colour, author),
    /// its opening and closing sounds, title track and the terms its names use; Execute builds its
    /// world through the generator.
    /// </summary>
    internal abstract class Module
    {
        protected Module(string Handle, string Name, string Description, Inv.Colour Colour, string Author, string Email, bool RequiresMasterMode)
        {
            this.Handle = Handle;
            this.Name = Name;
            this.Description = Description;
            this.Colour = Colour;
            this.Author = Author;
            this.Email = Email;
            this.RequiresMasterMode = RequiresMasterMode;
            this.TermList = new List<string>();
        }

        public string Handle { get; }
        public string Name { get; }
        public string Description { get; }
        public Inv.Colour Colour { get; }
        public string Author { get; }
        public string Email { get; }
        public bool RequiresMasterMode { get; }
        public Sonic Introduction { get; private set; }
        public Sonic Conclusion { get; private set; }
        public Track Track { get; private set; }
        /// <summary>
        /// The names the module writes as escaped module terms, the keys of Translation's ModuleTerm.
        /// </summary>
        public IReadOnlyList<string> Terms => TermList;

        public abstract void Execute(Generator Generator);

        protected void SetIntroduction(Sonic Introduction)
        {
            this.Introduction = Introduction;
        }
        protected void SetConclusion(Sonic Conclusion)
        {
            this.Conclusion = Conclusion;
        }
        protected void SetTrack(Track Track)
        {
            this.Track = Track;
        }
        protected void AddTerms(IEnumerable<string> Terms)
        {
            TermList.AddRange(Terms);
        }

        private readonly List<string> TermList;
    }
}
