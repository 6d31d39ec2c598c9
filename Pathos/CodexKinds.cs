/*
 * Registers the creature kinds in the manifest, each titled from its field name, and keeps them in
 * fields that other codex parts refer to. A kind here carries only its title. CodexRules, for
 * instance, uses livestock to pick which eggs count as companion eggs.
 */
namespace Pathos
{
    internal sealed class CodexKinds
    {
        internal CodexKinds(Codex Codex)
        {
            // Unlike most registers, a kind gets no description or glyph, only the title built
            // from its name.
            Kind Add(string Name) => Codex.Manifest.Kinds.Editor.Add(Codex.Title(Name));

            blob = Add(nameof(blob));
            demon = Add(nameof(demon));
            eye = Add(nameof(eye));
            fungus = Add(nameof(fungus));
            jelly = Add(nameof(jelly));
            pudding = Add(nameof(pudding));
            rodent = Add(nameof(rodent));
            snake = Add(nameof(snake));
            troll = Add(nameof(troll));
            worm = Add(nameof(worm));
            kobold = Add(nameof(kobold));
            dragon = Add(nameof(dragon));
            spider = Add(nameof(spider));
            canine = Add(nameof(canine));
            feline = Add(nameof(feline));
            lycanthrope = Add(nameof(lycanthrope));
            livestock = Add(nameof(livestock));
            equine = Add(nameof(equine));
            person = Add(nameof(person));
        }

        public readonly Kind blob, demon, eye, fungus, jelly, pudding, rodent, snake, troll, worm, kobold, dragon, spider, canine, feline, lycanthrope, livestock, equine, person;
    }
}
