namespace Pathos
{
    public sealed partial class Class
    {
        /// <summary>
        /// The kind of creature the class belongs with; harming that kind costs its members karma.
        /// </summary>
        public Kind Kind { get; internal set; }
    }
}
