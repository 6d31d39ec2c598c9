/*
 * Picks the wall segment shape to draw at a square from the wall pieces in its eight neighbours.
 * LookupSegment turns the neighbours into flags, ORs them into one byte, and reads the shape from
 * a 256-entry table. The static constructor fills that table once, before the first lookup.
 */
namespace Pathos
{
    internal static class WallSegments
    {
        /// <summary>
        /// Barrier is the material being drawn at X, Y. Only neighbours that connect to this
        /// barrier shape the result.
        /// </summary>
        public static WallSegment LookupSegment(Map Map, Barrier Barrier, int X, int Y)
        {
            // Any door connects, whatever its barrier. A wall connects only when its Barrier
            // equals the one being drawn. A living, concealed character connects when it mimics
            // that barrier, so a disguised creature draws like the wall it copies. Positions off
            // the map never connect.
            bool IsPiece(Barrier Barrier, int X, int Y)
            {
                if (!Map.IsValid(X, Y))
                    return false;

                var Square = Map[X, Y];
                if (Square.Door != null)
                    return true;
                else if (Square.Wall != null && Square.Wall.Barrier == Barrier)
                    return true;
                else if (Square.Character != null && !Square.Character.Deceased && Square.Character.IsConcealed() && Square.Character.Concealed.MimicBarrier == Barrier)
                    return true;
                else
                    return false;
            }

            // Uniform barriers skip the neighbour test and always draw as a pillar.
            if (Barrier.IsUniform)
                return WallSegment.Pillar;

            // The four orthogonal and four diagonal neighbours each add one TilePiece flag, or
            // None when they do not connect.
            var L = IsPiece(Barrier, X - 1, Y) ? TilePiece.Left : TilePiece.None;
            var U = IsPiece(Barrier, X, Y - 1) ? TilePiece.Up : TilePiece.None;
            var R = IsPiece(Barrier, X + 1, Y) ? TilePiece.Right : TilePiece.None;
            var D = IsPiece(Barrier, X, Y + 1) ? TilePiece.Down : TilePiece.None;
            var TL = IsPiece(Barrier, X - 1, Y - 1) ? TilePiece.TopLeft : TilePiece.None;
            var BL = IsPiece(Barrier, X - 1, Y + 1) ? TilePiece.BottomLeft : TilePiece.None;
            var TR = IsPiece(Barrier, X + 1, Y - 1) ? TilePiece.TopRight : TilePiece.None;
            var BR = IsPiece(Barrier, X + 1, Y + 1) ? TilePiece.BottomRight : TilePiece.None;
            // The flags are ORed as bytes, so the index always falls within the 256 slots. Value
            // throws InvalidOperationException if a slot was never assigned, so every combination
            // that can arise must have an entry in the static constructor.
            return SegmentArray[(byte)L | (byte)U | (byte)R | (byte)D | (byte)TL | (byte)BL | (byte)TR | (byte)BR].Value;
        }

