/*
 * Holds a set of properties as flags in an Inv.BitmixSet, mapping each Property to its Flag before
 * handing membership tests, counting and set algebra to that base set. Add, Remove, Assign, Clear
 * and the Set and Range variants change this set in place. Except, Intersect and Duplicate instead
 * wrap the base result in a new PropertySet through the private constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pathos;

internal sealed class PropertySet
{
    internal PropertySet()
    {
    }
    /// <summary>
    /// Runs the default constructor first, then adds each property's flag.
    /// </summary>
    internal PropertySet(IEnumerable<Property> Properties) : this()
    {
        AddRange(Properties);
    }
    private PropertySet(Inv.BitmixSet BitSet)
    {
        this.Base = BitSet;
    }

    public bool Any() => Base.Any();
    public int Count() => Base.Count();
    public void Clear()
    {
        Base.Clear();
    }
    public void Assign(PropertySet PropertySet)
    {
        Base.Assign(PropertySet.Base);
    }
    public void Add(Property Property)
    {
        Base.AddFlag(Property.Flag);
    }
    public void AddRange(IEnumerable<Property> Properties)
    {
        Base.AddRange(Properties.Select(P => P.Flag));
    }
    public void AddSet(PropertySet PropertySet)
    {
        Base.AddSet(PropertySet.Base);
    }
    public void RemoveSet(PropertySet PropertySet)
    {
        Base.RemoveSet(PropertySet.Base);
    }
    public void Remove(Property Property)
    {
        Base.Remove(Property.Flag);
    }
    public void RemoveRange(IEnumerable<Property> Properties)
    {
        Base.RemoveRange(Properties.Select(P => P.Flag));
    }
    public bool Contains(Property Property) => Base.Contains(Property.Flag);
    public bool ContainsAny(IReadOnlyList<Property> PropertyList)
    {
        // A null list gives false rather than reaching the base set.
        return PropertyList != null && Base.ContainsAny(PropertyList.Select(P => P.Flag));
    }
    /// <summary>
    /// ContainsBoth needs both flags present, while ContainsEither needs at least one of them.
    /// </summary>
    public bool ContainsBoth(Property A, Property B) => Base.ContainsAll(new Inv.BitmixFlag[] { A.Flag, B.Flag });
    public bool ContainsEither(Property A, Property B) => Base.ContainsAny(new Inv.BitmixFlag[] { A.Flag, B.Flag });
    /// <summary>
    /// Hands the flags of every element of the array to the base Count overload.
    /// </summary>
    public int Count(Property[] PropertyArray) => Base.Count(PropertyArray.Select(P => P.Flag));
    public PropertySet Except(PropertySet PropertySet)
    {
        return new PropertySet(Base.Except(PropertySet.Base));
    }
    public PropertySet Intersect(PropertySet PropertySet)
    {
        return new PropertySet(Base.Intersect(PropertySet.Base));
    }
    public PropertySet Duplicate() => new PropertySet(Base);

    private Inv.BitmixSet Base;
}
