using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CableSystem.Entity
{
    /// <summary>
    /// One exported page: the elements moved from a preview container, inside the margin, and the
    /// footer template in the bottom margin showing the page number.
    /// </summary>
    public class ReportPage : Grid
    {
        private readonly StackPanel _body = new StackPanel();

        public ReportPage(Size size, Thickness margin, object dataContext, DataTemplate footerTemplate, int number)
        {
            Width = size.Width;
            Height = size.Height;
            Background = Brushes.White;
            // The moved elements keep their bindings to the container's context.
            DataContext = dataContext;
            _body.Margin = margin;
            Children.Add(_body);
            if (footerTemplate != null)
            {
                Children.Add(new ContentPresenter
                {
                    Content = number,
                    ContentTemplate = footerTemplate,
                    VerticalAlignment = VerticalAlignment.Bottom,
                    Height = margin.Bottom
                });
            }
        }

        public void Add(FrameworkElement element)
        {
            _body.Children.Add(element);
        }

        /// <summary>
        /// Frees the elements so that they can go back into their container.
        /// </summary>
        public void ClearChildren()
        {
            _body.Children.Clear();
        }

        public void Layout()
        {
            var size = new Size(Width, Height);
            Measure(size);
            Arrange(new Rect(size));
            UpdateLayout();
        }
    }
}
