/*
 * Draws a module as a filling shape, with an optional label over it. The label exists only when
 * the transit context has a Language, which ProjectDrawingCtx sets for specification pages.
 * Elements yields the label after the shape, so it is added above it on the canvas. Update draws
 * the base outline first, then gives the label the shape's visibility and the module's screen
 * rectangle.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CS.BusinessLayer.Localization;
using CS.BusinessLayer.Model;

namespace CS.UILayer
{
    /// <summary>
    /// A module: its colour tells cap, sealing or a cable out of the module's range; a sealed cable
    /// shows as a ring of its diameter. On specification pages the module carries its short name.
    /// </summary>
    public class ModuleDrawingCtx : FillingEntityDrawingCtx
    {
        private readonly Viewbox _label;

        public ModuleDrawingCtx(TransitDrawingCtx transitCtx, Module module) : base(transitCtx, module)
        {
            // Without a language no label is made, so Elements and Update skip it.
            if (transitCtx.Language != null)
                _label = new Viewbox { Child = new TextBlock(), IsHitTestVisible = false, Stretch = Stretch.Uniform };
        }

        private Module module { get { return (Module)Entity; } }

        internal override IEnumerable<UIElement> Elements
        {
            get
            {
                yield return Shape;
                if (_label != null)
                    yield return _label;
            }
        }

        internal override void Update()
        {
            base.Update();
            if (_label == null)
                return;
            // Copied before the IsPlaced check, so an unplaced module hides its label as well.
            _label.Visibility = Shape.Visibility;
            if (!module.IsPlaced)
                return;
            var rect = _transitCtx.GetEntityRect(module);
            Canvas.SetLeft(_label, rect.X);
            Canvas.SetTop(_label, rect.Y);
            // Sizing the Viewbox to the module's rectangle lets its Uniform stretch scale the name
            // to fit.
            _label.Width = rect.Width;
            _label.Height = rect.Height;
            ((TextBlock)_label.Child).Text = module.Template.GetString(_transitCtx.Language, StringType.ShortSpecName, (int)module.Type);
        }

        protected override Brush Fill
        {
            get
            {
                // An invalid sealing takes precedence over the cap and cable colours.
                if (!module.IsSealingValid)
                    return Brushes.OrangeRed;
                return module.IsCap ? Brushes.Silver : Brushes.PaleGreen;
            }
        }

        protected override void AddDetails(GeometryGroup geometry)
        {
            if (!module.IsWithCable)
                return;
            // Halving the scaled diameter gives the ring's radius: 20 mm at zoom 2 gives 20. The
            // base fills even-odd, so the circle shows as an opening.
            double radius = _transitCtx.ToScreen(module.Cable.Diameter) / 2;
            geometry.Children.Add(new EllipseGeometry(_transitCtx.ToScreen(module.Center), radius, radius));
        }
    }
}
