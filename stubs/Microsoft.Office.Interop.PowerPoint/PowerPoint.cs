// Stands in for the Office PowerPoint interop (Microsoft.Office.Interop.PowerPoint): the COM
// interfaces of the PowerPoint application that the importer drives. PowerPoint is a host program
// that is not on this machine; these only describe it, the importer gets them from COM.
using System.Collections;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public interface Application
    {
        Presentations Presentations { get; }

        void Quit();
    }

    public interface Presentations
    {
        Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow);

        Presentation Open2007(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow, MsoTriState OpenAndRepair);
    }

    public interface Presentation
    {
        Slides Slides { get; }

        Master SlideMaster { get; }

        void Close();
    }

    public interface Master
    {
        float Width { get; }

        float Height { get; }
    }

    public interface Slides : IEnumerable
    {
        int Count { get; }
    }

    public interface Slide
    {
        int SlideNumber { get; }

        Shapes Shapes { get; }

        void Export(string FileName, string FilterName, int ScaleWidth, int ScaleHeight);
    }

    public interface Shapes
    {
        MsoTriState HasTitle { get; }

        Shape Title { get; }
    }

    public interface Shape
    {
        TextFrame TextFrame { get; }
    }

    public interface TextFrame
    {
        TextRange TextRange { get; }
    }

    public interface TextRange
    {
        string Text { get; }
    }
}
