/*
 * Adds a right-click menu to a DisplayControl through an attached bool property. Setting the
 * property to true registers HandleCreateContextMenu with ContextMenuSupport, and setting it to
 * false unregisters it. When the menu is built, the handler adds eleven palette commands, then
 * delete-all-ROIs, delete-selected-ROIs, save-image, zoom-to-fit and a separator. Each command
 * captures the control in a closure and acts on it when executed. The palette and zoom commands
 * also use their can-execute handlers to report checked state.
 */
using System.Windows;
using NationalInstruments.Core;
using NationalInstruments.VisionCommon.Display.Runtime;

namespace NationalInstruments.VisionCommon
{
    public class DisplayControlContextMenu
    {
        /// <summary>
        /// These label strings are read from LocalizedStrings once, when the type is initialized.
        /// The command constructors below use them as menu titles.
        /// </summary>
        public static readonly string ContextMenu_PaletteLabel = LocalizedStrings.PaletteLabel;
        public static readonly string ContextMenu_DeleteAllROIsLabel = LocalizedStrings.ClearROILabel;
        public static readonly string ContextMenu_DeleteSelectedROIsLabel = LocalizedStrings.DeleteSelectedROIsLabel;
        public static readonly string ContextMenu_SaveImageLabel = LocalizedStrings.SaveImageLabel;
        public static readonly string ContextMenu_ZoomToFitLabel = LocalizedStrings.ZoomToFitModeLabel;

        /// <summary>
        /// The default is false, so a control gets no menu until the property is explicitly set to
        /// true. Every change to the value goes through AttachContextMenuChanged.
        /// </summary>
        public static readonly DependencyProperty AttachContextMenuProperty =
            DependencyProperty.RegisterAttached("AttachContextMenu", typeof(bool), typeof(DisplayControlContextMenu), new PropertyMetadata(false, AttachContextMenuChanged));

        /// <summary>
        /// The accessors only accept a DisplayControl. The change callback still guards against
        /// other targets, because the property can also be set through SetValue on any
        /// DependencyObject.
        /// </summary>
        public static void SetAttachContextMenu(DisplayControl element, bool value)
        {
            element.SetValue(AttachContextMenuProperty, value);
        }
        public static bool GetAttachContextMenu(DisplayControl element)
        {
            return (bool)element.GetValue(AttachContextMenuProperty);
        }


        /// <summary>
        /// Runs on every value change: true adds the menu handler, false removes it again.
        /// </summary>
        static void AttachContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A non-DisplayControl target is ignored, so the property has no effect on it.
            DisplayControl displayControl = d as DisplayControl;
            if (displayControl == null)
                return;

            // WPF only invokes this callback when the value actually changes, so setting true
            // twice does not register the handler twice.
            if ((bool)e.NewValue)
                ContextMenuSupport.AddCreateContextMenuHandler((PlatformVisual)(DependencyObject)displayControl, HandleCreateContextMenu);
            else
                ContextMenuSupport.RemoveCreateContextMenuHandler((PlatformVisual)(DependencyObject)displayControl, HandleCreateContextMenu);
        }

