using System.Reflection;

namespace Pathos
{
    /// <summary>
    /// An ordered register of records, added through its editor; the record's Index is its
    /// position, and nothing can be added once the manifest is final.
    /// </summary>
    public abstract class ManifestRegister<TEditor, TRecord>
        where TEditor : ManifestEditor<TRecord>, new()
        where TRecord : ManifestRecord
    {
        protected ManifestRegister()
        {
        }
        protected ManifestRegister(Manifest Manifest)
        {
            this.Manifest = Manifest;
            this.RecordList = new Inv.DistinctList<TRecord>();
            this.Editor = new TEditor { AddRecord = Add };
        }

        public TEditor Editor { get; }
        public IReadOnlyList<TRecord> List => RecordList;
        public TRecord First => RecordList.Count > 0 ? RecordList[0] : null;
        public TRecord Last => RecordList.Count > 0 ? RecordList[RecordList.Count - 1] : null;

        protected readonly Manifest Manifest;

        private TRecord Add(Action<TRecord> Action)
        {
            Manifest.CheckFinal();

            // Records keep their constructors private; the index is the next position.
            var Record = (TRecord)Activator.CreateInstance(typeof(TRecord), BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new object[] { RecordList.Count }, null);
            Action(Record);
            RecordList.Add(Record);
            return Record;
        }

        private readonly Inv.DistinctList<TRecord> RecordList;
    }

    /// <summary>
    /// Base of the register editors: New makes the next record of the register and lets the
    /// editor fill it before it is listed.
    /// </summary>
    public abstract class ManifestEditor<TRecord>
        where TRecord : ManifestRecord
    {
        internal Func<Action<TRecord>, TRecord> AddRecord { get; set; }

        protected TRecord New(Action<TRecord> Action) => AddRecord(Action);
    }
}
