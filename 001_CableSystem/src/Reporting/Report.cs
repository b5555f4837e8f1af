using CableSystem.Reporting;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;

namespace CableSystem.Entity
{
    public enum ReportOrientation
    {
        Portrait,
        Landscape
    }

    /// <summary>
    /// Splits the preview containers into pages and writes them as PDF or XPS.
    /// </summary>
    public static class Report
    {
        /// <summary>
        /// Number of the next page; the footer of each new page shows it.
        /// </summary>
        public static int pageNumber = 1;
        /// <summary>
        /// Left, top, right and bottom (footer) margins of a page.
        /// </summary>
        public static Thickness defaultMargin = new Thickness(25, 25, 0, 55);
        /// <summary>
        /// PDF pages are rendered at twice the screen resolution.
        /// </summary>
        private const double PDF_SCALE = 2.0;

        /// <summary>
        /// A page whose content area, inside the margin, is as wide as the container; its height
        /// follows the ISO paper ratio (1 : sqrt 2) in the given orientation.
        /// </summary>
        public static Size GetReportSize(FrameworkElement container, Thickness margin, ReportOrientation orientation)
        {
            double width = container.ActualWidth + margin.Left + margin.Right;
            return new Size(width, orientation == ReportOrientation.Portrait ? width * Math.Sqrt(2) : width / Math.Sqrt(2));
        }

        /// <summary>
        /// Moves the container's children onto pages of reportSize, in order, starting a new page
        /// when the next child doesn't fit above the bottom margin. Throws before moving anything
        /// when a child is higher than a page's content area.
        /// </summary>
        public static ExportElement GetPagesForContainer(StackPanel container, object dataContext, Size reportSize,
            Thickness margin, ReportOrientation orientation, DataTemplate footerTemplate = null)
        {
            var pageSize = (orientation == ReportOrientation.Landscape) == (reportSize.Width > reportSize.Height)
                ? reportSize : new Size(reportSize.Height, reportSize.Width);
            var contentSize = new Size(pageSize.Width - margin.Left - margin.Right, pageSize.Height - margin.Top - margin.Bottom);

            var elements = container.Children.OfType<FrameworkElement>().ToList();
            var heights = new List<double>();
            foreach (var element in elements)
            {
                element.Measure(new Size(contentSize.Width, double.PositiveInfinity));
                if (element.DesiredSize.Height > contentSize.Height)
                {
                    throw new LimitPdfPageException(string.Format("Элемент высотой {0:F0} не помещается на страницу (высота {1:F0})",
                        element.DesiredSize.Height, contentSize.Height));
                }
                heights.Add(element.DesiredSize.Height);
            }
            container.Children.Clear();

            var result = new ExportElement { reportContainer = container, reportElements = elements, reportPages = new List<ReportPage>() };
            ReportPage page = null;
            double used = 0;
            for (int i = 0; i < elements.Count; i++)
            {
                if (page == null || used + heights[i] > contentSize.Height)
                {
                    page = new ReportPage(pageSize, margin, dataContext, footerTemplate, pageNumber++);
                    result.reportPages.Add(page);
                    used = 0;
                }
                page.Add(elements[i]);
                used += heights[i];
            }
            result.reportPages.ForEach(p => p.Layout());
            return result;
        }

        /// <summary>
        /// A fixed document of the pages on sheets of pageSize; a larger page is scaled down to fit.
        /// </summary>
        public static FixedDocument GetDocument(IEnumerable<ReportPage> pages, Size pageSize)
        {
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = pageSize;
            foreach (var page in pages)
            {
                double scale = Math.Min(1, Math.Min(pageSize.Width / page.Width, pageSize.Height / page.Height));
                page.LayoutTransform = new ScaleTransform(scale, scale);
                var fixedPage = new FixedPage { Width = pageSize.Width, Height = pageSize.Height };
                fixedPage.Children.Add(page);
                fixedPage.Measure(pageSize);
                fixedPage.Arrange(new Rect(pageSize));
                fixedPage.UpdateLayout();
                document.Pages.Add(new PageContent { Child = fixedPage });
            }
            return document;
        }

        /// <summary>
        /// XPS: the pages as a fixed document through WPF. PDF: each page rendered to a PNG image
        /// drawn over a PDF page of the same size.
        /// </summary>
        public static void ExportPagesAsPdfXps(bool isPdf, string fileName, IList<ReportPage> pages, Size reportSize)
        {
            if (!isPdf)
            {
                using (var xps = new XpsDocument(fileName, FileAccess.ReadWrite))
                {
                    XpsDocument.CreateXpsDocumentWriter(xps).Write(GetDocument(pages, reportSize));
                }
                return;
            }

            using (var pdf = new PdfDocument())
            {
                foreach (var page in pages)
                {
                    var bitmap = new RenderTargetBitmap((int)Math.Ceiling(page.Width * PDF_SCALE), (int)Math.Ceiling(page.Height * PDF_SCALE),
                        96 * PDF_SCALE, 96 * PDF_SCALE, PixelFormats.Pbgra32);
                    bitmap.Render(page);
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    using (var stream = new MemoryStream())
                    {
                        encoder.Save(stream);
                        stream.Position = 0;
                        var pdfPage = pdf.AddPage();
                        pdfPage.Width = XUnit.FromPresentation(page.Width);
                        pdfPage.Height = XUnit.FromPresentation(page.Height);
                        using (var gfx = XGraphics.FromPdfPage(pdfPage))
                        using (var image = XImage.FromStream(stream))
                        {
                            gfx.DrawImage(image, 0, 0, gfx.PageSize.Width, gfx.PageSize.Height);
                        }
                    }
                }
                pdf.Save(fileName);
            }
        }
    }
}
