namespace WeldaVio.PDFReader.Stamping
{
    /// <summary>
    /// A text stamp placed on a page: its text, page, rectangle in page points, font and colour
    /// (a named colour). IsDeprecated marks a stamp kept from an older format.
    /// </summary>
    public class Stamp
    {
        public string Text { get; set; }
        public int Page { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public string Font { get; set; }
        public double FontSize { get; set; }
        public string Color { get; set; }
        public bool IsDeprecated { get; set; }
    }
}
