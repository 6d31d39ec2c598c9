/*
 * Turns game objects and raw keys into display text: each extension method passes a field of its
 * object to its own concept in the shared TranslationMap, and the code treats a result equal to
 * the key as "no translation". The static constructor indexes every one-argument string method
 * named GetName or GetText by its parameter type, so GetString can translate any object by its
 * runtime type. Underscore-wrapped module terms are rewritten afterwards for names of sites, maps,
 * areas, characters and causes of death. TranslationLiteral and TranslationFormat wrap single
 * strings and placeholder templates, both cutting off any "//" suffix before display.
 */
using Inv.Support;
using Pathos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Pathos
{
  internal static partial class Translation
  {
    /// <summary>
    /// Relies on the C# rule that static field initializers run before the static constructor body,
    /// so Map is already built when its concepts are read here.
    /// </summary>
    static Translation()
    {
      // GetKilledByCause walks this list in order, so an entry earlier in the list wins when a
      // cause text translates under more than one concept.
      KilledByConceptList = new[] { Map.EntityName, Map.DeviceName, Map.AfflictionName, Map.PunishmentName, Map.VolatileName, Map.LiteralText }; // This is the primary order for determining what the death by.

      TypeGetNameDictionary = new Dictionary<Type, MethodInfo>();
      // Only methods with exactly one parameter qualify, so GetName(Class, Gender), GetName(Race,
      // Gender) and GetText(Weight, MeasurementSystem) are left out. The parameter type is the
      // key, and Add throws on a repeat, so two qualifying methods for one type would fail type
      // initialization.
      foreach (var MethodInfo in ReflectionHelper.GetReflectionMethods(ReflectionHelper.GetReflectionInfo(typeof(Translation))).Where(M =>
      {
        if (M.Name == "GetName" || M.Name == "GetText")
        {
          if (M.ReturnType == typeof(string))
            return M.GetParameters().Length == 1;
        }

        return false;
      }))
        TypeGetNameDictionary.Add(MethodInfo.GetParameters()[0].ParameterType, MethodInfo);
    }

    /// <summary>
    /// Converts any value to display text: null gives an empty string, a string is looked up as
    /// literal text, a type with a registered method is passed to it, and anything else falls back
    /// to its own ToString.
    /// </summary>
    public static string GetString(object Object)
    {
      if (Object == null)
        return string.Empty;

      var Type = Object.GetType();
      if (Type == typeof(string))
        return Map.LiteralText.Get((string)Object);

      // The lookup matches the exact runtime type, so an instance of a type derived from a
      // parameter type finds no method and takes the ToString path.
      var MethodInfo = Translation.GetMethod(Type);
      if (MethodInfo == null)
        return Object.ToString();

      // The target is null because every registered method is static; the cast holds because
      // registration required a string return type.
      return (string)MethodInfo.Invoke(null, new object[] { Object });
    }

    /// <summary>
    /// Each one-argument GetName here is also a target for GetString; the Get* methods below follow
    /// the same pattern of one field into one concept.
    /// </summary>
    public static string GetName(this Anatomy Anatomy)
    {
      return Map.AnatomyName.Get(Anatomy.Name);
    }
    public static string GetAbsenceText(this Anatomy Anatomy)
    {
      return Map.AnatomyAbsenceText.Get(Anatomy.AbsenceText);
    }

    public static string GetName(this Appearance Appearance)
    {
      return Map.AppearanceName.Get(Appearance.Name);
    }
    public static string GetDescription(this Appearance Appearance)
    {
      return Map.AppearanceDescription.Get(Appearance.Description);
    }

    public static string GetName(this Attribute Attribute)
    {
      return Map.AttributeName.Get(Attribute.Name);
    }
    public static string GetCode(this Attribute Attribute)
    {
      return Map.AttributeCode.Get(Attribute.Code);
    }
    public static string GetDescription(this Attribute Attribute)
    {
      return Map.AttributeDescription.Get(Attribute.Description);
    }
    public static string GetBad(this Attribute Attribute)
    {
      return Map.AttributeBad.Get(Attribute.Bad);
    }
    public static string GetGood(this Attribute Attribute)
    {
      return Map.AttributeGood.Get(Attribute.Good);
    }

    public static string GetName(this AttackType AttackType)
    {
      return Map.AttackType.Get(AttackType.Name);
    }

    public static string GetName(this Beam Beam)
    {
      return Map.BeamName.Get(Beam.Name);
    }

    public static string GetName(this Block Block)
    {
      return Map.BlockName.Get(Block.Name);
    }
    public static string GetDescription(this Block Block)
    {
      return Map.BlockDescription.Get(Block.Description);
    }

    public static string GetName(this Boon Boon)
    {
      return Map.BoonName.Get(Boon.Name);
    }
    public static string GetDescription(this Boon Boon)
    {
      return Map.BoonDescription.Get(Boon.Description);
    }

    public static string GetName(this Counter Counter)
    {
      return Map.CounterName.Get(Counter.Name);
    }

    public static string GetName(this DamageType DamageType)
    {
      return Map.DamageTypeName.Get(DamageType.Name());
    }

    public static string GetName(this Diet Diet)
    {
      return Map.DietName.Get(Diet.Name);
    }

    public static string GetName(this Device Device)
    {
      return Map.DeviceName.Get(Device.Name);
    }
    public static string GetDescription(this Device Device)
    {
      return Map.DeviceDescription.Get(Device.Description);
    }

    public static string GetDescription(this Entity Entity)
    {
      return Map.EntityDescription.Get(Entity.Description);
    }

    public static string GetName(this Element Element)
    {
      return Map.ElementName.Get(Element.Name);
    }
    public static string GetDescription(this Element Element)
    {
      return Map.ElementDescription.Get(Element.Description);
    }

    public static string GetName(this Encumbrance Encumbrance)
    {
      return Map.EncumbranceName.Get(Encumbrance.Name);
    }
    public static string GetDescription(this Encumbrance Encumbrance)
    {
      return Map.EncumbranceDescription.Get(Encumbrance.Description);
    }

    public static string GetName(this Companion Companion)
    {
      return Map.CompanionName.Get(Companion.Name);
    }

    public static string GetName(this Entity Entity)
    {
      return Map.EntityName.Get(Entity.Name);
    }

    public static string GetName(this Special Special)
    {
      return Map.SpecialName.Get(Special.Name);
    }
    public static string GetDescription(this Special Special)
    {
      return Map.SpecialDescription.Get(Special.Description);
    }

    /// <summary>
    /// An egg without a name of its own borrows the translated name of its layer instead of using
    /// the egg concept.
    /// </summary>
    public static string GetName(this Egg Egg)
    {
      if (Egg.Name == null)
        return Egg.Layer.GetName();
      else
        return Map.EggName.Get(Egg.Name);
    }

    public static string GetName(this EquipAction EquipAction)
    {
      return Map.EquipAction.Get(EquipAction.Name());
    }

    public static string GetName(this Slot Slot)
    {
      return Map.EquipSlot.Get(Slot.Name);
    }

    public static string GetName(this Engulfment Engulfment)
    {
      return Map.EngulfmentName.Get(Engulfment.Name);
    }

    public static string GetName(this Explosion Explosion)
    {
      return Map.ExplosionName.Get(Explosion.Name);
    }

    public static string GetName(this Punishment Punishment)
    {
      return Map.PunishmentName.Get(Punishment.Name);
    }
    public static string GetDescription(this Punishment Punishment)
    {
      return Map.PunishmentDescription.Get(Punishment.Description);
    }

    public static string GetName(this Affliction Affliction)
    {
      return Map.AfflictionName.Get(Affliction.Name);
    }
    public static string GetDescription(this Affliction Affliction)
    {
      return Map.AfflictionDescription.Get(Affliction.Description);
    }

    public static string GetName(this Feature Feature)
    {
      return Map.FeatureName.Get(Feature.Name);
    }
    public static string GetDescription(this Feature Feature)
    {
      return Map.FeatureDescription.Get(Feature.Description);
    }

    public static string GetName(this Item Item)
    {
      return Map.ItemName.Get(Item.Name);
    }
    public static string GetDescription(this Item Item)
    {
      return Map.ItemDescription.Get(Item.Description);
    }

    public static string GetName(this ItemType ItemType)
    {
      return Map.ItemType.Get(ItemType.Name());
    }

    public static string GetName(this Gate Gate)
    {
      return Map.GateName.Get(Gate.Name);
    }
    public static string GetDescription(this Gate Gate)
    {
      return Map.GateDescription.Get(Gate.Description);
    }

    public static string GetName(this Gender Gender)
    {
      return Map.GenderName.Get(Gender.Name);
    }
    public static string GetHimself(this Gender Gender)
    {
      return Map.GenderHimself.Get(Gender.Himself);
    }
    public static string GetHis(this Gender Gender)
    {
      return Map.GenderHis.Get(Gender.His);
    }

    public static string GetName(this Barrier Barrier)
    {
      return Map.BarrierName.Get(Barrier.Name);
    }
    public static string GetDescription(this Barrier Barrier)
    {
      return Map.BarrierDescription.Get(Barrier.Description);
    }

    public static string GetName(this Grade Grade)
    {
      return Map.GradeName.Get(Grade.Name);
    }

    public static string GetName(this Ground Ground)
    {
      return Map.GroundName.Get(Ground.Name);
    }
    public static string GetDescription(this Ground Ground)
    {
      return Map.GroundDescription.Get(Ground.Description);
    }

    public static string GetName(this Volatile Volatile)
    {
      return Map.VolatileName.Get(Volatile.Name);
    }

    public static string GetName(this Hero Hero)
    {
      return Map.CharacterName.Get(Hero.Name);
    }

    /// <summary>
    /// Each part is added with a leading space, so the result is empty or starts with a space. With
    /// a class, the order is gender, race (or entity), special, then class; without a class,
    /// special comes before the entity.
    /// </summary>
    public static string GetDescription(this Hero Hero, Gender DefaultGender)
    {
      var Text = "";

      // The gender name is only shown for a recognised gender, yet the hero's gender is still
      // passed to the gendered race and class lookups below.
      if (Hero.Gender != null && Hero.Gender.Recognised)
        Text += " " + Hero.Gender.GetName();

      if (Hero.Class != null)
      {
        if (Hero.Entity != null)
        {
          // A race name is gendered and takes DefaultGender when the hero has none; an entity
          // without a race uses its plain entity name.
          if (Hero.Entity.Race != null)
            Text += " " + Hero.Entity.Race.GetName(Hero.Gender ?? DefaultGender);
          else
            Text += " " + Hero.Entity.GetName();
        }

        if (Hero.Special != null)
          Text += " " + Hero.Special.GetName();

        Text += " " + Hero.Class.GetName(Hero.Gender ?? DefaultGender);
      }
      else if (Hero.Entity != null)
      {
        if (Hero.Special != null)
          Text += " " + Hero.Special.GetName();

        Text += " " + Hero.Entity.GetName();
      }
      else if (Hero.Special != null)
      {
        Text += " " + Hero.Special.GetName();
      }

      return Text;
    }

    public static string GetName(this Pet Pet)
    {
      return Map.CharacterName.Get(Pet.Name);
    }

    public static string GetName(this Horde Horde)
    {
      return Map.HordeName.Get(Horde.Name);
    }

    public static string GetName(this Standing Standing)
    {
      return Map.StandingName.Get(Standing.Name);
    }

    public static string GetName(this Kind Kind)
    {
      return Map.KindName.Get(Kind.Name);
    }

    public static string GetName(this Material Material)
    {
      return Map.MaterialName.Get(Material.Name);
    }

    public static string GetName(this Appetite Appetite)
    {
      return Map.AppetiteName.Get(Appetite.Name);
    }

    public static string GetName(this Platform Platform)
    {
      return Map.PlatformName.Get(Platform.Name);
    }
    public static string GetDescription(this Platform Platform)
    {
      return Map.PlatformDescription.Get(Platform.Description);
    }

    public static string GetName(this Portal Portal)
    {
      return Map.PortalName.Get(Portal.Name);
    }
    public static string GetDescription(this Portal Portal)
    {
      return Map.PortalDescription.Get(Portal.Description);
    }

    public static string GetName(this Property Property)
    {
      return Map.PropertyName.Get(Property.Name);
    }
    public static string GetDescription(this Property Property)
    {
      return Map.PropertyDescription.Get(Property.Description);
    }

    public static string GetName(this Recruitment Recruitment)
    {
      return Map.RecruitmentName.Get(Recruitment.Name);
    }

    /// <summary>
    /// Tries the key Name + "//" + gender name first, e.g. class "X" and gender "Y" give "X//Y",
    /// with the bare class name as the fallback. Gender must not be null because its Name is read.
    /// </summary>
    public static string GetName(this Class Class, Gender Gender)
    {
      return Map.ClassName.Get(Class.Name + Escape + Gender.Name, Class.Name); // Get an gendered override, otherwise get the base.
    }
    public static string GetDescription(this Class Class)
    {
      return Map.ClassDescription.Get(Class.Description);
    }

    /// <summary>
    /// True and false rumours use separate concepts, so the same message text can be translated
    /// differently for each.
    /// </summary>
    public static string GetMessage(this Rumour Rumour)
    {
      if (!Rumour.Truth)
        return Map.RumourFalseMessage.Get(Rumour.Message);
      else
        return Map.RumourTrueMessage.Get(Rumour.Message);
    }

    public static string GetName(this Sanctity Sanctity)
    {
      return Map.SanctityName.Get(Sanctity.Name);
    }
    public static string GetCode(this Sanctity Sanctity)
    {
      return Map.SanctityCode.Get(Sanctity.Code);
    }

    public static string GetName(this School School)
    {
      return Map.SchoolName.Get(School.Name);
    }

    public static string GetName(this Service Service)
    {
      return Map.ServiceName.Get(Service.Name);
    }
    public static string GetDescription(this Service Service)
    {
      return Map.ServiceDescription.Get(Service.Description);
    }

    public static string GetName(this Shop Shop)
    {
      return Map.ShopName.Get(Shop.Name);
    }

    public static string GetName(this Shrine Shrine)
    {
      return Map.ShrineName.Get(Shrine.Name);
    }

    public static string GetName(this Size Size)
    {
      return Map.SizeName.Get(Size.Name());
    }

    /// <summary>
    /// A null qualification means unskilled, shown as the first character of the translated
    /// "unskilled" literal, so that translation must not be empty.
    /// </summary>
    public static string GetCode(this Qualification Qualification)
    {
      if (Qualification == null)
        return Literal.unskilled.Get()[0].ToString();
      else
        return Map.QualificationCode.Get(Qualification.Code);
    }
    /// <summary>
    /// The literal is turned into its translated string by TranslationLiteral's implicit
    /// conversion.
    /// </summary>
    public static string GetName(this Qualification Qualification)
    {
      if (Qualification == null)
        return Literal.unskilled;
      else
        return Map.QualificationName.Get(Qualification.Name);
    }

    public static string GetName(this Race Race, Gender Gender)
    {
      return Map.RaceName.Get(Race.Name + Escape + Gender.Name, Race.Name); // Get an gendered override, otherwise get the base.
    }

    public static string GetName(this Skill Skill)
    {
      return Map.SkillName.Get(Skill.Name);
    }

    public static string GetName(this SkillCategory SkillCategory)
    {
      return Map.SkillCategoryName.Get(SkillCategory.Name());
    }
    public static string GetDescription(this Skill Skill)
    {
      return Map.SkillDescription.Get(Skill.Description);
    }

    public static string GetName(this Sonic Sonic)
    {
      return Map.SonicName.Get(Sonic.Name);
    }

    public static string GetName(this Spell Spell)
    {
      return Map.SpellName.Get(Spell.Name);
    }
    public static string GetDescription(this Spell Spell)
    {
      return Map.SpellDescription.Get(Spell.Description);
    }

    public static string GetName(this Stock Stock)
    {
      return Map.StockName.Get(Stock.Name);
    }

    public static string GetName(this Strike Strike)
    {
      return Map.StrikeName.Get(Strike.Name);
    }

    /// <summary>
    /// GetName forwards to the present-tense form; being named GetName, it is the method GetString
    /// dispatches to for a Traversal.
    /// </summary>
    public static string GetName(this Traversal Traversal)
    {
      return GetPresentName(Traversal);
    }

    public static string GetPresentName(this Traversal Traversal)
    {
      return Map.TraversalPresentName.Get(Traversal.PresentName());
    }
    public static string GetPastName(this Traversal Traversal)
    {
      return Map.TraversalPastName.Get(Traversal.PastName());
    }

    public static string GetPresentName(this Motion Motion)
    {
      return Map.MotionPresentName.Get(Motion.PresentName);
    }
    public static string GetPastName(this Motion Motion)
    {
      return Map.MotionPastName.Get(Motion.PastName);
    }

    /// <summary>
    /// Uses the same literal text concept that GetString applies to plain strings.
    /// </summary>
    public static string GetName(this LastPersonalAction Action)
    {
      return Map.LiteralText.Get(Action.Name());
    }

    /// <summary>
    /// Picks pounds or kilograms by measurement system, then prefixes "&gt;" when the weight is at
    /// its maximum or "&lt;" at its minimum. The number uses float.ToString under the current
    /// culture.
    /// </summary>
    public static string GetText(this Weight Weight, MeasurementSystem MeasurementSystem)
    {
      var Result = MeasurementSystem == MeasurementSystem.Imperial ? Format.WeightUnits_lbs.Get(Weight.GetPounds().ToString()) : Format.WeightUnits_kg.Get(Weight.GetKilograms().ToString());

      if (Weight.IsMax())
        Result = ">" + Result;
      else if (Weight.IsMin())
        Result = "<" + Result;

      return Result;
    }
    public static float GetNumber(this Weight Weight, MeasurementSystem MeasurementSystem)
    {
      return MeasurementSystem == MeasurementSystem.Imperial ? Weight.GetPounds() : Weight.GetKilograms();
    }

    public static string GetName(this Zoo Zoo)
    {
      return Map.ZooName.Get(Zoo.Name);
    }

    public static string GetName(this Locality Locality)
    {
      return Map.LocalityName.Get(Locality.Name());
    }

    public static string GetName(this MurderType MurderType)
    {
      return Map.MurderTypeName.Get(MurderType.Name());
    }

    public static string GetName(this MeasurementSystem MeasurementSystem)
    {
      return Map.MeasurementSystemName.Get(MeasurementSystem.Name());
    }

    /// <summary>
    /// Returns the name untranslated, with no concept lookup.
    /// </summary>
    public static string GetName(this Atmosphere Atmosphere)
    {
      return Atmosphere.Name;
    }

    public static string GetName(this WallStructure WallStructure)
    {
      return Map.WallStructureName.Get(WallStructure.Name());
    }

    /// <summary>
    /// Site, map and area names get module term replacement only, with no concept lookup.
    /// </summary>
    public static string GetName(this Site Site)
    {
      return ModuleTermReplacement(Site.Name);
    }

    /// <summary>
    /// The parameter named Map hides the static Map field, so Map.Name here reads the parameter.
    /// </summary>
    public static string GetName(this Map Map)
    {
      return ModuleTermReplacement(Map.Name);
    }

    public static string GetName(this Area Area)
    {
      return ModuleTermReplacement(Area.Name);
    }

    /// <summary>
    /// The character name concept is only tried when module term replacement left the text
    /// unchanged; a name with a replaced term is never looked up further.
    /// </summary>
    public static string GetCharacterName(string CharacterName)
    {
      var Result = ModuleTermReplacement(CharacterName);
      if (Result == CharacterName)
        Result = Map.CharacterName.Get(CharacterName);

      return Result;
    }

    public static string GetName(this GenerationType GenerationType)
    {
      return Map.GenerationType.Get(GenerationType.Name());
    }

    /// <summary>
    /// Tries each concept until one returns text different from the input. If none does, Result
    /// ends as the last concept's output, which the code treats as the input unchanged. Module
    /// terms are replaced last in both cases.
    /// </summary>
    public static string GetKilledByCause(this string ConductEndCause)
    {
      // Find the first concept based on a literal match.
      var Result = ConductEndCause;
      foreach (var TranslationConcept in KilledByConceptList)
      {
        Result = TranslationConcept.Get(ConductEndCause);
        if (Result != ConductEndCause) // Stop at the first found.
          break;
      }

      return ModuleTermReplacement(Result); // Finally make module name replacements.
    }

    /// <summary>
    /// The names come from deferred LINQ, so they are translated when enumerated. When a specific
    /// anatomy is set, its name comes first, and Union drops any material name equal to it.
    /// </summary>
    public static IEnumerable<string> GetDetails(this Diet Diet)
    {
      var Result = Diet.Materials.Select(M => M.GetName());
      if (Diet.SpecificAnatomy != null)
        Result = Diet.SpecificAnatomy.GetName().SingleToDistinctList().Union(Result);

      return Result;
    }

    /// <summary>
    /// Returns null for a type with no registered method, which GetString relies on to fall back to
    /// ToString.
    /// </summary>
    internal static MethodInfo GetMethod(Type Type)
    {
      return TypeGetNameDictionary.GetValueOrDefault(Type);
    }

    /// <summary>
    /// Separates a key from a suffix that distinguishes it. The suffix is kept for lookup and cut
    /// off for display by TranslationLiteral, TranslationFormat and ModuleTermReplacement, and
    /// joins class or race names to gender names.
    /// </summary>
    public const string Escape = "//";
    /// <summary>
    /// .NET custom date pattern: day without a leading zero, full month name, four-digit year.
    /// </summary>
    public const string UpdateDateFormat = "d MMMM yyyy";
    /// <summary>
    /// The one translation map shared by every method here and by TranslationLiteral and
    /// TranslationFormat.
    /// </summary>
    public static readonly TranslationMap Map = new TranslationMap();
    private static readonly Dictionary<Type, MethodInfo> TypeGetNameDictionary;
    private static readonly IReadOnlyList<Inv.Translation.Concept> KilledByConceptList;

    /// <summary>
    /// Replaces each "_term_" pair, underscores included, with the module term lookup for the text
    /// between them. The part before "//" is the fallback, e.g. "a _Foo//b_ c" looks up "Foo//b"
    /// and gives "a Foo c" if untranslated. A null source returns null.
    /// </summary>
    private static string ModuleTermReplacement(string Source)
    {
      if (Source == null)
        return Source;
      else
      {
        string Result = Source;

        int Index = Result.IndexOf('_');
        while (Index >= 0)
        {
          int CloseIndex = Result.IndexOf('_', Index + 1);
          // The closing search starts after Index, so any found underscore lies beyond it; -1
          // means an unpaired underscore, which stops the loop and stays in the text.
          if (CloseIndex > Index)
          {
            var TermMark = Result.Substring(Index + 1, CloseIndex - Index - 1);

            var PostKeyIndex = TermMark.IndexOf(Escape);

            var TermText = PostKeyIndex < 0 ? TermMark : TermMark.Remove(PostKeyIndex);

            Result = Result.Substring(0, Index) + Map.ModuleTerm.Get(TermMark, TermText) + Result.Substring(CloseIndex + 1);

            // Scanning restarts from the start of the rebuilt text, so any underscore inside a
            // replacement is read as a new marker.
            Index = Result.IndexOf('_');
          }
          else
            break;
        }

        return Result;
      }
    }
  }

  /// <summary>
  /// Wraps a literal key whose translation is looked up on every Get call rather than cached. The
  /// full text is the lookup key and the text before any "//" is the fallback, e.g. "open//door"
  /// looks up "open//door" and falls back to "open".
  /// </summary>
  internal sealed class TranslationLiteral
  {
    public TranslationLiteral(string Text)
    {
      this.ReferenceText = Text;

      // Text must not be null, including when it arrives through the implicit conversion from
      // string, because IndexOf is called on it.
      var TextEscape = Text.IndexOf(Translation.Escape);

      if (TextEscape < 0)
        this.OriginalText = Text;
      else
        this.OriginalText = Text.Remove(TextEscape);
    }

    public string ReferenceText { get; }
    public string OriginalText { get; }

    public string Get()
    {
      return Translation.Map.LiteralText.Get(ReferenceText, OriginalText);
    }
    public string ToUpper()
    {
      return Get().ToUpper();
    }
    public string ToLower()
    {
      return Get().ToLower();
    }
    public override string ToString()
    {
      return Get();
    }

    public static implicit operator TranslationLiteral(string Text)
    {
      return new TranslationLiteral(Text);
    }
    /// <summary>
    /// A null literal converts to a null string instead of throwing.
    /// </summary>
    public static implicit operator string(TranslationLiteral Text)
    {
      return Text?.Get();
    }
  }

  /// <summary>
  /// Holds a format template with named {placeholders}. The names in the source text, in order of
  /// first appearance, give the positions of the arguments passed to Get. The translated template
  /// is rewritten to numeric indices before string.Format is called.
  /// </summary>
  internal sealed class TranslationFormat
  {
    public TranslationFormat(string Text)
    {
      this.Text = Text;
      this.ArgumentList = EnumerateArguments(Text).ToDistinctList();
    }

    public string Text { get; private set; }

    public string Get(params object[] ArgumentArray)
    {
      // The source template is the lookup key, so a translation can reorder or repeat the named
      // placeholders.
      var Result = Translation.Map.FormatText.Get(this.Text);

      // Replace the arguments with their index.
      var LastArgumentIndex = 0;
      // For source "{who} hits {what}" and translation "{what} hit by {who}", the placeholders
      // become "{1} hit by {0}".
      var ArgumentIndex = Result.IndexOf('{');
      while (ArgumentIndex >= 0)
      {
        var ArgumentEndIndex = Result.IndexOf('}', ArgumentIndex + 1);
        if (ArgumentEndIndex > ArgumentIndex)
        {
          var ArgumentKey = Result.Substring(ArgumentIndex + 1, ArgumentEndIndex - ArgumentIndex - 1);

          var ArgumentPosition = this.ArgumentList.IndexOf(ArgumentKey);
          // A name missing from the source list takes the next sequential index, capped at the
          // last valid argument position.
          if (ArgumentPosition < 0) // arguments 1,2,3 etc are valid.
            ArgumentPosition = Math.Min(LastArgumentIndex++, this.ArgumentList.Count - 1);

          // Keeps both braces and swaps only the name for the index, so the result is a standard
          // composite format item.
          Result = Result.Substring(0, ArgumentIndex + 1) + ArgumentPosition.ToString() + Result.Substring(ArgumentEndIndex);

          // Resumes after the rewritten brace so the same placeholder is not rewritten again.
          ArgumentIndex = Result.IndexOf('{', ArgumentIndex + 3);
        }
        else
          break;
      }

      // Any "//" suffix in the translated template is cut off before formatting.
      var EscapeIndex = Result.IndexOf(Translation.Escape);
      if (EscapeIndex >= 0)
        Result = Result.Substring(0, EscapeIndex);

      // Arguments are formatted first, then the language's Fix runs over the whole sentence, then
      // repeated spaces are collapsed. Stray braces that do not form a valid item make
      // string.Format throw.
      return LexiconSupport.MinimiseSpaces(Translation.Map.Language.Fix(String.Format(Result, ArgumentArray)));
    }
    public override string ToString()
    {
      return this.Text;
    }

    public static implicit operator TranslationFormat(string Text)
    {
      return new TranslationFormat(Text);
    }
    /// <summary>
    /// Lazily yields each name between braces in order, repeats included; an unclosed brace ends
    /// the scan.
    /// </summary>
    public static IEnumerable<string> EnumerateArguments(string Text)
    {
      var ArgumentIndex = Text.IndexOf('{');
      while (ArgumentIndex >= 0)
      {
        var EndIndex = Text.IndexOf('}', ArgumentIndex + 1);
        if (EndIndex > ArgumentIndex)
        {
          yield return Text.Substring(ArgumentIndex + 1, EndIndex - ArgumentIndex - 1);

          ArgumentIndex = Text.IndexOf('{', EndIndex + 1);
        }
        else
          break;
      }
    }

    /// <summary>
    /// Distinct placeholder names of the source text in order of first appearance; a name's
    /// position is the index of the argument Get expects for it.
    /// </summary>
    private readonly Inv.DistinctList<string> ArgumentList;
  }
}
