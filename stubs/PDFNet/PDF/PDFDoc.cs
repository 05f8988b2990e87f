// Stands in for pdftron.PDF.PDFDoc of the pdftron PDFNet SDK: opens a PDF from a file or from
// memory and gives its pages. The stand-in reads the objects of the file, and those packed in
// Flate-compressed object streams, and walks the page tree (Catalog, Pages, Kids); when the tree
// can't be walked, it takes the page objects in file order.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;

namespace pdftron.PDF
{
    public class PDFDoc : IDisposable
    {
        // US Letter, the size of a page that gives none
        private const double c_dDefaultWidth = 612;
        private const double c_dDefaultHeight = 792;

        private static readonly Regex s_refObjectRegex = new Regex(@"(\d+)\s+(\d+)\s+obj\b(.*?)\bendobj", RegexOptions.Singleline);
        private static readonly Regex s_refReferenceRegex = new Regex(@"(\d+)\s+\d+\s+R\b");
        private static readonly Regex s_refMediaBoxRegex = new Regex(@"/MediaBox\s*\[\s*([-+.\d]+)\s+([-+.\d]+)\s+([-+.\d]+)\s+([-+.\d]+)\s*\]");
        private static readonly Regex s_refPageTypeRegex = new Regex(@"/Type\s*/Page(?![A-Za-z])");
        private static readonly Regex s_refPagesTypeRegex = new Regex(@"/Type\s*/Pages(?![A-Za-z])");

        private readonly List<Page> m_lstPages = new List<Page>();
        private Dictionary<int, string> m_mapObjects;

        /// <summary>
        /// A new document with no pages.
        /// </summary>
        public PDFDoc()
        {
            m_mapObjects = new Dictionary<int, string>();
        }

        public PDFDoc(string strFilePath)
            : this(File.ReadAllBytes(strFilePath))
        {
        }

        public PDFDoc(byte[] arrBuffer, int nBufferSize)
            : this(Truncate(arrBuffer, nBufferSize))
        {
        }

        // Latin-1 keeps one char per byte, so the PDF syntax reads as text
        private static readonly Encoding s_refLatin1 = Encoding.GetEncoding(28591);

        /// <summary>
        /// Objects are found by scanning the text for obj and endobj, not through the
        /// cross-reference table as in the SDK. So a later object with the same number replaces an
        /// earlier one, including one unpacked from an object stream. A file without the %PDF-
        /// header throws InvalidDataException, where the SDK throws its PDFNetException.
        /// </summary>
        private PDFDoc(byte[] arrContent)
        {
            string strContent = s_refLatin1.GetString(arrContent);
            if (!strContent.StartsWith("%PDF-"))
                throw new InvalidDataException("Not a PDF document");

            m_mapObjects = new Dictionary<int, string>();
            foreach (Match refMatch in s_refObjectRegex.Matches(strContent))
                m_mapObjects[int.Parse(refMatch.Groups[1].Value)] = refMatch.Groups[3].Value;
            foreach (string strObject in new List<string>(m_mapObjects.Values))
            {
                if (Regex.IsMatch(strObject, @"/Type\s*/ObjStm(?![A-Za-z])") && strObject.Contains("/FlateDecode"))
                    ReadObjectStream(strObject);
            }

            int nRoot = FindRootPages();
            if (nRoot >= 0)
                AddPages(nRoot, null, new HashSet<int>());

            if (m_lstPages.Count == 0)
            {
                foreach (string strObject in m_mapObjects.Values)
                {
                    if (s_refPageTypeRegex.IsMatch(strObject))
                        m_lstPages.Add(CreatePage(strObject, null));
                }
            }
        }

        /// <summary>
        /// Always true, and nothing is decrypted; the SDK returns false for an encrypted document
        /// that needs a password it was not given.
        /// </summary>
        public bool InitSecurityHandler()
        {
            return true;
        }

        public int GetPageCount()
        {
            return m_lstPages.Count;
        }

        /// <summary>
        /// Page numbers start at 1.
        /// </summary>
        public Page GetPage(int nPageNumber)
        {
            if (nPageNumber < 1 || nPageNumber > m_lstPages.Count)
                return null;
            return m_lstPages[nPageNumber - 1];
        }

