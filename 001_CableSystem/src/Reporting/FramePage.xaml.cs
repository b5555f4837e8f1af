/*
 * Fills the specification page for one transit. SetData sets a drawing context for the transit as
 * the page's data context, then appends items to reportContainer in a fixed order: a flange-hole
 * note, the wall opening size (or the assembly hole size for auto-mount frames), the assembly and
 * mating frame lines, the numbered extra items, the total weight and a cut-flange warning. Fixed
 * texts come from the Specification resources, under ids localized for the language given at
 * construction. The container takes the control's Width, so Width should be set before SetData, as
 * PreviewWindow does. Helpers also build a two-column row grid with fixed-width text blocks.
 */
using CS.BusinessLayer.Model;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.ParamTables;
using CS.Engine;
using CS.UILayer;

namespace CableSystem.Reporting
{
    /// <summary>
    /// Логика взаимодействия для FramePage.xaml
    /// </summary>
    public partial class FramePage : UserControl
    {
        /// <summary>
        /// Picks the localized resource id for every fixed text on the page.
        /// </summary>
        private Language _language;

        /// <summary>
        /// Object set as DataContext in SetData; it wraps the transit's drawing context in a single
        /// property.
        /// </summary>
        private class FramePageContext
        {
            public TransitDrawingCtx TransitCtx { get; set; }
        }
        /// <summary>
        /// Only stores the language; the page stays empty until SetData is called.
        /// </summary>
        public FramePage(Language language)
        {
            InitializeComponent();
            _language = language;
        }

        /// <summary>
        /// info supplies the numbered extra-equipment lines, and totalWeight supplies the weight
        /// line, which is skipped when it is zero or less. The drawing context is taken from
        /// MainContext.Instance.ProjectDrawingCtx, so that shared context has to be set up first.
        /// </summary>
        public void SetData(Transit transit, IList<string> info, decimal totalWeight)
        {
            this.DataContext = new FramePageContext
            {
                TransitCtx = MainContext.Instance.ProjectDrawingCtx.GetTransitSpecCtx(transit, _language)
            };

            // задаем ширину для построения рамы
            reportContainer.Width = this.Width;

            // The opening sizes are floored when printed; for example, 600.7 by 400.2 prints as
            // 600 and 400.
            var marginX = transit.ApertureSizeX;
            var marginY = transit.ApertureSizeY;
            if (transit.IsFlangeHoles)
            {
                // Если проем стены имеет отверстия под якоря
                var lblFlangeHoles = new Label
                {
                    FontSize = 13,
                    Content = string.Format(Properties.Specification.ResourceManager.GetString(_language.GetLocalizedResId("FRAME_FLANGE_HOLES")), transit.Template.HolesDiameter)
                };
                reportContainer.Children.Add(lblFlangeHoles);
            }

            // Размер проема в стене
            var fullSchemeName = transit.GetFullSchemeName(_language);
            var lblHoleSize = new Label
            {
                FontSize = 13,
                Content = string.Format(Properties.Specification.ResourceManager.GetString(_language.GetLocalizedResId("TABLE_WHOLE_SIZE")), fullSchemeName, Math.Floor(marginX), Math.Floor(marginY))
            };
            // При креплении к НВУ отверстия в стене выполняютя под заднюю рамку сборки, поэтому высота отверстия в стене = высота рамы за вычетом отступов при креплении
            if (transit.Template.Type == FrameTemplate.TypeFrame.AutoMount)
            {
                // Worked example: a frame height of 500 with MarginMount 20 gives 460. This label
                // replaces the width-by-height text with the scheme name and this one size.
                var marginH = transit.Height - 2 * transit.Template.MarginMount;
                lblHoleSize.Content = string.Format(Properties.Specification.ResourceManager.GetString(_language.GetLocalizedResId("ASSEMBLY_HOLE_DIAMETER_FORMAT")), fullSchemeName, Math.Floor(marginH));
            }

            reportContainer.Children.Add(lblHoleSize);

            // Комплектация проходного узла
            if (transit.Assembly != null)
            {

                // The first-side text and the whole-assembly text both come from the assembly's
                // own localized strings.
                var lblAssemblyFirstSide = new Label
                {
                    FontSize = 13,
                    Content = string.Format(Properties.Specification.ResourceManager.GetString(_language.GetLocalizedResId("TABLE_ASSEMBLY_INFO")), transit.Assembly.FirstSide.GetString(_language), transit.Assembly.GetString(_language))
                };
                reportContainer.Children.Add(lblAssemblyFirstSide);

                // Размер ответной рамы
                if (transit.Assembly.SecondSide.IsRVO)
                {
                    // Added only when the second side is RVO; it uses the RVO aperture, floored
                    // like the main opening.
                    var lblRvoSize = new Label
                    {
                        FontSize = 13,
                        Content = string.Format(Properties.Specification.ResourceManager.GetString(_language.GetLocalizedResId("MOUNT_OPENING_SIZE")), transit.GetRVOName(false, _language), Math.Floor(transit.ApertureRVOSizeX), Math.Floor(transit.ApertureRVOSizeY))
                    };
                    reportContainer.Children.Add(lblRvoSize);
                }
            }

            // Массив доп. комплектации
            int i = 1;
            // The items are numbered from 1, so two entries give "1. …" and "2. …". An empty list
            // adds no labels.
            for (int k = 0; k < info.Count; k++)
            {
                string content = string.Format("{0}. {1}", i, info[k]);

                var lblInfo = new Label
                {
                    FontSize = 13,
                    Content = content
                };
                reportContainer.Children.Add(lblInfo);

                i++;
            }

            // Вывод суммарного веса рамы
            if (totalWeight > 0.0m)
            {
                // The weight is formatted by Utils.ToStrPrecise and shown semi-bold and centred,
                // with a 20-unit top margin separating it from the item list.
                var tblTotalWeight = new TextBlock
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    FontWeight = FontWeight.FromOpenTypeWeight(600),
                    Margin = new Thickness(0, 20, 0, 0),
                    TextWrapping = TextWrapping.WrapWithOverflow,
                    Text = string.Format(Properties.Specification.ResourceManager.GetString(_language.GetLocalizedResId("TOTAL_WEIGHT_FORMAT")), Utils.ToStrPrecise(totalWeight))
                };
                reportContainer.Children.Add(tblTotalWeight);
            }

