/*
 * Shows an image read through BitmapHelper in colour, lets the mouse draw, select, zoom and pan
 * over it, and keeps the drawn regions as contours made of integer coordinate lists.
 * RefreshDisplayControl reads the pixels, maps them to 8 bits and through a 256-colour table, and
 * puts the bitmap under a canvas that DrawROIs fills with outlines. Both sit in one grid whose
 * layout transform does the zoom. The mouse handlers collect a gesture in image pixels and, on
 * release, act according to the toolbar's selected tool. Every change to the contour list goes
 * through ChangeROIs, which redraws, updates the information panel and may raise ROIValueChanged
 * with the old and new descriptors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Win32;
using NationalInstruments.Core;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// The image display: the toolbar on top, the image with its ROIs in a scroll viewer, the image
    /// information at the bottom. The image shown is the control's private image in the image
    /// library, named by DisplayControlGUID and reached through IDCGUIDImagePtr.
    /// </summary>
    public class DisplayControl : UserControl, PlatformVisual
    {
        /// <summary>The handle of the private image: no image (zero) until the first one arrives.</summary>
        public IntPtr IDCGUIDImagePtr = IntPtr.Zero;

        readonly ScrollViewer _scrollViewer = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        /// <summary>
        /// A transparent background, rather than none, lets the layer receive mouse events over
        /// areas with no image or outline.
        /// </summary>
        readonly Grid _imageLayer = new Grid { Background = Brushes.Transparent, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
        readonly Image _image = new Image { Stretch = Stretch.None };
        readonly Canvas _roiCanvas = new Canvas();
        readonly ScaleTransform _zoom = new ScaleTransform();
        /// <summary>
        /// Order matters: later contours are drawn on top, SelectContourAt picks the last hit, and
        /// AddContour drops contours from the front.
        /// </summary>
        readonly List<Legacy.Contour> _contours = new List<Legacy.Contour>();
        /// <summary>
        /// Holds the same objects as _contours, matched by reference, so it must be cleared or
        /// pruned whenever contours leave that list.
        /// </summary>
        readonly HashSet<Legacy.Contour> _selectedContours = new HashSet<Legacy.Contour>();
        Legacy.LastEventData _lastEvent = new Legacy.LastEventData();
        /// <summary>
        /// Each drawn contour takes the next value as its contourType; values are not reused after
        /// deletion.
        /// </summary>
        uint _nextContourId = 1;
        Brush _roiNormalBrush = Brushes.Yellow;
        double _zoomLevel = 1.0;
        bool _zoomToFitModeActive;

        // The private image as read at the last full refresh; no pixels means no image.
        int _imageWidth, _imageHeight, _bitDepth;
        int[] _pixels;
        string _pixelValue;

        // The points of the gesture under way (press, then drag), in image pixels; null between gestures.
        List<Point> _gesture;
        /// <summary>
        /// The last mouse position during a pan, in scroll viewer coordinates, because image
        /// coordinates shift as the view scrolls.
        /// </summary>
        Point _panPosition;

        public event EventHandler<ROIValueChangedEventArgs> ROIValueChanged;

        public DisplayControl()
        {
            // The "N" format gives 32 hex digits without hyphens, so each control names a distinct
            // private image.
            DisplayControlGUID = "DisplayControl" + Guid.NewGuid().ToString("N");
            ToolbarReference = new DisplayControlToolbar(this);
            ImageInformationReference = new DisplayControlImageInformation();

            // Nearest-neighbour scaling keeps zoomed pixels as sharp blocks, so each block on
            // screen matches one image pixel.
            RenderOptions.SetBitmapScalingMode(_image, BitmapScalingMode.NearestNeighbor);
            _imageLayer.Children.Add(_image);
            // Added after the image, so the outlines are drawn over it.
            _imageLayer.Children.Add(_roiCanvas);
            // A layout transform, unlike a render transform, makes the scroll viewer's extent grow
            // with the zoom, so the scroll bars reach the whole enlarged image.
            _imageLayer.LayoutTransform = _zoom;
            _imageLayer.MouseLeftButtonDown += HandleMouseDown;
            _imageLayer.MouseMove += HandleMouseMove;
            _imageLayer.MouseLeftButtonUp += HandleMouseUp;
            // Once the mouse leaves the image there is no pixel under it, so the readout is
            // dropped.
            _imageLayer.MouseLeave += (sender, e) => { _pixelValue = null; UpdateImageInformation(); };
            _scrollViewer.Content = _imageLayer;
            // In fit mode, resizing the view refits the image.
            _scrollViewer.SizeChanged += (sender, e) => { if (ZoomToFitModeActive) ZoomToFit(); };

            var layout = new DockPanel();
            DockPanel.SetDock(ToolbarReference, Dock.Top);
            DockPanel.SetDock(ImageInformationReference, Dock.Bottom);
            layout.Children.Add(ToolbarReference);
            layout.Children.Add(ImageInformationReference);
            // Added last, so through DockPanel's default last-child fill it takes the space
            // between the toolbar and the information panel.
            layout.Children.Add(_scrollViewer);
            Content = layout;
            // Shows "No image" and zoom 100% before any image arrives.
            UpdateImageInformation();
        }

        /// <summary>The name of the control's private image in the image library.</summary>
        public string DisplayControlGUID { get; }

        public DisplayControlToolbar ToolbarReference { get; }

        public DisplayControlImageInformation ImageInformationReference { get; }

        #region View

        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get { return _scrollViewer.HorizontalScrollBarVisibility; }
            set { _scrollViewer.HorizontalScrollBarVisibility = value; }
        }

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return _scrollViewer.VerticalScrollBarVisibility; }
            set { _scrollViewer.VerticalScrollBarVisibility = value; }
        }

        /// <summary>Setting a zoom level ends the zoom-to-fit mode.</summary>
        public double ZoomLevel
        {
            get { return _zoomLevel; }
            set
            {
                ZoomToFitModeActive = false;
                ApplyZoom(value);
            }
        }

        /// <summary>While true, the whole image stays fitted in the view.</summary>
        public bool ZoomToFitModeActive
        {
            get { return _zoomToFitModeActive; }
            set
            {
                _zoomToFitModeActive = value;
                if (value)
                    ZoomToFit();
            }
        }

        void ApplyZoom(double zoom)
        {
            _zoomLevel = zoom;
            _zoom.ScaleX = zoom;
            _zoom.ScaleY = zoom;
            // Outline thickness depends on the zoom, so the outlines are rebuilt.
            DrawROIs();
            UpdateImageInformation();
        }

        void ZoomToFit()
        {
            // The smaller ratio keeps both sides inside the view: a 400 x 300 view and an 800 x
            // 200 image give min(0.5, 1.5) = 0.5. With no image the sizes can be zero, giving
            // Infinity or NaN, which the check below rejects.
            double zoom = Math.Min(_scrollViewer.ActualWidth / _imageWidth, _scrollViewer.ActualHeight / _imageHeight);
            // Without an image, or before the view is laid out, there is nothing to fit.
            if (_pixels != null && zoom > 0)
                ApplyZoom(zoom);
        }

        /// <summary>Zooms and scrolls so that the given image point is in the middle of the view.</summary>
        void ZoomAround(Point center, double zoom)
        {
            // Set through the property, so this also ends fit mode.
            ZoomLevel = zoom;
            // Lays the viewer out now, so that its extent and viewport sizes match the new zoom
            // before the offsets are set.
            _scrollViewer.UpdateLayout();
            // The point's zoomed position less half the viewport: at zoom 2, x = 100 and a
            // 400-wide viewport, the offset is 200 - 200 = 0.
            _scrollViewer.ScrollToHorizontalOffset(center.X * zoom - _scrollViewer.ViewportWidth / 2);
            _scrollViewer.ScrollToVerticalOffset(center.Y * zoom - _scrollViewer.ViewportHeight / 2);
        }

        #endregion

        #region Image

        public PaletteType Palette { get; set; }

        public RGB[] UserDefinedPalette8Bit { get; set; }

        public RGB[] UserDefinedPalette16Bit { get; set; }

        public DisplayMappingConversionMethodChoice DisplayMappingConversionMethod { get; set; }

        public bool DisplayMappingApplyWhenBitDepthZero { get; set; }

        public int DisplayMappingGivenPercentageMapToZero { get; set; }

        public int DisplayMappingGivenPercentageMapTo255 { get; set; } = 100;

        public int DisplayMappingGivenRangeMapToZero { get; set; } = short.MinValue;

        public int DisplayMappingGivenRangeMapTo255 { get; set; } = short.MaxValue;

        public int DisplayMappingDownshiftLSB { get; set; }

        public int DisplayMappingDownshiftMSB { get; set; } = 7;

        /// <summary>
        /// Draws the private image in the current palette and display mapping, and brings the image
        /// information up to date.
        /// </summary>
        /// <param name="paletteOnly">True when only the palette changed: the pixels read at the last
        /// refresh are drawn again. False reads the image again from the image library.</param>
        public void RefreshDisplayControl(bool paletteOnly)
        {
            // A palette-only refresh still reads the image when nothing has been read yet.
            if (!paletteOnly || _pixels == null)
                ReadImage();

            // Bgr32 takes four bytes a pixel, so the stride is width * 4; at 96 dpi one image
            // pixel is one layout unit, the same unit the ROI coordinates use.
            _image.Source = _pixels == null ? null : BitmapSource.Create(_imageWidth, _imageHeight, 96, 96, PixelFormats.Bgr32, null, ColorPixels(), _imageWidth * 4);
            _image.Width = _pixels == null ? 0 : _imageWidth;
            _image.Height = _pixels == null ? 0 : _imageHeight;
            if (ZoomToFitModeActive)
                ZoomToFit();
            UpdateImageInformation();
        }

        void ReadImage()
        {
            // Cleared first, so any failure below leaves the control showing no image.
            _pixels = null;
            // A nonzero result counts as failure, as does a zero width or height.
            if (BitmapHelper.IDC_GetImageInfo(IDCGUIDImagePtr, out _imageWidth, out _imageHeight, out _bitDepth) != 0 || _imageWidth == 0 || _imageHeight == 0)
                return;
            var pixels = new int[_imageWidth * _imageHeight];
            if (BitmapHelper.IDC_GetImagePixels(IDCGUIDImagePtr, pixels) == 0)
                _pixels = pixels;
        }

        /// <summary>The pixels as Bgr32 colours: through the display mapping and the palette.</summary>
        int[] ColorPixels()
        {
            var colors = new int[_pixels.Length];
            if (Palette == PaletteType.User16Bit)
            {
                // The 16-bit user palette is indexed by the raw pixel value.
                RGB[] palette = UserDefinedPalette16Bit ?? new RGB[0];
                for (int index = 0; index < _pixels.Length; index++)
                {
                    // Only the low 16 bits are used, so a pixel of -1 reads as 65535; values past
                    // the end of the palette show black.
                    int raw = _pixels[index] & 0xFFFF;
                    colors[index] = raw < palette.Length ? ToColor(palette[raw]) : 0;
                }
                return colors;
            }

            int[] table = ColorTable();
            // 8-bit pixels index the colour table directly; only 16-bit pixels go through the
            // display mapping.
            Func<int, int> to8Bit = _bitDepth == 16 ? DisplayMapping() : (value => value);
            for (int index = 0; index < _pixels.Length; index++)
                colors[index] = table[to8Bit(_pixels[index])];
            return colors;
        }

        /// <summary>Maps a 16-bit pixel to 0 to 255 as DisplayMappingConversionMethod says.</summary>
        Func<int, int> DisplayMapping()
        {
            // The range of the current pixels, used by the percentage method and the default
            // method.
            int min = _pixels.Min();
            int max = _pixels.Max();
            switch (DisplayMappingConversionMethod)
            {
                case DisplayMappingConversionMethodChoice.DisplayMapRangeToFull8Bit:
                    // Uses the fixed range properties; with the defaults -32768 and 32767, a pixel
                    // of 0 maps to 32768 * 255 / 65535 = 127.
                    return Linear(DisplayMappingGivenRangeMapToZero, DisplayMappingGivenRangeMapTo255);
                case DisplayMappingConversionMethodChoice.DisplayMapGivenRangeToFull8Bit:
                    // Percentages of the pixels' own range: with min 0, max 1000, 10% and 90%,
                    // values of 100 and below map to 0 and values of 900 and above map to 255.
                    return Linear(min + (max - min) * DisplayMappingGivenPercentageMapToZero / 100, min + (max - min) * DisplayMappingGivenPercentageMapTo255 / 100);
                case DisplayMappingConversionMethodChoice.DisplayMapByShifting:
                    // Keeps the eight bits starting at DisplayMappingDownshiftLSB of the unsigned
                    // 16-bit value: with 8, 0x1234 becomes 0x12.
                    int shifts = DisplayMappingDownshiftLSB;
                    return value => ((value & 0xFFFF) >> shifts) & 0xFF;
                default:
                    // Stretches the darkest pixel to 0 and the brightest to 255.
                    return Linear(min, max);
            }
        }

        static Func<int, int> Linear(int mapToZero, int mapTo255)
        {
            // Equal or reversed bounds never reach the division, because every value is then at or
            // below mapToZero or at or above mapTo255. Values in between scale evenly: bounds 100
            // and 1100 take 600 to 500 * 255 / 1000 = 127. The long keeps the product from
            // overflowing over wide int spans.
            return value => value <= mapToZero ? 0 : value >= mapTo255 ? 255 : (int)((long)(value - mapToZero) * 255 / (mapTo255 - mapToZero));
        }

        /// <summary>The 256 colours of the palette; each 16-bit palette has its 8-bit one's colours.</summary>
        int[] ColorTable()
        {
            switch (Palette)
            {
                case PaletteType.Binary:
                case PaletteType.Binary16Bit:
                    int[] distinct = { 0xFF0000, 0x00FF00, 0x0000FF, 0xFFFF00, 0xFF00FF, 0x00FFFF, 0xFFFFFF };
                    // Index 0 stays black; from index 1 the seven colours repeat, so 1 and 8 are
                    // both red.
                    return Enumerable.Range(0, 256).Select(index => index == 0 ? 0 : distinct[(index - 1) % distinct.Length]).ToArray();
                case PaletteType.Color:
                case PaletteType.Color16Bit:
                    return Ramp(0x000000, 0x0000FF, 0x00FFFF, 0x00FF00, 0xFFFF00, 0xFF0000, 0xFFFFFF);
                case PaletteType.Rainbow:
                case PaletteType.Rainbow16Bit:
                    return Ramp(0x0000FF, 0x00FFFF, 0x00FF00, 0xFFFF00, 0xFF0000);
                case PaletteType.Temperature:
                case PaletteType.Temperature16Bit:
                    return Ramp(0x000000, 0xFF0000, 0xFFFF00, 0xFFFFFF);
                case PaletteType.User:
                    RGB[] palette = UserDefinedPalette8Bit ?? new RGB[0];
                    // Indices past the end of the user palette are black.
                    return Enumerable.Range(0, 256).Select(index => index < palette.Length ? ToColor(palette[index]) : 0).ToArray();
                default:
                    // Grey scale for the remaining palettes.
                    return Ramp(0x000000, 0xFFFFFF);
            }
        }

        /// <summary>256 colours running evenly through the given 0xRRGGBB stops.</summary>
        static int[] Ramp(params int[] stops)
        {
            var table = new int[256];
            for (int index = 0; index < 256; index++)
            {
                // Spreads the 256 entries over stops.Length - 1 segments: with five stops, index
                // 64 lies at 1.004, just past the second stop.
                double position = index * (stops.Length - 1) / 255.0;
                // At index 255 the position equals the last stop's index, so clamping to the last
                // segment with fraction 1 gives that stop's colour instead of reading past the
                // array.
                int stop = Math.Min((int)position, stops.Length - 2);
                double fraction = position - stop;
                // Blends the blue, green and red bytes separately and ORs each one into place.
                for (int shift = 0; shift < 24; shift += 8)
                {
                    int from = (stops[stop] >> shift) & 0xFF;
                    int to = (stops[stop + 1] >> shift) & 0xFF;
                    table[index] |= (int)Math.Round(from + (to - from) * fraction) << shift;
                }
            }
            return table;
        }

        static int ToColor(RGB rgb)
        {
            // Packs the colour as 0xRRGGBB, which in Bgr32 puts blue in the lowest byte.
            return (rgb.Red << 16) | (rgb.Green << 8) | rgb.Blue;
        }

        /// <summary>
        /// Asks for a file name and writes the image there as a grey PNG (16-bit pixels offset to
        /// unsigned). A handle with no image, or a cancelled dialog, writes nothing.
        /// </summary>
        public static void SaveImage(IntPtr image)
        {
            int width, height, bitDepth;
            // Checked before the dialog opens, so a handle with no image asks for no file name.
            if (BitmapHelper.IDC_GetImageInfo(image, out width, out height, out bitDepth) != 0 || width == 0 || height == 0)
                return;
            var dialog = new SaveFileDialog { Filter = "PNG image (*.png)|*.png", DefaultExt = ".png" };
            if (dialog.ShowDialog() != true)
                return;

            var pixels = new int[width * height];
            BitmapHelper.IDC_GetImagePixels(image, pixels);
            // Gray16 is unsigned, so 16-bit pixels are shifted by 32768: -32768 becomes 0 and
            // 32767 becomes 65535. 8-bit pixels keep their low byte.
            BitmapSource bitmap = bitDepth == 16
                ? BitmapSource.Create(width, height, 96, 96, PixelFormats.Gray16, null, pixels.Select(pixel => (ushort)(pixel - short.MinValue)).ToArray(), width * 2)
                : BitmapSource.Create(width, height, 96, 96, PixelFormats.Gray8, null, pixels.Select(pixel => (byte)pixel).ToArray(), width);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            // File.Create overwrites an existing file of that name.
            using (var file = System.IO.File.Create(dialog.FileName))
                encoder.Save(file);
        }

        void UpdateImageInformation()
        {
            // A null part, such as the pixel value when the mouse is off the image, is left out by
            // the panel.
            ImageInformationReference.SetValues(
                _pixels == null ? "No image" : _imageWidth + " x " + _imageHeight,
                _pixels == null ? null : (_bitDepth == 16 ? "16-bit" : "8-bit"),
                _pixelValue,
                "ROIs: " + _contours.Count + (_selectedContours.Count > 0 ? " (" + _selectedContours.Count + " selected)" : ""),
                "Zoom: " + Math.Round(ZoomLevel * 100) + "%");
        }

        #endregion

        #region ROIs

        public Brush ROINormalBrush
        {
            get { return _roiNormalBrush; }
            set
            {
                _roiNormalBrush = value;
                // Existing outlines hold the brush they were drawn with, so they are rebuilt to
                // take the new one.
                DrawROIs();
            }
        }

        /// <summary>Drawn points snap to multiples of the grid size; 0 and 1 leave them as they are.</summary>
        public uint ROIGridSizeX { get; set; } = 1;

        public uint ROIGridSizeY { get; set; } = 1;

        /// <summary>A contour drawn when this many are there drops the oldest first.</summary>
        public uint MaxContourCount { get; set; } = uint.MaxValue;

        /// <summary>
        /// Returns a copy with new lists, so a caller that changes it leaves the stored event
        /// alone.
        /// </summary>
        public Legacy.LastEventData GetLastEventData
        {
            get
            {
                return new Legacy.LastEventData { type = _lastEvent.type, tool = _lastEvent.tool, coordinates = new List<int>(_lastEvent.coordinates), otherParameters = new List<float>(_lastEvent.otherParameters) };
            }
        }

        /// <summary>A copy of the contours, with their bounding rectangle (left, top, right, bottom).</summary>
        public Legacy.ROIDescriptor GetLegacyROIDescriptor()
        {
            // All contour points flattened; the rectangle is their extremes, or all zeros when
            // there are no points. Points (5, 8) and (30, 2) give 5, 2, 30, 8.
            List<Point> points = _contours.SelectMany(contour => ContourPoints(contour.points)).ToList();
            var globalRect = new List<int> { 0, 0, 0, 0 };
            if (points.Count > 0)
                globalRect = new List<int> { (int)points.Min(point => point.X), (int)points.Min(point => point.Y), (int)points.Max(point => point.X), (int)points.Max(point => point.Y) };
            // The contours are copied too, so the descriptor shares no lists with the control.
            return new Legacy.ROIDescriptor { globalRect = globalRect, contours = _contours.Select(CopyContour).ToList() };
        }

        /// <summary>Replaces the contours with the descriptor's; raises ROIValueChanged when signal is true.</summary>
        public void CreateROIsFromROIDescriptor(Legacy.ROIDescriptor roiDescriptor, bool signal)
        {
            // Taken before clearing, to be reported as oldROI.
            Legacy.ROIDescriptor oldROI = GetLegacyROIDescriptor();
            _contours.Clear();
            // Selected contours are matched by reference, and the old objects are gone.
            _selectedContours.Clear();
            if (roiDescriptor.contours != null)
                _contours.AddRange(roiDescriptor.contours.Select(CopyContour));
            ChangeROIs(oldROI, signal);
        }

        public void DeleteAllROIs()
        {
            CreateROIsFromROIDescriptor(new Legacy.ROIDescriptor(), true);
        }

        public void DeleteAllROIsNoEvent()
        {
            CreateROIsFromROIDescriptor(new Legacy.ROIDescriptor(), false);
        }

        public void DeleteSelectedROIs()
        {
            Legacy.ROIDescriptor oldROI = GetLegacyROIDescriptor();
            // Removes contours by reference.
            _contours.RemoveAll(_selectedContours.Contains);
            _selectedContours.Clear();
            ChangeROIs(oldROI, true);
        }

        void ChangeROIs(Legacy.ROIDescriptor oldROI, bool signal)
        {
            DrawROIs();
            UpdateImageInformation();
            // The new descriptor is built after the change; lastEventData is whatever the last
            // gesture set, which may be older than this change.
            if (signal)
                ROIValueChanged?.Invoke(this, new ROIValueChangedEventArgs { newROI = GetLegacyROIDescriptor(), oldROI = oldROI, lastEventData = GetLastEventData });
        }

        static Legacy.Contour CopyContour(Legacy.Contour contour)
        {
            // A null point list stays null; ContourPoints reads it as no points.
            return new Legacy.Contour { contourType = contour.contourType, roiType = contour.roiType, points = contour.points == null ? null : new List<int>(contour.points) };
        }

        static List<Point> ContourPoints(List<int> coordinates)
        {
            var points = new List<Point>();
            // Reads x, y pairs; a trailing odd value is ignored, and null gives no points.
            for (int index = 0; coordinates != null && index + 1 < coordinates.Count; index += 2)
                points.Add(new Point(coordinates[index], coordinates[index + 1]));
            return points;
        }

        static List<int> Coordinates(IEnumerable<Point> points)
        {
            // Truncates toward zero; the points passed here are already whole pixels.
            return points.SelectMany(point => new[] { (int)point.X, (int)point.Y }).ToList();
        }

        /// <summary>The outline of a contour of the given kind; null for a contour without points.</summary>
        static Geometry ContourGeometry(ToolbarTool kind, List<Point> points)
        {
            // Null tells DrawOutline and SelectContourAt to skip the contour.
            if (points.Count == 0)
                return null;
            // The first and last points span the box whatever the drag direction, since Rect
            // orders the corners.
            var bounds = new Rect(points[0], points[points.Count - 1]);
            switch (kind)
            {
                case ToolbarTool.PointROI:
                    // A circle of radius 2 image pixels around the first point.
                    return new EllipseGeometry(points[0], 2, 2);
                case ToolbarTool.RectangleROI:
                case ToolbarTool.RotatedRectangleROI:
                case ToolbarTool.ZoomRectangularSelection:
                    return new RectangleGeometry(bounds);
                case ToolbarTool.EllipseROI:
                    return new EllipseGeometry(bounds);
                case ToolbarTool.AnnulusROI:
                    var inner = bounds;
                    // Shrinks by a quarter of the width and height on each side, so the inner
                    // ellipse is half the size of the outer one.
                    inner.Inflate(-bounds.Width / 4, -bounds.Height / 4);
                    return new GeometryGroup { Children = { new EllipseGeometry(bounds), new EllipseGeometry(inner) } };
                default:
                    // Only polygons and closed freehand shapes are closed and filled; every other
                    // kind here is an open line through the points.
                    bool closed = kind == ToolbarTool.PolygonROI || kind == ToolbarTool.ClosedFreehandROI;
                    var outline = new StreamGeometry();
                    using (StreamGeometryContext context = outline.Open())
                    {
                        context.BeginFigure(points[0], closed, closed);
                        context.PolyLineTo(points.Skip(1).ToList(), true, false);
                    }
                    return outline;
            }
        }

        void DrawROIs()
        {
            // Rebuilt from scratch on each call rather than updated in place.
            _roiCanvas.Children.Clear();
            foreach (Legacy.Contour contour in _contours)
                DrawOutline(ContourGeometry((ToolbarTool)contour.roiType, ContourPoints(contour.points)), _selectedContours.Contains(contour));
            // The gesture under way is previewed only for the ROI tools and the zoom rectangle,
            // not for selection, zoom clicks or panning.
            if (_gesture != null && (IsROITool(ToolbarReference.SelectedTool) || ToolbarReference.SelectedTool == ToolbarTool.ZoomRectangularSelection))
                DrawOutline(ContourGeometry(ToolbarReference.SelectedTool, _gesture), false);
        }

        /// <summary>One screen pixel wide at any zoom; the selected contours twice that, dashed.</summary>
        void DrawOutline(Geometry outline, bool selected)
        {
            if (outline == null)
                return;
            // Dividing by the zoom undoes the layout scale: at zoom 4, a thickness of 0.25 image
            // pixels shows as one screen pixel.
            var path = new Path { Data = outline, Stroke = ROINormalBrush, StrokeThickness = (selected ? 2 : 1) / ZoomLevel };
            if (selected)
                path.StrokeDashArray = new DoubleCollection { 2, 1 };
            _roiCanvas.Children.Add(path);
        }

        #endregion

        #region Tools

        static bool IsROITool(ToolbarTool tool)
        {
            // Any value from PointROI to ClosedFreehandROI, in the enum's order, counts as an ROI
            // tool.
            return tool >= ToolbarTool.PointROI && tool <= ToolbarTool.ClosedFreehandROI;
        }

        static bool IsFreehandTool(ToolbarTool tool)
        {
            return tool == ToolbarTool.FreehandROI || tool == ToolbarTool.ClosedFreehandROI;
        }

        /// <summary>The mouse position in whole image pixels, snapped to the ROI grid for the ROI tools.</summary>
        Point ImagePoint(MouseEventArgs e, bool snap)
        {
            Point position = e.GetPosition(_imageLayer);
            // Floor rather than truncation, so positions just left of or above the image give -1
            // rather than 0.
            int x = (int)Math.Floor(position.X);
            int y = (int)Math.Floor(position.Y);
            if (snap)
            {
                x = Snap(x, ROIGridSizeX);
                y = Snap(y, ROIGridSizeY);
            }
            return new Point(x, y);
        }

        static int Snap(int value, uint gridSize)
        {
            // Rounds to the nearest multiple, with midpoints going to even: with grid 10, 14 gives
            // 10, 15 gives 20 and 25 gives 20.
            return gridSize > 1 ? (int)(Math.Round(value / (double)gridSize) * gridSize) : value;
        }

        /// <summary>The freehand tools keep every point of the drag, the others the press and the last point.</summary>
        void ExtendGesture(Point point, ToolbarTool tool)
        {
            // A non-freehand gesture holds at most two points, the press and the latest; a
            // freehand gesture grows, skipping any point equal to the last.
            if (!IsFreehandTool(tool) && _gesture.Count > 1)
                _gesture[_gesture.Count - 1] = point;
            else if (point != _gesture[_gesture.Count - 1])
                _gesture.Add(point);
        }

        void HandleMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Snapped only for ROI tools, so zoom and selection use the exact pixel.
            _gesture = new List<Point> { ImagePoint(e, IsROITool(ToolbarReference.SelectedTool)) };
            _panPosition = e.GetPosition(_scrollViewer);
            // Capturing the mouse keeps move and release events arriving when it leaves the image
            // during a drag.
            _imageLayer.CaptureMouse();
            e.Handled = true;
        }

        void HandleMouseMove(object sender, MouseEventArgs e)
        {
            Point pixel = ImagePoint(e, false);
            int x = (int)pixel.X, y = (int)pixel.Y;
            // Row-major indexing: in a 256-wide image, (3, 2) is pixel 2 * 256 + 3 = 515.
            _pixelValue = _pixels != null && x >= 0 && y >= 0 && x < _imageWidth && y < _imageHeight
                ? "(" + x + ", " + y + "): " + _pixels[y * _imageWidth + x]
                : null;
            UpdateImageInformation();

            // With no press under way, a move only updates the readout.
            if (_gesture == null)
                return;
            ToolbarTool tool = ToolbarReference.SelectedTool;
            if (tool == ToolbarTool.Pan)
            {
                Point position = e.GetPosition(_scrollViewer);
                // Moving the mouse right scrolls left, so the image follows the mouse.
                _scrollViewer.ScrollToHorizontalOffset(_scrollViewer.HorizontalOffset - (position.X - _panPosition.X));
                _scrollViewer.ScrollToVerticalOffset(_scrollViewer.VerticalOffset - (position.Y - _panPosition.Y));
                _panPosition = position;
                // A pan adds no points during the drag; the release adds the end point.
                return;
            }
            ExtendGesture(ImagePoint(e, IsROITool(tool)), tool);
            DrawROIs();
        }

        void HandleMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_gesture == null)
                return;
            ToolbarTool tool = ToolbarReference.SelectedTool;
            // The release point completes the gesture, so even a click without movement has a
            // start and an end, which may be the same point.
            ExtendGesture(ImagePoint(e, IsROITool(tool)), tool);
            List<Point> points = _gesture;
            // Cleared before acting, so the redraws below no longer show the preview.
            _gesture = null;
            _imageLayer.ReleaseMouseCapture();

            Point start = points[0];
            Point end = points[points.Count - 1];
            switch (tool)
            {
                case ToolbarTool.Selection:
                    SelectContourAt(start);
                    SetLastEvent(Legacy.LastEventType.Select, tool, points.Take(1));
                    break;
                case ToolbarTool.ZoomIn:
                case ToolbarTool.ZoomOut:
                    // Each click doubles or halves the zoom around the clicked pixel.
                    ZoomAround(start, tool == ToolbarTool.ZoomIn ? ZoomLevel * 2 : ZoomLevel / 2);
                    SetLastEvent(Legacy.LastEventType.Zoom, tool, points.Take(1), (float)ZoomLevel);
                    break;
                case ToolbarTool.Pan:
                    SetLastEvent(Legacy.LastEventType.Pan, tool, new[] { start, end });
                    break;
                case ToolbarTool.ZoomRectangularSelection:
                    var rectangle = new Rect(start, end);
                    // Fits the dragged rectangle in the viewport, and the Max with 1 keeps a plain
                    // click from dividing by zero. A 400 x 300 viewport and a 100 x 50 rectangle
                    // give zoom min(4, 6) = 4.
                    ZoomAround(new Point(rectangle.X + rectangle.Width / 2, rectangle.Y + rectangle.Height / 2),
                        Math.Min(_scrollViewer.ViewportWidth / Math.Max(rectangle.Width, 1), _scrollViewer.ViewportHeight / Math.Max(rectangle.Height, 1)));
                    SetLastEvent(Legacy.LastEventType.Zoom, tool, new[] { start, end }, (float)ZoomLevel);
                    break;
                default:
                    // Any other tool adds the gesture as a contour of that tool's kind.
                    AddContour(tool, points);
                    break;
            }
        }

        void SetLastEvent(Legacy.LastEventType type, ToolbarTool tool, IEnumerable<Point> points, params float[] otherParameters)
        {
            // Stored as integer codes, matching the integer fields of the contours.
            _lastEvent = new Legacy.LastEventData { type = (int)type, tool = (int)tool, coordinates = Coordinates(points), otherParameters = otherParameters.ToList() };
        }

        /// <summary>Selects the topmost contour under the point, or none.</summary>
        void SelectContourAt(Point point)
        {
            // A pen three screen pixels wide at any zoom makes thin lines and points easier to
            // hit.
            var pen = new Pen(Brushes.Black, 3 / ZoomLevel);
            // Takes the last match, so the most recently drawn contour, which is drawn on top,
            // wins.
            Legacy.Contour hit = _contours.LastOrDefault(contour =>
            {
                Geometry outline = ContourGeometry((ToolbarTool)contour.roiType, ContourPoints(contour.points));
                return outline != null && (outline.FillContains(point) || outline.StrokeContains(pen, point));
            });
            // Clicking away from every contour also clears the previous selection.
            _selectedContours.Clear();
            if (hit != null)
                _selectedContours.Add(hit);
            DrawROIs();
            UpdateImageInformation();
        }

        void AddContour(ToolbarTool tool, List<Point> points)
        {
            Legacy.ROIDescriptor oldROI = GetLegacyROIDescriptor();
            // Drops the oldest contours until there is room; the Count check ends the loop when
            // MaxContourCount is 0. With a limit of 2 and two contours, the first is dropped and
            // the new one makes two again.
            while (_contours.Count > 0 && _contours.Count >= MaxContourCount)
            {
                // Removed from the selection too, since selection is matched by reference.
                _selectedContours.Remove(_contours[0]);
                _contours.RemoveAt(0);
            }
            _contours.Add(new Legacy.Contour { contourType = _nextContourId++, roiType = (uint)tool, points = Coordinates(points) });
            SetLastEvent(Legacy.LastEventType.Draw, tool, points);
            ChangeROIs(oldROI, true);
        }

        #endregion
    }
}
