/*
 * Covers its content with a translucent white layer and centred "Please wait..." text while
 * IsAdornerVisible is true, by adding a private adorner to the control's adorner layer. Both the
 * property change callback and the Loaded event call UpdateAdorner. _adorner records whether the
 * overlay is in the layer now, so repeated calls neither add it twice nor remove it twice.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace VallaZa.Wpf.Common.Controls
{
    /// <summary>
    /// Shows its content, and while IsAdornerVisible is true lays a busy overlay over it that
    /// also keeps the content from being clicked.
    /// </summary>
    public class AdornedControl : ContentControl
    {
        public static readonly DependencyProperty IsAdornerVisibleProperty = DependencyProperty.Register(
            "IsAdornerVisible", typeof(bool), typeof(AdornedControl),
            new FrameworkPropertyMetadata(false, (d, e) => ((AdornedControl)d).UpdateAdorner()));

        private BusyAdorner _adorner;

        public AdornedControl()
        {
            // The adorner layer exists only once the control is in a loaded window.
            Loaded += (s, e) => UpdateAdorner();
        }

        public bool IsAdornerVisible
        {
            get { return (bool)GetValue(IsAdornerVisibleProperty); }
            set { SetValue(IsAdornerVisibleProperty, value); }
        }

        private void UpdateAdorner()
        {
            var layer = AdornerLayer.GetAdornerLayer(this);
            // Before the control is loaded there may be no layer; a value set then is applied
            // later by the Loaded handler.
            if (layer == null)
            {
                return;
            }
            if (IsAdornerVisible && _adorner == null)
            {
                _adorner = new BusyAdorner(this);
                layer.Add(_adorner);
            }
            else if (!IsAdornerVisible && _adorner != null)
            {
                layer.Remove(_adorner);
                _adorner = null;
            }
        }

        private class BusyAdorner : Adorner
        {
            public BusyAdorner(UIElement adornedElement)
                : base(adornedElement)
            {
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                var size = AdornedElement.RenderSize;
                // Alpha 160 of 255 makes the white roughly 63% opaque, so the content still shows
                // faintly; the rectangle spans the element's whole render size from its top left
                // corner.
                drawingContext.DrawRectangle(new SolidColorBrush(Color.FromArgb(160, 255, 255, 255)), null, new Rect(size));
                var text = new FormattedText("Please wait...", System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                    new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal), 14, Brushes.Black,
                    VisualTreeHelper.GetDpi(this).PixelsPerDip);
                // Centring: an element 200 wide with text 80 wide puts the text at x = (200 - 80)
                // / 2 = 60.
                drawingContext.DrawText(text, new Point((size.Width - text.Width) / 2, (size.Height - text.Height) / 2));
            }
        }
    }
}
