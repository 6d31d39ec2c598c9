// Stands in for Inv.File and Inv.Asset of the Inv framework: a named file on disk, and a read-only file shipped with the program.
namespace Inv
{
    public sealed class File
    {
        public File(string Path)
        {
            this.Path = Path;
        }

        public bool Exists() => System.IO.File.Exists(Path);
        public System.IO.Stream Open() => System.IO.File.OpenRead(Path);
        public override string ToString() => Path;

        private readonly string Path;
    }

    // An asset is looked up beside the program (the Assets folder of the application's base directory).
    public sealed class Asset
    {
        public Asset(string Name)
        {
            this.Name = Name;
        }

        public bool Exists() => System.IO.File.Exists(FilePath);
        public System.IO.Stream Open() => System.IO.File.OpenRead(FilePath);
        public override string ToString() => Name;

        private readonly string Name;
        private string FilePath => System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", Name);
    }
}
