/*
 * Keeps five text parts and five visibility flags in arrays indexed by the same constants, and
 * shows the visible, non-empty parts in one text block. SetValues replaces all parts at once and
 * each Show property toggles one flag. Both recompose the text straight away, so the order of
 * these calls does not matter.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// The panel under the image: image size, image type, pixel value under the mouse, ROIs and
    /// zoom, each shown while its flag is on.
    /// </summary>
    public class DisplayControlImageInformation : Border
    {
        /// <summary>
        /// Indices into both _parts and _shown, which also set the order the parts appear in.
        /// </summary>
        const int ImageSize = 0, ImageType = 1, PixelValue = 2, ROIInfo = 3, ZoomValue = 4;

        readonly TextBlock _text = new TextBlock { Margin = new Thickness(4, 2, 4, 2) };
        readonly string[] _parts = new string[5];
        readonly bool[] _shown = { true, true, true, true, true };

        public DisplayControlImageInformation()
        {
            Child = _text;
        }

        /// <summary>
        /// The text as last composed.
        /// </summary>
        public string InfoText { get { return _text.Text; } }

        public bool ShowImageSize { get { return _shown[ImageSize]; } set { Show(ImageSize, value); } }
        public bool ShowImageType { get { return _shown[ImageType]; } set { Show(ImageType, value); } }
        public bool ShowPixelValue { get { return _shown[PixelValue]; } set { Show(PixelValue, value); } }
        public bool ShowROIInfo { get { return _shown[ROIInfo]; } set { Show(ROIInfo, value); } }
        public bool ShowZoomValue { get { return _shown[ZoomValue]; } set { Show(ZoomValue, value); } }

        void Show(int part, bool shown)
        {
            _shown[part] = shown;
            Compose();
        }

        internal void SetValues(string imageSize, string imageType, string pixelValue, string roiInfo, string zoomValue)
        {
            _parts[ImageSize] = imageSize;
            _parts[ImageType] = imageType;
            _parts[PixelValue] = pixelValue;
            _parts[ROIInfo] = roiInfo;
            _parts[ZoomValue] = zoomValue;
            Compose();
        }

        void Compose()
        {
            // Joins the parts with three spaces; a hidden, null or empty part leaves no gap, as in
            // "No image   ROIs: 0   Zoom: 100%".
            _text.Text = string.Join("   ", _parts.Where((part, index) => _shown[index] && !string.IsNullOrEmpty(part)));
        }
    }
}
