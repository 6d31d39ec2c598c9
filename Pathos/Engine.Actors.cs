namespace Pathos
{
    internal sealed partial class Engine
    {
        /// <summary>
        /// Busy for Delay turns counting the current one, so GetBusy returns Delay straight after.
        /// </summary>
        internal void SetBusy(Character Character, Delay Delay)
        {
            Character.Activity.SetBusy(Adventure.Clock + Delay - Delay.One);
        }
        internal Delay GetBusy(Character Character) => Character.Activity.GetBusy(Adventure.Clock);
        internal bool IsBusy(Character Character) => Character.Activity.IsBusy(Adventure.Clock);

        /// <summary>
        /// The player being played: the adventure's first.
        /// </summary>
        internal Player Player => Adventure.PlayerList.FirstOrDefault();

        internal bool IsActor(Character Character) => Character != null && Character.IsActor();
        internal Actor GetActor(Character Character) => Character?.Actor;
        internal void IfActor(Character Character, Action<Actor> Action)
        {
            if (Character?.Actor != null)
                Action(Character.Actor);
        }
        /// <summary>
        /// An actor, or a party member or worm part of an actor.
        /// </summary>
        internal bool IsActorAllied(Character Character) => Character != null && Adventure.GetActors().Any(A => A.Character.IsAllied(Character));
        internal bool IsActorDeceased() => Adventure.GetActors().All(A => A.Character.Deceased);
        /// <summary>
        /// No actor is left on a map, as when the adventure has been ended.
        /// </summary>
        internal bool IsActorEnded() => Adventure.GetActors().All(A => A.Character.Square == null);
        internal bool IsActorInRange(Square Square, Range Range) => Adventure.GetActors().Any(A => A.Square != null && A.Square.IsAdjacent(Square, Range.GetSquares()));
        internal bool IsAllyOf(Character Character, Character Other) => Character.IsAllied(Other);
        /// <summary>
        /// Hostility runs only between the actors' side and the rest, and only from those not neutral.
        /// </summary>
        internal bool IsHostile(Character Character, Character Other)
        {
            if (Character == null || Other == null || Character.IsAllied(Other))
                return false;

            var CharacterAllied = IsActorAllied(Character);
            if (CharacterAllied == IsActorAllied(Other))
                return false;

            return !(CharacterAllied ? Other : Character).Neutral;
        }
        internal bool Locomotive(Character Character) => IsMobile(Character) && !Character.IsWormTail();
        internal Region SurroundingRegion(Square Square, Range Range) => Square.SurroundingRegion(Range.GetSquares());
        internal string CharacterAssessment(Character Character)
        {
            var Class = Character.GetClass();

            return Character.GetEntity().GetName() + (Class != null ? " " + Class.GetName(Character.Gender) : "");
        }

        /// <summary>
        /// A leader can have as many allies as its charisma score.
        /// </summary>
        internal bool AllowAlly(Character Leader)
        {
            var Result = Leader.AllyCount() < Leader.GetActiveForm()[Manifest.Attributes.charisma].Score;

            if (!Result)
                Journal.AllyLimit(Leader);

            return Result;
        }
        internal void JoinParty(Character Leader, Character Follower, Clock Loyalty, Delay Duration)
        {
            if (Follower.Party != null && Follower.Party != Leader.Party)
                Follower.Party.RemoveAlly(Follower);

            if (Leader.Party == null)
                Leader.Party = Generator.NewParty(Leader);

            Leader.Party.AddAlly(Follower, Loyalty, Duration, Tactic.Follow);

            Journal.AllyCharacter(Leader, Follower);
        }
        internal void DismissAlly(Character Character)
        {
            var Party = Character.Party;
            if (Party == null || Party.Leader == Character)
                return;

            Party.RemoveAlly(Character);

            if (Party.Leader != null)
                Journal.DismissCharacter(Party.Leader, Character);
        }
        /// <summary>
        /// The leader's active allies next to the square it left (or all of them, when recalled) come
        /// to stand around its new square.
        /// </summary>
        internal void FollowLeader(Character Leader, Square FromSquare, Square ToSquare, bool Recall)
        {
            if (Leader.Party == null || Leader.Party.Leader != Leader || ToSquare == null)
                return;

            foreach (var Ally in Leader.Party.GetAllies().Where(A => A.IsActive()).ToArray())
            {
                var Follower = Ally.Character;

                if (Follower == Leader.Steed || Follower.IsWormTail() || (!Recall && (!Follower.Square.IsAdjacent(FromSquare) || !IsMobile(Follower))))
                    continue;

                var FollowSquare = ConcentricFindSquare(ToSquare, 10, S => CanEnter(S, Follower));
                if (FollowSquare != null)
                {
                    var FollowDelay = GetMoveDelay(Follower);

                    Follower.Decision.Cancel();
                    Story.Cancel(Follower);
                    MoveCharacter(Follower, FollowSquare);
                    SetBusy(Follower, FollowDelay);
                    Story.FadingIn(FollowDelay, Follower);
                }
            }
        }
        internal Party CreateHorde(Horde Horde, Square Square, int MinimumDifficulty, int MaximumDifficulty)
        {
            return Generator.PlaceHorde(Horde, MinimumDifficulty, MaximumDifficulty, () => ConcentricFindSquare(Square, 10, Generator.CanPlaceCharacter));
        }
    }
}
