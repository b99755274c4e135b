using System.Xml.Linq;

namespace Obroria.Common.Config
{
    /// <summary>
    /// Settings read from a file; the derived class loads the file and looks settings up by name.
    /// </summary>
    public abstract class ConfigBase
    {
        /// <summary>
        /// Stores the file name and loads the file.
        /// </summary>
        protected ConfigBase(string fileName)
        {
            FileName = fileName;
            Load();
        }

        protected string FileName { get; private set; }

        protected abstract void Load();

        protected abstract XElement this[string name] { get; }
    }
}