        /// <summary>
        /// Runs once, before LookupSegment first reads the table.
        /// </summary>
        static WallSegments()
        {
            // Every slot starts null, meaning no shape, until SetSegment fills it.
            SegmentArray = new WallSegment?[256];

            void SetSegment(WallSegment Segment, TilePiece Piece)
            {
                // Writes one slot by the byte value of Piece. A later call with the same value
                // replaces the earlier one, so when two groups below share a value, the call that
                // runs last decides it.
                SegmentArray[(byte)Piece] = Segment;
            }

            SetSegment(WallSegment.Horizontal, (TilePiece)5);
            SetSegment(WallSegment.Horizontal, (TilePiece)53);
            SetSegment(WallSegment.Horizontal, (TilePiece)37);
            SetSegment(WallSegment.Horizontal, (TilePiece)133);
            SetSegment(WallSegment.Horizontal, (TilePiece)173);
            SetSegment(WallSegment.Horizontal, (TilePiece)229);
            SetSegment(WallSegment.Horizontal, (TilePiece)21);
            SetSegment(WallSegment.Horizontal, (TilePiece)69);
            SetSegment(WallSegment.Horizontal, (TilePiece)165);
            SetSegment(WallSegment.Horizontal, (TilePiece)181);
            SetSegment(WallSegment.Horizontal, (TilePiece)189);
            SetSegment(WallSegment.Horizontal, (TilePiece)237);
            SetSegment(WallSegment.Horizontal, (TilePiece)87);
            SetSegment(WallSegment.Horizontal, (TilePiece)245);
            SetSegment(WallSegment.Horizontal, (TilePiece)213);
            SetSegment(WallSegment.Horizontal, (TilePiece)197);
            SetSegment(WallSegment.Horizontal, (TilePiece)215);
            SetSegment(WallSegment.Horizontal, (TilePiece)119);
            SetSegment(WallSegment.Horizontal, (TilePiece)85);
            SetSegment(WallSegment.Horizontal, (TilePiece)149);
            SetSegment(WallSegment.Horizontal, (TilePiece)101);
            SetSegment(WallSegment.Horizontal, (TilePiece)117);
            SetSegment(WallSegment.Horizontal, (TilePiece)247);
            SetSegment(WallSegment.Horizontal, (TilePiece)253);

            SetSegment(WallSegment.Vertical, (TilePiece)10);
            SetSegment(WallSegment.Vertical, (TilePiece)254);
            SetSegment(WallSegment.Vertical, (TilePiece)206);
            SetSegment(WallSegment.Vertical, (TilePiece)222);
            SetSegment(WallSegment.Vertical, (TilePiece)238);
            SetSegment(WallSegment.Vertical, (TilePiece)59);
            SetSegment(WallSegment.Vertical, (TilePiece)187);
            SetSegment(WallSegment.Vertical, (TilePiece)123);
            SetSegment(WallSegment.Vertical, (TilePiece)251);
            SetSegment(WallSegment.Vertical, (TilePiece)26);
            SetSegment(WallSegment.Vertical, (TilePiece)58);
            SetSegment(WallSegment.Vertical, (TilePiece)90);
            SetSegment(WallSegment.Vertical, (TilePiece)154);
            SetSegment(WallSegment.Vertical, (TilePiece)218);
            SetSegment(WallSegment.Vertical, (TilePiece)186);
            SetSegment(WallSegment.Vertical, (TilePiece)250);
            SetSegment(WallSegment.Vertical, (TilePiece)234);
            SetSegment(WallSegment.Vertical, (TilePiece)74);
            SetSegment(WallSegment.Vertical, (TilePiece)202);
            SetSegment(WallSegment.Vertical, (TilePiece)42);
            SetSegment(WallSegment.Vertical, (TilePiece)170);
            SetSegment(WallSegment.Vertical, (TilePiece)106);
            SetSegment(WallSegment.Vertical, (TilePiece)122);
            SetSegment(WallSegment.Vertical, (TilePiece)138);

            // A lone neighbour above gives EndDown. The entries below it in this group give
            // EndDown for the other combinations they list.
            SetSegment(WallSegment.EndDown, TilePiece.Up);
            SetSegment(WallSegment.EndDown, (TilePiece)242);
            SetSegment(WallSegment.EndDown, (TilePiece)226);
            SetSegment(WallSegment.EndDown, (TilePiece)210);
            SetSegment(WallSegment.EndDown, (TilePiece)178);
            SetSegment(WallSegment.EndDown, (TilePiece)162);
            SetSegment(WallSegment.EndDown, (TilePiece)98);
            SetSegment(WallSegment.EndDown, (TilePiece)194);
            SetSegment(WallSegment.EndDown, (TilePiece)50);
            SetSegment(WallSegment.EndDown, (TilePiece)114);
            SetSegment(WallSegment.EndDown, (TilePiece)34);
            SetSegment(WallSegment.EndDown, (TilePiece)130);
            SetSegment(WallSegment.EndDown, (TilePiece)146);
            SetSegment(WallSegment.EndDown, (TilePiece)82);
            SetSegment(WallSegment.EndDown, (TilePiece)18);
            SetSegment(WallSegment.EndDown, (TilePiece)66);

            // A lone neighbour below gives EndUp.
            SetSegment(WallSegment.EndUp, TilePiece.Down);
            SetSegment(WallSegment.EndUp, (TilePiece)248);
            SetSegment(WallSegment.EndUp, (TilePiece)232);
            SetSegment(WallSegment.EndUp, (TilePiece)216);
            SetSegment(WallSegment.EndUp, (TilePiece)184);
            SetSegment(WallSegment.EndUp, (TilePiece)152);
            SetSegment(WallSegment.EndUp, (TilePiece)120);
            SetSegment(WallSegment.EndUp, (TilePiece)104);
            SetSegment(WallSegment.EndUp, (TilePiece)88);
            SetSegment(WallSegment.EndUp, (TilePiece)72);
            SetSegment(WallSegment.EndUp, (TilePiece)24);
            SetSegment(WallSegment.EndUp, (TilePiece)200);
            SetSegment(WallSegment.EndUp, (TilePiece)56);
            SetSegment(WallSegment.EndUp, (TilePiece)136);
            SetSegment(WallSegment.EndUp, (TilePiece)40);
            SetSegment(WallSegment.EndUp, (TilePiece)168);

            // A lone neighbour to the left gives EndRight.
            SetSegment(WallSegment.EndRight, TilePiece.Left);
            SetSegment(WallSegment.EndRight, (TilePiece)241);
            SetSegment(WallSegment.EndRight, (TilePiece)225);
            SetSegment(WallSegment.EndRight, (TilePiece)209);
            SetSegment(WallSegment.EndRight, (TilePiece)193);
            SetSegment(WallSegment.EndRight, (TilePiece)177);
            SetSegment(WallSegment.EndRight, (TilePiece)145);
            SetSegment(WallSegment.EndRight, (TilePiece)113);
            SetSegment(WallSegment.EndRight, (TilePiece)161);
            SetSegment(WallSegment.EndRight, (TilePiece)81);
            SetSegment(WallSegment.EndRight, (TilePiece)97);
            SetSegment(WallSegment.EndRight, (TilePiece)129);
            SetSegment(WallSegment.EndRight, (TilePiece)17);
            SetSegment(WallSegment.EndRight, (TilePiece)65);
            SetSegment(WallSegment.EndRight, (TilePiece)33);
            SetSegment(WallSegment.EndRight, (TilePiece)49);

            // A lone neighbour to the right gives EndLeft.
            SetSegment(WallSegment.EndLeft, TilePiece.Right);
            SetSegment(WallSegment.EndLeft, (TilePiece)244);
            SetSegment(WallSegment.EndLeft, (TilePiece)228);
            SetSegment(WallSegment.EndLeft, (TilePiece)212);
            SetSegment(WallSegment.EndLeft, (TilePiece)180);
            SetSegment(WallSegment.EndLeft, (TilePiece)148);
            SetSegment(WallSegment.EndLeft, (TilePiece)116);
            SetSegment(WallSegment.EndLeft, (TilePiece)100);
            SetSegment(WallSegment.EndLeft, (TilePiece)52);
            SetSegment(WallSegment.EndLeft, (TilePiece)36);
            SetSegment(WallSegment.EndLeft, (TilePiece)20);
            SetSegment(WallSegment.EndLeft, (TilePiece)164);
            SetSegment(WallSegment.EndLeft, (TilePiece)84);
            SetSegment(WallSegment.EndLeft, (TilePiece)68);
            SetSegment(WallSegment.EndLeft, (TilePiece)132);
            SetSegment(WallSegment.EndLeft, (TilePiece)196);

            SetSegment(WallSegment.TeeDown, (TilePiece)13);
            SetSegment(WallSegment.TeeDown, (TilePiece)157);
            SetSegment(WallSegment.TeeDown, (TilePiece)77);
            SetSegment(WallSegment.TeeDown, (TilePiece)109);
            SetSegment(WallSegment.TeeDown, (TilePiece)29);
            SetSegment(WallSegment.TeeDown, (TilePiece)45);
            SetSegment(WallSegment.TeeDown, (TilePiece)221);
            SetSegment(WallSegment.TeeDown, (TilePiece)141);
            SetSegment(WallSegment.TeeDown, (TilePiece)205);
            SetSegment(WallSegment.TeeDown, (TilePiece)61);
            SetSegment(WallSegment.TeeDown, (TilePiece)125);
            SetSegment(WallSegment.TeeDown, (TilePiece)93);

            SetSegment(WallSegment.TeeUp, (TilePiece)7);
            SetSegment(WallSegment.TeeUp, (TilePiece)199);
            SetSegment(WallSegment.TeeUp, (TilePiece)183);
            SetSegment(WallSegment.TeeUp, (TilePiece)39);
            SetSegment(WallSegment.TeeUp, (TilePiece)167);
            SetSegment(WallSegment.TeeUp, (TilePiece)55);
            SetSegment(WallSegment.TeeUp, (TilePiece)151);
            SetSegment(WallSegment.TeeUp, (TilePiece)71);
            SetSegment(WallSegment.TeeUp, (TilePiece)103);
            SetSegment(WallSegment.TeeUp, (TilePiece)23);
            SetSegment(WallSegment.TeeUp, (TilePiece)135);
            SetSegment(WallSegment.TeeUp, (TilePiece)231);

            SetSegment(WallSegment.TeeLeft, (TilePiece)11);
            SetSegment(WallSegment.TeeLeft, (TilePiece)155);
            SetSegment(WallSegment.TeeLeft, (TilePiece)107);
            SetSegment(WallSegment.TeeLeft, (TilePiece)203);
            SetSegment(WallSegment.TeeLeft, (TilePiece)139);
            SetSegment(WallSegment.TeeLeft, (TilePiece)219);
            SetSegment(WallSegment.TeeLeft, (TilePiece)171);
            SetSegment(WallSegment.TeeLeft, (TilePiece)43);
            SetSegment(WallSegment.TeeLeft, (TilePiece)27);
            SetSegment(WallSegment.TeeLeft, (TilePiece)235);
            SetSegment(WallSegment.TeeLeft, (TilePiece)75);
            SetSegment(WallSegment.TeeLeft, (TilePiece)91);
            SetSegment(WallSegment.TeeLeft, (TilePiece)207);

            SetSegment(WallSegment.TeeRight, (TilePiece)14);
            SetSegment(WallSegment.TeeRight, (TilePiece)62);
            SetSegment(WallSegment.TeeRight, (TilePiece)110);
            SetSegment(WallSegment.TeeRight, (TilePiece)158);
            SetSegment(WallSegment.TeeRight, (TilePiece)190);
            SetSegment(WallSegment.TeeRight, (TilePiece)142);
            SetSegment(WallSegment.TeeRight, (TilePiece)78);
            SetSegment(WallSegment.TeeRight, (TilePiece)63);
            SetSegment(WallSegment.TeeRight, (TilePiece)46);
            SetSegment(WallSegment.TeeRight, (TilePiece)30);
            SetSegment(WallSegment.TeeRight, (TilePiece)94);
            SetSegment(WallSegment.TeeRight, (TilePiece)174);
            SetSegment(WallSegment.TeeRight, (TilePiece)126);

            SetSegment(WallSegment.TopLeftCorner, (TilePiece)12);
            SetSegment(WallSegment.TopLeftCorner, (TilePiece)252);
            SetSegment(WallSegment.TopLeftCorner, (TilePiece)220);
            SetSegment(WallSegment.TopLeftCorner, (TilePiece)188);
            SetSegment(WallSegment.TopLeftCorner, (TilePiece)156);
            SetSegment(WallSegment.TopLeftCorner, (TilePiece)60);
            SetSegment(WallSegment.TopLeftCorner, (TilePiece)108);
            SetSegment(WallSegment.TopLeftCorner, (TilePiece)236);
            SetSegment(WallSegment.TopLeftCorner, (TilePiece)124);
            SetSegment(WallSegment.TopLeftCorner, (TilePiece)76);
            SetSegment(WallSegment.TopLeftCorner, (TilePiece)28);
            SetSegment(WallSegment.TopLeftCorner, (TilePiece)172);
            SetSegment(WallSegment.TopLeftCorner, (TilePiece)204);
            SetSegment(WallSegment.TopLeftCorner, (TilePiece)44);
            SetSegment(WallSegment.TopLeftCorner, (TilePiece)140);
            SetSegment(WallSegment.TopLeftCorner, (TilePiece)92);
            SetSegment(WallSegment.TopLeftCorner, (TilePiece)127);

            SetSegment(WallSegment.TopRightCorner, (TilePiece)9);
            SetSegment(WallSegment.TopRightCorner, (TilePiece)233);
            SetSegment(WallSegment.TopRightCorner, (TilePiece)105);
            SetSegment(WallSegment.TopRightCorner, (TilePiece)201);
            SetSegment(WallSegment.TopRightCorner, (TilePiece)89);
            SetSegment(WallSegment.TopRightCorner, (TilePiece)73);
            SetSegment(WallSegment.TopRightCorner, (TilePiece)217);
            SetSegment(WallSegment.TopRightCorner, (TilePiece)185);
            SetSegment(WallSegment.TopRightCorner, (TilePiece)25);
            SetSegment(WallSegment.TopRightCorner, (TilePiece)137);
            SetSegment(WallSegment.TopRightCorner, (TilePiece)41);
            SetSegment(WallSegment.TopRightCorner, (TilePiece)153);
            SetSegment(WallSegment.TopRightCorner, (TilePiece)57);
            SetSegment(WallSegment.TopRightCorner, (TilePiece)169);
            SetSegment(WallSegment.TopRightCorner, (TilePiece)249);
            SetSegment(WallSegment.TopRightCorner, (TilePiece)223);

            // This entry also maps to TopRightCorner, like the group above it.
            SetSegment(WallSegment.TopRightCorner, (TilePiece)121);

            SetSegment(WallSegment.BottomLeftCorner, (TilePiece)6);
            SetSegment(WallSegment.BottomLeftCorner, (TilePiece)246);
            SetSegment(WallSegment.BottomLeftCorner, (TilePiece)118);
            SetSegment(WallSegment.BottomLeftCorner, (TilePiece)38);
            SetSegment(WallSegment.BottomLeftCorner, (TilePiece)54);
            SetSegment(WallSegment.BottomLeftCorner, (TilePiece)166);
            SetSegment(WallSegment.BottomLeftCorner, (TilePiece)182);
            SetSegment(WallSegment.BottomLeftCorner, (TilePiece)102);
            SetSegment(WallSegment.BottomLeftCorner, (TilePiece)230);
            SetSegment(WallSegment.BottomLeftCorner, (TilePiece)22);
            SetSegment(WallSegment.BottomLeftCorner, (TilePiece)134);
            SetSegment(WallSegment.BottomLeftCorner, (TilePiece)86);
            SetSegment(WallSegment.BottomLeftCorner, (TilePiece)70);
            SetSegment(WallSegment.BottomLeftCorner, (TilePiece)150);
            SetSegment(WallSegment.BottomLeftCorner, (TilePiece)198);
            SetSegment(WallSegment.BottomLeftCorner, (TilePiece)214);
            SetSegment(WallSegment.BottomLeftCorner, (TilePiece)191);

            SetSegment(WallSegment.BottomRightCorner, (TilePiece)3);
            SetSegment(WallSegment.BottomRightCorner, (TilePiece)243);
            SetSegment(WallSegment.BottomRightCorner, (TilePiece)179);
            SetSegment(WallSegment.BottomRightCorner, (TilePiece)131);
            SetSegment(WallSegment.BottomRightCorner, (TilePiece)195);
            SetSegment(WallSegment.BottomRightCorner, (TilePiece)211);
            SetSegment(WallSegment.BottomRightCorner, (TilePiece)227);
            SetSegment(WallSegment.BottomRightCorner, (TilePiece)163);
            SetSegment(WallSegment.BottomRightCorner, (TilePiece)99);
            SetSegment(WallSegment.BottomRightCorner, (TilePiece)147);
            SetSegment(WallSegment.BottomRightCorner, (TilePiece)35);
            SetSegment(WallSegment.BottomRightCorner, (TilePiece)19);
            SetSegment(WallSegment.BottomRightCorner, (TilePiece)51);
            SetSegment(WallSegment.BottomRightCorner, (TilePiece)83);
            SetSegment(WallSegment.BottomRightCorner, (TilePiece)115);
            SetSegment(WallSegment.BottomRightCorner, (TilePiece)67);
            SetSegment(WallSegment.BottomRightCorner, (TilePiece)239);

            // The Cross group also holds two entries, 175 and 95, that map to TeeUp and TeeDown
            // rather than Cross.
            SetSegment(WallSegment.Cross, (TilePiece)15);
            SetSegment(WallSegment.Cross, (TilePiece)47);
            SetSegment(WallSegment.Cross, (TilePiece)31);
            SetSegment(WallSegment.Cross, (TilePiece)111);
            SetSegment(WallSegment.Cross, (TilePiece)143);
            SetSegment(WallSegment.Cross, (TilePiece)79);
            SetSegment(WallSegment.Cross, (TilePiece)159);
            SetSegment(WallSegment.TeeUp, (TilePiece)175);
            SetSegment(WallSegment.TeeDown, (TilePiece)95);

            // No neighbours, or a single diagonal neighbour on its own, draws a pillar.
            SetSegment(WallSegment.Pillar, TilePiece.None);
            SetSegment(WallSegment.Pillar, TilePiece.TopLeft);
            SetSegment(WallSegment.Pillar, TilePiece.TopRight);
            SetSegment(WallSegment.Pillar, TilePiece.BottomLeft);
            SetSegment(WallSegment.Pillar, TilePiece.BottomRight);
            SetSegment(WallSegment.Pillar, (TilePiece)48);
            SetSegment(WallSegment.Pillar, (TilePiece)192);
            SetSegment(WallSegment.Pillar, (TilePiece)80);
            SetSegment(WallSegment.Pillar, (TilePiece)160);
            SetSegment(WallSegment.Pillar, (TilePiece)144);
            SetSegment(WallSegment.Pillar, (TilePiece)96);
            SetSegment(WallSegment.Pillar, (TilePiece)176);
            SetSegment(WallSegment.Pillar, (TilePiece)112);
            SetSegment(WallSegment.Pillar, (TilePiece)208);
            SetSegment(WallSegment.Pillar, (TilePiece)224);
            SetSegment(WallSegment.Pillar, (TilePiece)240);
            // Every neighbour connecting, orthogonal and diagonal alike, gives a cross. This call
            // runs last, so it takes that slot even if an earlier call also wrote it.
            SetSegment(WallSegment.Cross, TilePiece.Down | TilePiece.TopRight | TilePiece.Up | TilePiece.Left | TilePiece.BottomRight | TilePiece.Right | TilePiece.TopLeft | TilePiece.BottomLeft);
        }

        /// <summary>
        /// Assigned only in the static constructor. Each slot is indexed by the ORed neighbour
        /// flags and is null until assigned.
        /// </summary>
        private static readonly WallSegment?[] SegmentArray;
    }
}
