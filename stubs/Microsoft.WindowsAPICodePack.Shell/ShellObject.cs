// Stands in for Microsoft.WindowsAPICodePack.Shell.ShellObject of the Windows API Code Pack: an
// item of the shell namespace (here a file path) and its properties.
using System;
using System.IO;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellObject : IDisposable
    {
        private ShellProperties m_refProperties;

        protected ShellObject(string parsingName)
        {
            ParsingName = parsingName;
        }

        public string ParsingName { get; private set; }

        public ShellProperties Properties
        {
            get
            {
                if (m_refProperties == null)
                {
                    m_refProperties = new ShellProperties(ParsingName);
                }
                return m_refProperties;
            }
        }

        /// <summary>
        /// The shell item for a file path; throws when nothing exists there.
        /// </summary>
        public static ShellObject FromParsingName(string parsingName)
        {
            if (!File.Exists(parsingName) && !Directory.Exists(parsingName))
            {
                throw new FileNotFoundException("No shell item at '" + parsingName + "'.", parsingName);
            }
            return new ShellObject(parsingName);
        }

        public void Dispose()
        {
        }
    }
}
