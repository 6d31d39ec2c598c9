/*
 * Registers the doors. Each gets nine glyphs built from its code (open, closed, locked and
 * trapped, each in horizontal and vertical forms, plus broken), the shared door sounds, and the
 * barrier it appears as while secret. The barriers and sonics pages must exist first, because the
 * helper reads their fields.
 */
namespace Pathos
{
    internal sealed class CodexGates
    {
        internal CodexGates(Codex Codex)
        {
            var M = Codex.Materials;
            Gate Add(string Name, Material Material, Barrier SecretBarrier)
            {
                var Result = Codex.Manifest.Gates.Editor.Add(Codex.Title(Name), Codex.Describe(Name), Material);
                // For wooden_door the glyph names run from "wooden_door_open_horizontal" to
                // "wooden_door_broken", and GetGlyph registers each one the first time it is asked
                // for.
                Result.OpenHorizontalGlyph = Codex.GetGlyph(Name + "_open_horizontal");
                Result.OpenVerticalGlyph = Codex.GetGlyph(Name + "_open_vertical");
                Result.ClosedHorizontalGlyph = Codex.GetGlyph(Name + "_closed_horizontal");
                Result.ClosedVerticalGlyph = Codex.GetGlyph(Name + "_closed_vertical");
                Result.LockedHorizontalGlyph = Codex.GetGlyph(Name + "_locked_horizontal");
                Result.LockedVerticalGlyph = Codex.GetGlyph(Name + "_locked_vertical");
                Result.TrappedHorizontalGlyph = Codex.GetGlyph(Name + "_trapped_horizontal");
                Result.TrappedVerticalGlyph = Codex.GetGlyph(Name + "_trapped_vertical");
                Result.BrokenGlyph = Codex.GetGlyph(Name + "_broken");
                Result.OpenSonic = Codex.Sonics.door_open;
                Result.CloseSonic = Codex.Sonics.door_close;
                Result.BreakSonic = Codex.Sonics.door_break;
                Result.DefaultSecretBarrier = SecretBarrier;
                return Result;
            }

            // A secret crystal door looks like hell brick, while secret iron and wooden doors look
            // like stone wall.
            crystal_door = Add(nameof(crystal_door), M.crystal, Codex.Barriers.hell_brick);
            iron_door = Add(nameof(iron_door), M.iron, Codex.Barriers.stone_wall);
            wooden_door = Add(nameof(wooden_door), M.wood, Codex.Barriers.stone_wall);
        }

        public readonly Gate crystal_door, iron_door, wooden_door;
    }
}
