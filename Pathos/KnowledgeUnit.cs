using System;

namespace Pathos
{
    /// <summary>
    /// One player statistic: its icon, its name and how to read it from an actor.
    /// </summary>
    internal sealed class KnowledgeUnit
    {
        internal KnowledgeUnit(Icon Icon, TranslationLiteral Name, Func<Actor, string> Function)
        {
            this.Icon = Icon;
            this.Name = Name;
            this.Function = Function;
        }

        public Icon Icon { get; }
        public TranslationLiteral Name { get; }
        public Func<Actor, string> Function { get; }
    }
}