            // если окантовка обрезанная, то показать об этом
            if(transit.IsCustomFlange)
            {
                // Red, centred, semi-bold text placed after the weight line, with no format
                // arguments.
                var tblWarning = new TextBlock
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    FontWeight = FontWeight.FromOpenTypeWeight(600),
                    TextWrapping = TextWrapping.WrapWithOverflow,
                    Foreground = System.Windows.Media.Brushes.Red,
                    Text = (Properties.Specification.ResourceManager.GetString(_language.GetLocalizedResId("FLANGE_WARNING"))) 
                };
                reportContainer.Children.Add(tblWarning);
            }
        }

        /// <summary>
        /// Returns a wrapping text block, 350 wide, placed in row 0, column 0 of a grid from
        /// createRowGrid.
        /// </summary>
        private TextBlock createLeftText(string content)
        {
            var textBlock = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                TextWrapping = TextWrapping.WrapWithOverflow,
                FontSize = 13,
                Width = 350,
                MaxWidth = 350,
                Text = content
            };

            Grid.SetRow(textBlock, 0);
            Grid.SetColumn(textBlock, 0);
            return textBlock;
        }

        /// <summary>
        /// Same as createLeftText, but placed in column 1.
        /// </summary>
        private TextBlock createRightText(string content)
        {
            var textBlock = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                TextWrapping = TextWrapping.WrapWithOverflow,
                FontSize = 13,
                Width = 350,
                MaxWidth = 350,
                Text = content
            };

            Grid.SetRow(textBlock, 0);
            Grid.SetColumn(textBlock, 1);
            return textBlock;
        }

        /// <summary>
        /// Builds a one-row grid. The first column is half the page width less 25 and the second is
        /// half the width; a width of 816 gives 383 and 408.
        /// </summary>
        private Grid createRowGrid()
        {
            var grid = new Grid()
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition
                    {
                        Width = new GridLength(this.Width / 2 - 25)
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(this.Width / 2)
                    }
                },
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        // Auto height lets the row grow to the tallest wrapped text block in it.
                        Height = new GridLength(0, GridUnitType.Auto)
                    }
                }
            };

            return grid;
        }
    }
}
