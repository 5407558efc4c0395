/*
 * Holds the display's labels as compile-time constants; the toolbar reads ClearROILabel,
 * SaveImageLabel and ZoomToFitModeLabel.
 */
namespace NationalInstruments.VisionCommon.Display.Runtime
{
    /// <summary>The display's menu labels.</summary>
    public static class LocalizedStrings
    {
        /// <summary>
        /// Because these are const, each value is copied into every calling assembly when that
        /// assembly compiles, so a change takes effect there only after it is rebuilt.
        /// </summary>
        public const string PaletteLabel = "Palette";
        public const string ClearROILabel = "Clear ROI";
        public const string DeleteSelectedROIsLabel = "Delete Selected ROIs";
        public const string SaveImageLabel = "Save Image";
        public const string ZoomToFitModeLabel = "Zoom to Fit";
        /// <summary>
        /// The palette style labels follow the order of PaletteType's members, with Gradient where
        /// PaletteType has Color.
        /// </summary>
        public const string PaleteStyleParameterGray = "Gray";
        public const string PaleteStyleParameterBinary = "Binary";
        public const string PaleteStyleParameterGradient = "Gradient";
        public const string PaleteStyleParameterRainbow = "Rainbow";
        public const string PaleteStyleParameterTemperature = "Temperature";
        public const string PaleteStyleParameterUser = "User";
        public const string PaleteStyleParameterBinary16Bit = "Binary 16-bit";
        public const string PaleteStyleParameterGradient16Bit = "Gradient 16-bit";
        public const string PaleteStyleParameterRainbow16Bit = "Rainbow 16-bit";
        public const string PaleteStyleParameterTemperature16Bit = "Temperature 16-bit";
        public const string PaleteStyleParameterUser16Bit = "User 16-bit";
    }
}
