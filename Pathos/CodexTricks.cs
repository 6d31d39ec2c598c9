/*
 * Registers the trick records in the manifest and keeps each in a readonly field so other code can
 * reach it by name. A local Add titles the name through Codex.Title, adds a trick with the
 * manifest's trick editor, and feeds the given effects into that trick's Apply list through an
 * ApplyEditor. Each fixed trick gets one configured effect. The shop and shrine visit tricks get
 * none, so their Apply list gets nothing from Add.
 */
using System.Linq;

namespace Pathos
{
    internal sealed class CodexTricks
    {
        internal CodexTricks(Codex Codex)
        {
            var Manifest = Codex.Manifest;
            // Effects are added in argument order, and an empty params array adds nothing to
            // Apply.
            Trick Add(string Name, params Effect[] EffectArray)
            {
                var Result = Manifest.Tricks.Editor.Add(Codex.Title(Name));
                var Editor = new ApplyEditor(Manifest, Result.Apply);
                foreach (var Effect in EffectArray)
                    Editor.Add(Effect);
                return Result;
            }

            animated_objects = Add(nameof(animated_objects), new AnimateObjectEffect() { ObjectEntity = Codex.Entities.animated_object });
            living_statue = Add(nameof(living_statue), new AnimateObjectEffect() { ObjectEntity = Codex.Entities.animated_object });
            change_route = Add(nameof(change_route), new RouteEntityEffect());
            cleared_way = Add(nameof(cleared_way), new DestroyBarrierEffect() { Barrier = Codex.Barriers.iron_bars, Structure = WallStructure.Permanent });
            connecting_portal = Add(nameof(connecting_portal), new ConnectPortalEffect() { Portal = Codex.Portals.transportal });
            connecting_rift = Add(nameof(connecting_rift), new ConnectPortalEffect() { Portal = Codex.Portals.rift });
            hatching_eggs = Add(nameof(hatching_eggs), new HatchEggEffect());
            instant_death = Add(nameof(instant_death), new DeathEffect() { Cause = "instant death" });
            summoning_demons = Add(nameof(summoning_demons), new SummonEntityEffect() { Count = 1.d3(), EntityArray = new[] { Codex.Entities.imp, Codex.Entities.fiend } });
            transport_candidate = Add(nameof(transport_candidate), new TransportEntityEffect());

            // One trick for each shop and shrine, by its index, fired when the building is entered.
            VisitShopArray = Manifest.Shops.List.Select(Shop => Add("visit_" + Shop.Name)).ToArray();
            // ToArray runs both Select calls immediately, so each array covers only the shops and
            // shrines listed when this constructor runs; any added later get no visit trick.
            VisitShrineArray = Manifest.Shrines.List.Select(Shrine => Add("visit_" + Shrine.Name)).ToArray();
        }

        public readonly Trick animated_objects, living_statue, change_route, cleared_way, connecting_portal, connecting_rift, hatching_eggs, instant_death, summoning_demons, transport_candidate;
        public readonly Trick[] VisitShopArray, VisitShrineArray;
    }
}
