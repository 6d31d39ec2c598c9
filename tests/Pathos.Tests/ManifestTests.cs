/*
 * Unit tests of the Pathos manifest, translation text and effect lookup, each building its inputs
 * directly with no shell or engine. The manifest test adds two sonics, checks their order and
 * indices, then calls Final and expects later changes to throw. The translation tests pass strings
 * with // escapes and underscore-marked terms and compare the text that comes back. The effect
 * test checks the reflected type list by membership only.
 */
using Pathos;
using Xunit;

namespace Pathos.Tests
{
    public class ManifestTests
    {
        [Fact]
        public void RegistersKeepOrderAndRefuseChangesOnceFinal()
        {
            var Manifest = new Manifest("Test");
            var Fire = Manifest.Sonics.Editor.Add("fire");
            var Ice = Manifest.Sonics.Editor.Add("ice");
            Assert.Equal(new[] { Fire, Ice }, Manifest.Sonics.List);
            Assert.Equal(0, Fire.Index);
            Assert.Equal(1, Ice.Index);
            Assert.Same(Fire, Manifest.Sonics.First);
            Assert.Same(Ice, Manifest.Sonics.Last);

            Manifest.Final();
            Assert.True(Manifest.IsFinal);
            // Any exception passes here; the count check below shows the refused Add left no third
            // entry.
            Assert.ThrowsAny<Exception>(() => Manifest.Sonics.Editor.Add("wind"));
            Assert.ThrowsAny<Exception>(() => Manifest.Blinking.Set(null, null, Fire, 1));
            Assert.Equal(2, Manifest.Sonics.List.Count);
        }
    }

    public class TranslationTests
    {
        [Fact]
        public void LiteralFallsBackToTextBeforeTheEscape()
        {
            // The string converts implicitly; Get and ToUpper both give only the part before //.
            TranslationLiteral Literal = "attack//verb";
            Assert.Equal("attack", Literal.Get());
            Assert.Equal("ATTACK", Literal.ToUpper());
            Assert.Null((string)(TranslationLiteral)null);
        }

        [Fact]
        public void ModuleTermsFallBackToTheirText()
        {
            // A pair of underscores marks a term whose // tail is dropped, so _Gold//x_ reads
            // Gold; a single underscore stays as typed.
            Assert.Equal("Hail Gold", Translation.GetCharacterName("Hail _Gold//x_"));
            Assert.Equal("lone_mark", Translation.GetCharacterName("lone_mark"));
        }

        [Fact]
        public void FormatFillsArgumentsByName()
        {
            TranslationFormat Format = "{CharacterName} gave {AssetName} to {CharacterName}";
            // Slots bind by name, not position: both {CharacterName} slots take the first
            // argument, so two values fill three slots.
            Assert.Equal("Bob gave a sword to Bob", Format.Get("Bob", "a sword"));
            // The escape tail is dropped, and the double space before waits comes out as one.
            Assert.Equal("Ann waits", new TranslationFormat("{CharacterName}  waits//again").Get("Ann"));
            Assert.Equal("Ann picked up a coin", Pathos.Format.CharacterName_picked_up_AssetName.Get("Ann", "a coin"));
        }
    }
}

namespace Pathos.Tests
{
    public class EffectTests
    {
        [Fact]
        public void EffectTypesFoundByReflectionIncludeTheOlderOnes()
        {
            var TypeArray = Effect.InstanceTypeArray();
            Assert.Contains(typeof(DetectEffect), TypeArray);
            Assert.Contains(typeof(DetectionEffect), TypeArray);
            Assert.Contains(typeof(EnchantmentEffect), TypeArray);
            Assert.Contains(typeof(ExtendTransientEffect), TypeArray);
            Assert.Contains(typeof(PossibleEffect), TypeArray);
            Assert.Contains(typeof(TameEffect), TypeArray);
            Assert.DoesNotContain(typeof(Effect), TypeArray);
        }
    }
}
