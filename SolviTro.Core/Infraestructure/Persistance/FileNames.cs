using System.IO;

namespace SolviTro.Core.Infraestructure.Persistance
{
    /// <summary>
    /// The data and index files of one record collection, named from a common prefix.
    /// </summary>
    internal class FileNames
    {
        internal readonly string dataFileName;
        internal readonly string indexFileName;

        internal FileNames(string fileNamePrefix)
        {
            this.dataFileName = fileNamePrefix + ".dat";
            this.indexFileName = fileNamePrefix + ".idx";
        }

        internal void Delete()
        {
            File.Delete(this.dataFileName);
            File.Delete(this.indexFileName);
        }
    }
}