        /// <summary>
        /// Each call builds new command objects bound to the sender control, so no command instance
        /// is shared between controls or between calls.
        /// </summary>
        static void HandleCreateContextMenu(object sender, RoutedEventArgs e)
        {
            CreateContextMenuRoutedEventArgs createContextMenuEventArgs = e as CreateContextMenuRoutedEventArgs;

            // Routed events that carry other argument types are ignored, as are senders that are
            // not a DisplayControl.
            if (createContextMenuEventArgs == null)
                return;

            DisplayControl displayControl = sender as DisplayControl;
            if (displayControl == null)
                return;

            // One command is added per palette type, 8-bit styles first and then the 16-bit ones.
            // Each command is paired with its localized label.
            createContextMenuEventArgs.Add(new GenericPaletteContextMenuCommand(displayControl, LocalizedStrings.PaleteStyleParameterGray, PaletteType.Gray));
            createContextMenuEventArgs.Add(new GenericPaletteContextMenuCommand(displayControl, LocalizedStrings.PaleteStyleParameterBinary, PaletteType.Binary));
            createContextMenuEventArgs.Add(new GenericPaletteContextMenuCommand(displayControl, LocalizedStrings.PaleteStyleParameterGradient, PaletteType.Color));
            createContextMenuEventArgs.Add(new GenericPaletteContextMenuCommand(displayControl, LocalizedStrings.PaleteStyleParameterRainbow, PaletteType.Rainbow));
            createContextMenuEventArgs.Add(new GenericPaletteContextMenuCommand(displayControl, LocalizedStrings.PaleteStyleParameterTemperature, PaletteType.Temperature));
            createContextMenuEventArgs.Add(new GenericPaletteContextMenuCommand(displayControl, LocalizedStrings.PaleteStyleParameterUser, PaletteType.User));
            createContextMenuEventArgs.Add(new GenericPaletteContextMenuCommand(displayControl, LocalizedStrings.PaleteStyleParameterBinary16Bit, PaletteType.Binary16Bit));
            createContextMenuEventArgs.Add(new GenericPaletteContextMenuCommand(displayControl, LocalizedStrings.PaleteStyleParameterGradient16Bit, PaletteType.Color16Bit));
            createContextMenuEventArgs.Add(new GenericPaletteContextMenuCommand(displayControl, LocalizedStrings.PaleteStyleParameterRainbow16Bit, PaletteType.Rainbow16Bit));
            createContextMenuEventArgs.Add(new GenericPaletteContextMenuCommand(displayControl, LocalizedStrings.PaleteStyleParameterTemperature16Bit, PaletteType.Temperature16Bit));
            createContextMenuEventArgs.Add(new GenericPaletteContextMenuCommand(displayControl, LocalizedStrings.PaleteStyleParameterUser16Bit, PaletteType.User16Bit));

            // The ROI, save and zoom commands are added after all the palette items, followed by a
            // separator.
            createContextMenuEventArgs.Add(new DeleteAllROIsContextMenuCommand(displayControl));
            createContextMenuEventArgs.Add(new DeleteSelectedROIsContextMenuCommand(displayControl));
            createContextMenuEventArgs.Add(new SaveImageContextMenuCommand(displayControl));
            createContextMenuEventArgs.Add(new ZoomToFitContextMenuCommand(displayControl));
            createContextMenuEventArgs.Add(CommandHelpers.SeparatorItem);
        }
    }
    // Commands
    class DeleteAllROIsContextMenuCommand : RelayCommandEx
    {
        /// <summary>
        /// ExecuteDeleteAllROIs(dc) is evaluated before the base constructor runs, and its closure
        /// becomes the command's execute handler.
        /// </summary>
        public DeleteAllROIsContextMenuCommand(DisplayControl dc)
            : base(ExecuteDeleteAllROIs(dc))
        {
            LabelTitle = DisplayControlContextMenu.ContextMenu_DeleteAllROIsLabel;
        }

        /// <summary>
        /// The returned closure ignores its parameter and always acts on the captured control.
        /// </summary>
        static RelayCommandEx.ExecuteHandler ExecuteDeleteAllROIs(DisplayControl dc)
        {
            return (o) =>
            {
                dc.DeleteAllROIs();
            };
        }

    }

    class DeleteSelectedROIsContextMenuCommand : RelayCommandEx
    {
        public DeleteSelectedROIsContextMenuCommand(DisplayControl dc)
            : base(ExecuteDeleteSelectedROIs(dc))
        {
            LabelTitle = DisplayControlContextMenu.ContextMenu_DeleteSelectedROIsLabel;
        }

        /// <summary>
        /// This follows the same pattern as delete-all, but calls DeleteSelectedROIs on the
        /// captured control.
        /// </summary>
        static RelayCommandEx.ExecuteHandler ExecuteDeleteSelectedROIs(DisplayControl dc)
        {
            return (o) =>
            {
                dc.DeleteSelectedROIs();
            };
        }
    }

    public class SaveImageContextMenuCommand : RelayCommandEx
    {
        public SaveImageContextMenuCommand(DisplayControl dc)
            : base(ExecuteSaveImage(dc))
        {
            LabelTitle = DisplayControlContextMenu.ContextMenu_SaveImageLabel;
        }

        static ExecuteHandler ExecuteSaveImage(DisplayControl dc)
        {
            return (o) =>
            {
                // SaveImage is static and receives the control's image pointer field rather than
                // the control itself, so it saves whatever image that field refers to when the
                // command runs.
                DisplayControl.SaveImage(dc.IDCGUIDImagePtr);
            };
        }

    }

    public class ZoomToFitContextMenuCommand : RelayCommandEx
    {
        public ZoomToFitContextMenuCommand(DisplayControl dc)
            : base(ExecuteZoomToFit(dc), CanExecuteZoomToFit(dc))
        {
            LabelTitle = DisplayControlContextMenu.ContextMenu_ZoomToFitLabel;
        }

        /// <summary>
        /// The closure expects its parameter to implement ICheckableCommandParameter. It sets the
        /// checkbox to match the current zoom-to-fit mode, and it always returns true, so the item
        /// is never disabled.
        /// </summary>
        static CanExecuteHandler CanExecuteZoomToFit(DisplayControl dc)
        {
            return (parameter) =>
            {
                ICheckableCommandParameter checkableCommandParameter = (ICheckableCommandParameter)parameter;
                checkableCommandParameter.IsChecked = dc.ZoomToFitModeActive;
                return true;
            };
        }

        static ExecuteHandler ExecuteZoomToFit(DisplayControl dc)
        {
            return (o) =>
            {
                // The command toggles the mode: if it is active it becomes inactive, and the
                // reverse.
                dc.ZoomToFitModeActive = !dc.ZoomToFitModeActive;
            };
        }
    }

    class PaletteContextMenuCommand : RelayCommandEx
    {
        /// <summary>
        /// This command only serves as the PopupMenuParent that carries the Palette label for the
        /// palette items.
        /// </summary>
        public PaletteContextMenuCommand()
            : base(HandleNoOp)
        {
            LabelTitle = DisplayControlContextMenu.ContextMenu_PaletteLabel;
        }

    }

    public class GenericPaletteContextMenuCommand : RelayCommandEx
    {
        public GenericPaletteContextMenuCommand(DisplayControl dc, string label, PaletteType type)
            : base(ExecuteGenericPalette(dc, type), CanExecuteGenericPalette(dc, type))
        {
            LabelTitle = label;
            // Each palette command gets its own new parent instance rather than sharing one.
            PopupMenuParent = new PaletteContextMenuCommand();
        }

        static CanExecuteHandler CanExecuteGenericPalette(DisplayControl dc, PaletteType type)
        {
            return (parameter) =>
            {
                ICheckableCommandParameter checkableCommandParameter = (ICheckableCommandParameter)parameter;
                // The item is checked only while the control's palette equals this item's type.
                // For example, the Rainbow item is checked when dc.Palette is PaletteType.Rainbow
                // and unchecked when it is Rainbow16Bit.
                checkableCommandParameter.IsChecked = (dc.Palette == type);
                return true;
            };
        }

        static ExecuteHandler ExecuteGenericPalette(DisplayControl dc, PaletteType type)
        {
            return (o) =>
            {
                // The palette is assigned first and the display is refreshed afterwards, so the
                // refresh draws with the new palette.
                dc.Palette = type;
                dc.RefreshDisplayControl(false);
            };
        }
    }

}
