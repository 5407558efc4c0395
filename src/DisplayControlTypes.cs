using System;
using System.Collections.Generic;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// The display's tools, in toolbar order. A contour's roiType is the value of the tool that
    /// drew it.
    /// </summary>
    public enum ToolbarTool
    {
        Selection,
        PointROI,
        LineROI,
        RectangleROI,
        RotatedRectangleROI,
        EllipseROI,
        AnnulusROI,
        PolygonROI,
        PolylineROI,
        FreehandROI,
        ClosedFreehandROI,
        ZoomIn,
        ZoomOut,
        Pan,
        ZoomRectangularSelection
    }

    public enum PaletteType
    {
        Gray,
        Binary,
        Color,
        Rainbow,
        Temperature,
        User,
        Binary16Bit,
        Color16Bit,
        Rainbow16Bit,
        Temperature16Bit,
        User16Bit
    }

    /// <summary>
    /// How 16-bit pixels are mapped to 8 bits for display. The five base methods are 0 to 4; a
    /// base method is stored as its value plus DisplayMapAbsoluteValueForSpecifiedBitDepth while
    /// DisplayMappingApplyWhenBitDepthZero is set.
    /// </summary>
    public enum DisplayMappingConversionMethodChoice
    {
        DisplayMapAbsoluteValue = 0,
        DisplayMapLowEdgeToZero = 1,
        DisplayMapHighEdgeTo255 = 2,
        DisplayMapGivenRange32768To255 = 3,
        DisplayMapDownshiftBits = 4,
        DisplayMapGivenRangeToFull8Bit = 5,
        DisplayMapRangeToFull8Bit = 6,
        DisplayMapByShifting = 7,
        DisplayMapEachImage = 8,
        DisplayMapAbsoluteValueForSpecifiedBitDepth = 12
    }

    /// <summary>One entry of a user-defined palette.</summary>
    public struct RGB
    {
        public byte Red;
        public byte Green;
        public byte Blue;
    }

    public class ROIValueChangedEventArgs : EventArgs
    {
        public Legacy.ROIDescriptor newROI;
        public Legacy.ROIDescriptor oldROI;
        public Legacy.LastEventData lastEventData;
    }
}

namespace NationalInstruments.VisionCommon.Legacy
{
    /// <summary>The ROIs: their bounding rectangle (left, top, right, bottom) and contours.</summary>
    public class ROIDescriptor
    {
        public List<int> globalRect;
        public List<Contour> contours;
    }

    /// <summary>One contour: its ID, its kind (a ToolbarTool value) and its points as x, y pairs.</summary>
    public class Contour
    {
        public uint contourType;
        public uint roiType;
        public List<int> points;
    }

    /// <summary>What the last action on the display was.</summary>
    public enum LastEventType
    {
        None,
        Draw,
        Select,
        Zoom,
        Pan
    }

    /// <summary>The last action: its LastEventType, its tool, its coordinates and parameters.</summary>
    public class LastEventData
    {
        public int type;
        public int tool;
        public List<int> coordinates = new List<int>();
        public List<float> otherParameters = new List<float>();
    }
}
