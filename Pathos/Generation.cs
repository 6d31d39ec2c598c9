using System;

namespace Pathos
{
    /// <summary>
    /// Something a new adventure can be generated from: a module or a quest, shown as one card in the
    /// quest chooser and picked by its handle.
    /// </summary>
    internal sealed class Generation
    {
        public Generation(GenerationType Type, string Handle, string Name, string Description, Inv.Colour Colour, bool RequiresMasterMode, Action<Generator> ExecuteAction)
        {
            this.Type = Type;
            this.Handle = Handle;
            this.Name = Name;
            this.Description = Description;
            this.Colour = Colour;
            this.RequiresMasterMode = RequiresMasterMode;
            this.ExecuteAction = ExecuteAction;
        }

        public GenerationType Type { get; }
        public string Handle { get; }
        public string Name { get; }
        public string Description { get; }
        public Inv.Colour Colour { get; }
        public bool RequiresMasterMode { get; }
        /// <summary>
        /// Where feedback on it goes (a module's author); null when there is nowhere.
        /// </summary>
        public string Email { get; init; }

        /// <summary>
        /// False when there is nothing to build the world with.
        /// </summary>
        public bool IsGenerate() => ExecuteAction != null;
        public void Execute(Generator Generator) => ExecuteAction(Generator);

        public override string ToString() => Name;

        private readonly Action<Generator> ExecuteAction;
    }
}
