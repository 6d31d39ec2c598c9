// Stands in for Inv.EnumArray<TEnum, TValue> of the Inv framework: one value slot for each member of an enumeration.
using System.Collections;
using Inv.Support;

namespace Inv
{
    public sealed class EnumArray<TEnum, TValue> : IEnumerable<TValue>
        where TEnum : struct, Enum
    {
        public EnumArray()
        {
            this.ValueArray = new TValue[KeyArray.Length];
        }

        public TValue this[TEnum Key]
        {
            get => ValueArray[IndexDictionary[Key]];
            set => ValueArray[IndexDictionary[Key]] = value;
        }

        public void Add(TEnum Key, TValue Value) => this[Key] = Value;
        public void Fill(Func<TEnum, TValue> ValueFunc)
        {
            for (var Index = 0; Index < KeyArray.Length; Index++)
                ValueArray[Index] = ValueFunc(KeyArray[Index]);
        }

        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)ValueArray).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private readonly TValue[] ValueArray;

        private static readonly TEnum[] KeyArray = EnumHelper.GetEnumerable<TEnum>().ToArray();
        private static readonly Dictionary<TEnum, int> IndexDictionary = KeyArray.Select((Key, Index) => (Key, Index)).ToDictionary(P => P.Key, P => P.Index);
    }
}
