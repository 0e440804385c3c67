/*
 * Pairs a module's file name and its map file name with the start and end addresses held by the
 * MemoryInterval base class.
 */
namespace memorytracker
{
    public sealed class ModuleSymbolInfo : MemoryInterval
    {
        private readonly string filename;
        private readonly string mapFilename;

        public ModuleSymbolInfo(string filename, string mapFilename, ulong startAddress, ulong endAddress)
            : base(startAddress, endAddress)
        {
            this.filename = filename;
            this.mapFilename = mapFilename;
        }

        public string Filename
        {
            get { return this.filename; }
        }

        public string MapFilename
        {
            get { return this.mapFilename; }
        }
    }
}
