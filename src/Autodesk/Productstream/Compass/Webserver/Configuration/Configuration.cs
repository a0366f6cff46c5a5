using System;
using System.IO;
using System.Xml;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.UI.WebControls;
using System.Web;
using Autodesk.Productstream.Compass.Webserver.UI.Pages;
using System.Web.UI.WebControls;

namespace Autodesk.Productstream.Compass.Webserver.Configuration
{
    /// <summary>
    /// Loads, holds and serves xml configuration files that contain configuration
    /// parameters for the Compass WebServer.
    /// </summary>
    /// <remarks>
    /// This class can be used to load, edit and save configuration files, which
    /// are stored as XML files. Data in configuration files will be read-only-cached
    /// to save loading times.
    /// </remarks>
    public class Configuration
    {
        /// <summary>
        /// Initializes a new instance of the Configuration class.
        /// </summary>
        /// <remarks>
        /// The constructor initializes the <c>XMlDocument</c> and loads the document from the specified
        /// filepath when it is created. If the document is not a valid XML documant and <c>XmlException</c>
        /// is thrown.
        /// </remarks>
        /// <param name="filePath">the full path and filename of the configuration file</param>
        /// <exception cref="XmlException">the document is not a valid XML configuration</exception>
        public Configuration(String filePath)
        {
            this.filePath = filePath;
            fileWatcher = new FileSystemWatcher(Path.GetDirectoryName(filePath), Path.GetFileName(filePath));

            fileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.CreationTime;
            // Add event handlers.
            fileWatcher.Changed += new FileSystemEventHandler(configFileChanged);
            fileWatcher.Renamed += new RenamedEventHandler(configFileRenamed);
            fileWatcher.Deleted += new FileSystemEventHandler(configFileDeleted);
            fileWatcher.EnableRaisingEvents = true;
        }

        protected System.IO.FileSystemWatcher fileWatcher;
        protected string filePath;

        // the document
        protected System.Xml.XmlDocument _document;

        /// <summary>
        /// Get or creates an XML representation of the configuration file
        /// </summary>
        protected XmlDocument ConfigurationDocument
        {
            get
            {
                if (_document == null && File.Exists(filePath))
                {
                    // Kept only once loaded, so a file that does not load is read again next time.
                    System.Xml.XmlDocument document = new System.Xml.XmlDocument();
                    document.Load(filePath);
                    _document = document;
                }
                return _document;
            }
            set
            {
                _document = value;
            }
        }

        private void configFileChanged(object sender, System.IO.FileSystemEventArgs e)
        {
            _document = null;
        }

        private void configFileDeleted(object sender, System.IO.FileSystemEventArgs e)
        {
            _document = null;
        }

        private void configFileRenamed(object sender, System.IO.RenamedEventArgs e)
        {
            filePath = e.FullPath;
            fileWatcher.Filter = e.Name;
            _document = null;
        }
    }
}
