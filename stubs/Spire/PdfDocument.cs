// Stand-in for Spire.PDF's PdfDocument (Spire.Pdf), a commercial package that no registry serves. The window
// uses it only to turn a PDF into XPS for printing. Nothing in the framework converts PDF to XPS, so
// SaveToFile refuses (NotSupportedException); the window's print code then opens the PDF for printing
// instead, as it does whenever printing fails.
using System;
using System.IO;

namespace Spire.Pdf
{
    public enum FileFormat
    {
        XPS,
    }

    public class PdfDocument
    {
        private string m_path;

        public void LoadFromFile(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("PDF not found", fileName);
            }
            m_path = fileName;
        }

        public void SaveToFile(string fileName, FileFormat fileFormat)
        {
            throw new NotSupportedException("Converting " + m_path + " to " + fileFormat + " is not available in this build.");
        }

        public void Close()
        {
            m_path = null;
        }
    }
}