        /// <summary>
        /// Writes the document as a PDF file whose pages are blank pages of the document's page
        /// sizes (the stand-in keeps no page content). The save options change nothing here.
        /// </summary>
        public void Save(string strFilePath, pdftron.SDF.SDFDoc.SaveOptions eOptions)
        {
            List<string> lstObjects = new List<string>();
            StringBuilder refKids = new StringBuilder();
            lstObjects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            lstObjects.Add(null);
            foreach (Page refPage in m_lstPages)
            {
                refKids.Append(lstObjects.Count + 1).Append(" 0 R ");
                lstObjects.Add(string.Format(CultureInfo.InvariantCulture, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0} {1}] >>", refPage.GetPageWidth(), refPage.GetPageHeight()));
            }
            lstObjects[1] = "<< /Type /Pages /Kids [" + refKids.ToString().TrimEnd() + "] /Count " + m_lstPages.Count + " >>";

            StringBuilder refOutput = new StringBuilder("%PDF-1.4\n");
            List<int> lstOffsets = new List<int>();
            for (int i = 0; i < lstObjects.Count; i++)
            {
                lstOffsets.Add(refOutput.Length);
                refOutput.Append(i + 1).Append(" 0 obj\n").Append(lstObjects[i]).Append("\nendobj\n");
            }
            int nXref = refOutput.Length;
            refOutput.Append("xref\n0 ").Append(lstObjects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int nOffset in lstOffsets)
                refOutput.Append(nOffset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            refOutput.Append("trailer\n<< /Size ").Append(lstObjects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(nXref).Append("\n%%EOF\n");
            File.WriteAllBytes(strFilePath, s_refLatin1.GetBytes(refOutput.ToString()));
        }

        internal void AppendPages(PDFDoc refSource)
        {
            m_lstPages.AddRange(refSource.m_lstPages);
        }

        public void Close()
        {
            m_lstPages.Clear();
            m_mapObjects = null;
        }

        public void Dispose()
        {
            Close();
        }

        private static byte[] Truncate(byte[] arrBuffer, int nBufferSize)
        {
            byte[] arrContent = new byte[nBufferSize];
            Array.Copy(arrBuffer, arrContent, nBufferSize);
            return arrContent;
        }

        // An object stream: "/N" pairs of object number and offset (from "/First"), then the objects
        private void ReadObjectStream(string strObject)
        {
            // The stream data is taken between the stream and endstream keywords, not by the
            // stream's /Length as in the SDK.
            Match refData = Regex.Match(strObject, @"stream\r?\n(.*)endstream", RegexOptions.Singleline);
            Match refCount = Regex.Match(strObject, @"/N\s+(\d+)");
            Match refFirst = Regex.Match(strObject, @"/First\s+(\d+)");
            if (!refData.Success || !refCount.Success || !refFirst.Success)
                return;

            byte[] arrData = s_refLatin1.GetBytes(refData.Groups[1].Value);
            string strContent;
            // The data is a zlib stream: its 2 header bytes come before the deflate data
            using (DeflateStream refDeflate = new DeflateStream(new MemoryStream(arrData, 2, arrData.Length - 2), CompressionMode.Decompress))
            using (MemoryStream refOutput = new MemoryStream())
            {
                refDeflate.CopyTo(refOutput);
                strContent = s_refLatin1.GetString(refOutput.ToArray());
            }

            int nFirst = int.Parse(refFirst.Groups[1].Value);
            int nCount = int.Parse(refCount.Groups[1].Value);
            string[] arrHeader = strContent.Substring(0, nFirst).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < nCount && 2 * i + 1 < arrHeader.Length; i++)
            {
                int nStart = nFirst + int.Parse(arrHeader[2 * i + 1]);
                int nEnd = 2 * i + 3 < arrHeader.Length ? nFirst + int.Parse(arrHeader[2 * i + 3]) : strContent.Length;
                m_mapObjects[int.Parse(arrHeader[2 * i])] = strContent.Substring(nStart, nEnd - nStart);
            }
        }

        // The number of the Pages node that the catalog points to
        private int FindRootPages()
        {
            foreach (string strObject in m_mapObjects.Values)
            {
                if (Regex.IsMatch(strObject, @"/Type\s*/Catalog(?![A-Za-z])"))
                {
                    Match refPages = Regex.Match(strObject, @"/Pages\s+(\d+)\s+\d+\s+R\b");
                    if (refPages.Success)
                        return int.Parse(refPages.Groups[1].Value);
                }
            }
            return -1;
        }

        // Pages nodes hand their MediaBox down to the pages below them
        private void AddPages(int nNode, string strInheritedMediaBox, HashSet<int> setVisited)
        {
            string strNode;
            if (!m_mapObjects.TryGetValue(nNode, out strNode) || !setVisited.Add(nNode))
                return;

            if (s_refPagesTypeRegex.IsMatch(strNode))
            {
                Match refOwnBox = s_refMediaBoxRegex.Match(strNode);
                string strMediaBox = refOwnBox.Success ? refOwnBox.Value : strInheritedMediaBox;

                Match refKids = Regex.Match(strNode, @"/Kids\s*\[(.*?)\]", RegexOptions.Singleline);
                if (refKids.Success)
                {
                    foreach (Match refKid in s_refReferenceRegex.Matches(refKids.Groups[1].Value))
                        AddPages(int.Parse(refKid.Groups[1].Value), strMediaBox, setVisited);
                }
            }
            else if (s_refPageTypeRegex.IsMatch(strNode))
            {
                m_lstPages.Add(CreatePage(strNode, strInheritedMediaBox));
            }
        }

        /// <summary>
        /// Only the MediaBox gives the size and a /CropBox is never read, though the SDK's
        /// GetPageWidth and GetPageHeight measure the crop box by default.
        /// </summary>
        private static Page CreatePage(string strPage, string strInheritedMediaBox)
        {
            Match refBox = s_refMediaBoxRegex.Match(strPage);
            if (!refBox.Success && strInheritedMediaBox != null)
                refBox = s_refMediaBoxRegex.Match(strInheritedMediaBox);
            if (!refBox.Success)
                return new Page(c_dDefaultWidth, c_dDefaultHeight);

            double dX0 = double.Parse(refBox.Groups[1].Value, CultureInfo.InvariantCulture);
            double dY0 = double.Parse(refBox.Groups[2].Value, CultureInfo.InvariantCulture);
            double dX1 = double.Parse(refBox.Groups[3].Value, CultureInfo.InvariantCulture);
            double dY1 = double.Parse(refBox.Groups[4].Value, CultureInfo.InvariantCulture);
            return new Page(Math.Abs(dX1 - dX0), Math.Abs(dY1 - dY0));
        }
    }
}
