using QuestPDF.Infrastructure;

namespace TalvoDor.SmartGlyc.Database
{
    /// <summary>
    /// The export's document: takes its pages through Container and gives the PDF its title.
    /// </summary>
    public class ProtectedPdfDocument : IDocument
    {
        private Action<IDocumentContainer> _Pages = _ => { };

        public ProtectedPdfDocument(string title)
        {
            Title = title;
        }

        public string? Title { get; }

        public void Container(Action<IDocumentContainer> pages)
        {
            _Pages = pages;
        }

        public void Compose(IDocumentContainer container)
        {
            _Pages(container);
        }
    }
}
