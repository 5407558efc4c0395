/*
 * Builds a wrapping row of controls for a DisplayControl: one radio button per ToolbarTool value,
 * then four action buttons whose clicks call into the display. SelectedTool is the one place the
 * checked tool is kept. A tool button's Checked event routes through it, and its setter rechecks
 * every button so that only the chosen one stays checked. The Visibility properties only show or
 * hide single buttons and leave SelectedTool as it is.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.VisionCommon.Display.Runtime;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// The display's toolbar: one button per tool, exactly one of them selected, then the buttons
    /// that clear the ROIs, save the image, zoom to fit and zoom to 100 %.
    /// </summary>
    public class DisplayControlToolbar : WrapPanel
    {
        /// <summary>
        /// After construction this holds every ToolbarTool value, so the Visibility properties
        /// below can index it without a missing-key failure.
        /// </summary>
        readonly Dictionary<ToolbarTool, RadioButton> _toolButtons = new Dictionary<ToolbarTool, RadioButton>();
        readonly Button _clearROI;
        readonly Button _saveImage;
        readonly Button _zoomToFit;
        readonly Button _zoomToOneHundred;
        ToolbarTool _selectedTool;

        public DisplayControlToolbar(DisplayControl display)
        {
            // Enum.GetValues returns the values in ascending numeric order, so the buttons appear
            // in the enum's declaration order, with Selection first.
            foreach (ToolbarTool tool in Enum.GetValues(typeof(ToolbarTool)))
            {
                var button = new RadioButton { Content = tool.ToString(), Margin = new Thickness(2) };
                // Each iteration's tool is captured separately, so each button's handler selects
                // its own tool. Setting IsChecked to true on a button that is already checked
                // raises no new Checked event, so the setter's loop does not recurse without end.
                button.Checked += (sender, e) => SelectedTool = tool;
                _toolButtons.Add(tool, button);
                Children.Add(button);
            }
            // Added after the tool buttons, so the panel shows the tools first. DeleteAllROIs is
            // bound to this display instance here, while the lambdas below read the display's
            // properties only when clicked.
            _clearROI = AddButton(LocalizedStrings.ClearROILabel, display.DeleteAllROIs);
            // The image pointer is read at click time, not when the toolbar is built.
            _saveImage = AddButton(LocalizedStrings.SaveImageLabel, () => DisplayControl.SaveImage(display.IDCGUIDImagePtr));
            _zoomToFit = AddButton(LocalizedStrings.ZoomToFitModeLabel, () => display.ZoomToFitModeActive = true);
            _zoomToOneHundred = AddButton("Zoom 100%", () => display.ZoomLevel = 1.0);
            // Checks the Selection button, whose Checked handler re-enters the setter with the
            // same value; by then the field already matches.
            SelectedTool = ToolbarTool.Selection;
        }

        /// <summary>
        /// Appends to Children, so these buttons appear in call order and wrap with the rest of the
        /// panel.
        /// </summary>
        Button AddButton(string label, Action action)
        {
            var button = new Button { Content = label, Margin = new Thickness(2) };
            button.Click += (sender, e) => action();
            Children.Add(button);
            return button;
        }

        public ToolbarTool SelectedTool
        {
            get { return _selectedTool; }
            set
            {
                // Stored before the loop, because checking the chosen button fires its Checked
                // handler, which calls this setter again with the same value.
                _selectedTool = value;
                // Unchecking the other buttons raises Unchecked, not Checked, so at most one
                // nested call happens. Example: going from Selection to Pan in code sets Selection
                // to false and Pan to true, and Pan's handler re-enters once with Pan.
                foreach (var toolButton in _toolButtons)
                    toolButton.Value.IsChecked = toolButton.Key == value;
            }
        }

        /// <summary>
        /// Collapsed removes a button from the wrap layout, while Hidden keeps its space. Hiding
        /// the selected tool's button leaves SelectedTool unchanged.
        /// </summary>
        public Visibility AnnulusROIVisibility { get { return _toolButtons[ToolbarTool.AnnulusROI].Visibility; } set { _toolButtons[ToolbarTool.AnnulusROI].Visibility = value; } }
        public Visibility ClosedFreehandROIVisibility { get { return _toolButtons[ToolbarTool.ClosedFreehandROI].Visibility; } set { _toolButtons[ToolbarTool.ClosedFreehandROI].Visibility = value; } }
        public Visibility EllipseROIVisibility { get { return _toolButtons[ToolbarTool.EllipseROI].Visibility; } set { _toolButtons[ToolbarTool.EllipseROI].Visibility = value; } }
        public Visibility FreehandROIVisibility { get { return _toolButtons[ToolbarTool.FreehandROI].Visibility; } set { _toolButtons[ToolbarTool.FreehandROI].Visibility = value; } }
        public Visibility LineROIVisibility { get { return _toolButtons[ToolbarTool.LineROI].Visibility; } set { _toolButtons[ToolbarTool.LineROI].Visibility = value; } }
        public Visibility PanVisibility { get { return _toolButtons[ToolbarTool.Pan].Visibility; } set { _toolButtons[ToolbarTool.Pan].Visibility = value; } }
        public Visibility PointROIVisibility { get { return _toolButtons[ToolbarTool.PointROI].Visibility; } set { _toolButtons[ToolbarTool.PointROI].Visibility = value; } }
        public Visibility PolygonROIVisibility { get { return _toolButtons[ToolbarTool.PolygonROI].Visibility; } set { _toolButtons[ToolbarTool.PolygonROI].Visibility = value; } }
        public Visibility PolylineROIVisibility { get { return _toolButtons[ToolbarTool.PolylineROI].Visibility; } set { _toolButtons[ToolbarTool.PolylineROI].Visibility = value; } }
        public Visibility RectangleROIVisibility { get { return _toolButtons[ToolbarTool.RectangleROI].Visibility; } set { _toolButtons[ToolbarTool.RectangleROI].Visibility = value; } }
        public Visibility RotatedRectangleROIVisibility { get { return _toolButtons[ToolbarTool.RotatedRectangleROI].Visibility; } set { _toolButtons[ToolbarTool.RotatedRectangleROI].Visibility = value; } }
        public Visibility SelectionVisibility { get { return _toolButtons[ToolbarTool.Selection].Visibility; } set { _toolButtons[ToolbarTool.Selection].Visibility = value; } }
        public Visibility ZoomInVisibility { get { return _toolButtons[ToolbarTool.ZoomIn].Visibility; } set { _toolButtons[ToolbarTool.ZoomIn].Visibility = value; } }
        public Visibility ZoomOutVisibility { get { return _toolButtons[ToolbarTool.ZoomOut].Visibility; } set { _toolButtons[ToolbarTool.ZoomOut].Visibility = value; } }
        public Visibility ZoomRectangularSelectionVisibility { get { return _toolButtons[ToolbarTool.ZoomRectangularSelection].Visibility; } set { _toolButtons[ToolbarTool.ZoomRectangularSelection].Visibility = value; } }
        /// <summary>
        /// These four act on the action buttons, which are kept in fields rather than in the
        /// dictionary.
        /// </summary>
        public Visibility ClearROIVisibility { get { return _clearROI.Visibility; } set { _clearROI.Visibility = value; } }
        public Visibility SaveImageVisibility { get { return _saveImage.Visibility; } set { _saveImage.Visibility = value; } }
        public Visibility ZoomToFitVisibility { get { return _zoomToFit.Visibility; } set { _zoomToFit.Visibility = value; } }
        public Visibility ZoomToOneHundredVisibility { get { return _zoomToOneHundred.Visibility; } set { _zoomToOneHundred.Visibility = value; } }
    }
}
