/*
 * Each subclass is an immutable record of one action. Its primary constructor parameters are
 * copied into get-only properties of the same name, and because each parameter is read only in its
 * property initializer, the property is the one stored copy. No constructor checks its arguments,
 * so null assets, squares or text pass through unchanged to whatever reads them. Classes with no
 * members, such as WaitCommand or PrayCommand, carry nothing but their type.
 */
namespace Pathos
{
    /// <summary>
    /// A character's chosen action; Director runs the handler whose parameter type matches.
    /// Each command carries, as properties, what its handler reads.
    /// </summary>
    internal abstract class Command
    {
    }

    /// <summary>
    /// Carries only a direction; no target character or square is stored.
    /// </summary>
    internal sealed class AttackCommand(Direction Direction) : Command
    {
        public Direction Direction { get; } = Direction;
    }
    internal sealed class BlinkCommand(Direction Direction) : Command
    {
        public Direction Direction { get; } = Direction;
    }
    internal sealed class SlideCommand(Direction Direction) : Command
    {
        public Direction Direction { get; } = Direction;
    }
    /// <summary>
    /// Holds the spell together with a direction and an asset, all fixed at construction.
    /// </summary>
    internal sealed class CastSpellCommand(Spell Spell, Direction Direction, Asset Asset) : Command
    {
        public Spell Spell { get; } = Spell;
        public Direction Direction { get; } = Direction;
        public Asset Asset { get; } = Asset;
    }
    /// <summary>
    /// ConcealTrapCommand, UntrapCommand and TriggerTrapCommand all name the square directly rather
    /// than a direction.
    /// </summary>
    internal sealed class ConcealTrapCommand(Square Square) : Command
    {
        public Square Square { get; } = Square;
    }
    /// <summary>
    /// Unlike the scrap, drop and take commands, crafting names an Item rather than an owned Asset,
    /// with a quantity beside it.
    /// </summary>
    internal sealed class CraftCommand(Item Item, int Quantity) : Command
    {
        public Item Item { get; } = Item;
        public int Quantity { get; } = Quantity;
    }
    internal sealed class ScrapCommand(Asset Asset, int Quantity) : Command
    {
        public Asset Asset { get; } = Asset;
        public int Quantity { get; } = Quantity;
    }
    internal sealed class UntrapCommand(Square Square) : Command
    {
        public Square Square { get; } = Square;
    }
    internal sealed class TriggerTrapCommand(Square Square) : Command
    {
        public Square Square { get; } = Square;
    }
    /// <summary>
    /// Names the ally character directly.
    /// </summary>
    internal sealed class DismissAllyCommand(Character Character) : Command
    {
        public Character Character { get; } = Character;
    }
    internal sealed class DropAssetCommand(Asset Asset, int Quantity) : Command
    {
        public Asset Asset { get; } = Asset;
        public int Quantity { get; } = Quantity;
    }
    /// <summary>
    /// Names an Equipment entry rather than an Asset, which keeps it apart from DropAssetCommand.
    /// </summary>
    internal sealed class DropEquipmentCommand(Equipment Equipment, int Quantity) : Command
    {
        public Equipment Equipment { get; } = Equipment;
        public int Quantity { get; } = Quantity;
    }
    internal sealed class EmptyAssetCommand(Asset Asset) : Command
    {
        public Asset Asset { get; } = Asset;
    }
    /// <summary>
    /// Carries two assets and a slot; OtherAsset is stored alongside Asset rather than replacing
    /// it.
    /// </summary>
    internal sealed class EquipAssetCommand(Asset Asset, Asset OtherAsset, Slot Slot) : Command
    {
        public Asset Asset { get; } = Asset;
        public Asset OtherAsset { get; } = OtherAsset;
        public Slot Slot { get; } = Slot;
    }
    internal sealed class ExpelCommand : Command
    {
    }
    /// <summary>
    /// Pairs the asset with a direction, not with a square or a character.
    /// </summary>
    internal sealed class GiftCommand(Asset Asset, Direction Direction) : Command
    {
        public Asset Asset { get; } = Asset;
        public Direction Direction { get; } = Direction;
    }
    internal sealed class HideCommand : Command
    {
    }
    internal sealed class RevealCommand : Command
    {
    }
    internal sealed class ImitateCommand : Command
    {
    }
    internal sealed class JumpCommand(Direction Direction) : Command
    {
        public Direction Direction { get; } = Direction;
    }
    internal sealed class KickCommand(Direction Direction) : Command
    {
        public Direction Direction { get; } = Direction;
    }
    internal sealed class MimicCommand : Command
    {
    }
    internal sealed class MoveCommand(Direction Direction) : Command
    {
        public Direction Direction { get; } = Direction;
    }
    internal sealed class DismountCommand(Direction Direction) : Command
    {
        public Direction Direction { get; } = Direction;
    }
    internal sealed class MountCommand(Direction Direction) : Command
    {
        public Direction Direction { get; } = Direction;
    }
    /// <summary>
    /// Pairs the door's direction with the operation to perform and an asset held alongside.
    /// </summary>
    internal sealed class OperateDoorCommand(Direction Direction, DoorOperation Operation, Asset Asset) : Command
    {
        public Direction Direction { get; } = Direction;
        public DoorOperation Operation { get; } = Operation;
        public Asset Asset { get; } = Asset;
    }
    internal sealed class PushBoulderCommand(Direction Direction) : Command
    {
        public Direction Direction { get; } = Direction;
    }
    /// <summary>
    /// TargetAsset and WithAsset are separate properties, so one command can name two assets for
    /// the operation.
    /// </summary>
    internal sealed class OperateAssetCommand(Asset TargetAsset, AssetOperation Operation, Asset WithAsset) : Command
    {
        public Asset TargetAsset { get; } = TargetAsset;
        public AssetOperation Operation { get; } = Operation;
        public Asset WithAsset { get; } = WithAsset;
    }
    internal sealed class PolymorphCommand(Entity Entity) : Command
    {
        public Entity Entity { get; } = Entity;
    }
    internal sealed class PrayCommand : Command
    {
    }
    internal sealed class RemoveEquipmentCommand(Equipment Equipment) : Command
    {
        public Equipment Equipment { get; } = Equipment;
    }
    internal sealed class RestCommand : Command
    {
    }
    internal sealed class SearchCommand : Command
    {
    }
    internal sealed class StruggleCommand : Command
    {
    }
    internal sealed class SwapCommand(Direction Direction) : Command
    {
        public Direction Direction { get; } = Direction;
    }
    internal sealed class TakeAssetCommand(Asset Asset, int Quantity) : Command
    {
        public Asset Asset { get; } = Asset;
        public int Quantity { get; } = Quantity;
    }
    /// <summary>
    /// Carries an Examine value beside the direction.
    /// </summary>
    internal sealed class TelekinesisCommand(Direction Direction, Examine Examine) : Command
    {
        public Direction Direction { get; } = Direction;
        public Examine Examine { get; } = Examine;
    }
    /// <summary>
    /// Targets a square rather than a direction.
    /// </summary>
    internal sealed class TeleportCommand(Square Square) : Command
    {
        public Square Square { get; } = Square;
    }
    /// <summary>
    /// Holds a direction and a square side by side; neither replaces the other.
    /// </summary>
    internal sealed class ThrowAssetCommand(Asset Asset, Direction Direction, Square Square) : Command
    {
        public Asset Asset { get; } = Asset;
        public Direction Direction { get; } = Direction;
        public Square Square { get; } = Square;
    }
    /// <summary>
    /// Its whole payload is one Traversal.
    /// </summary>
    internal sealed class TraversePassageCommand(Traversal Traversal) : Command
    {
        public Traversal Traversal { get; } = Traversal;
    }
    internal sealed class TunnelCommand(Direction Direction) : Command
    {
        public Direction Direction { get; } = Direction;
    }
    /// <summary>
    /// The widest command. Direction is nullable, so a use with no direction is distinct from every
    /// Direction value. Text carries free text alongside the asset, the other asset, the square and
    /// the motion.
    /// </summary>
    internal sealed class UseAssetCommand(Asset Asset, Asset With, Square Square, Motion Motion, Direction? Direction, string Text) : Command
    {
        public Asset Asset { get; } = Asset;
        public Asset With { get; } = With;
        public Square Square { get; } = Square;
        public Motion Motion { get; } = Motion;
        public Direction? Direction { get; } = Direction;
        public string Text { get; } = Text;
    }
    /// <summary>
    /// Mirrors UseAssetCommand for fixtures, with the same nullable direction but no square or
    /// text.
    /// </summary>
    internal sealed class UseFixtureCommand(Fixture Fixture, Motion Motion, Asset With, Direction? Direction) : Command
    {
        public Fixture Fixture { get; } = Fixture;
        public Motion Motion { get; } = Motion;
        public Asset With { get; } = With;
        public Direction? Direction { get; } = Direction;
    }
    internal sealed class WaitCommand : Command
    {
    }
}
