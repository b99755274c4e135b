using Obroria.Diagnostics;

namespace Obroria.ApplicationServices
{
    /// <summary>
    /// Provides base properties of an application model.
    /// </summary>
    public interface IApplicationModel
    {
        /// <summary>
        /// Gets a object that contains text file log operations.
        /// </summary>
        LogFileBase Log { get;  }

        /// <summary>
        /// Gets or sets the name of the application.
        /// </summary>
        string ApplicationName { get; set; }
       
    }
}
