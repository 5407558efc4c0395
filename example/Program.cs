// Does the host's part with the stand-ins of stubs/: a window holding one display control, a panel
// executable holding the control, and the control's proxy used as running code uses it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NationalInstruments.DataValues;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.PanelRuntime;
using NationalInstruments.VisionCommon;

static class Program
{
    /// <summary>
    /// WPF needs Main to run on a single-threaded apartment thread.
    /// </summary>
    [STAThread]
    static void Main()
    {
        var display = new DisplayControl();
        // Attaches to the control the names of the data types used for its values, such as the ROI
        // and the image.
        DisplayControlRuntimeAttachedProperties.SetROIDataTypeDescriptor(display, "ROI");
        DisplayControlRuntimeAttachedProperties.SetROIColorTypeDescriptor(display, "ROIColor");
        DisplayControlRuntimeAttachedProperties.SetROIGridTypeDescriptor(display, "ROIGrid");
        DisplayControlRuntimeAttachedProperties.SetUserDefinedPaletteTypeDescriptor(display, "UserPalette");
        DisplayControlRuntimeAttachedProperties.SetDisplayMapping16BitTypeDescriptor(display, "DisplayMapping16Bit");
        DisplayControlRuntimeAttachedProperties.SetUDRTypeDescriptor(display, "Image");
        DisplayControlContextMenu.SetAttachContextMenu(display, true);
        ROIValueChangedEventBehavior.SetBehavior(display, new ROIValueChangedEventBehavior());
        // Prints every event with each public field of its data, read by reflection and formatted.
        FrontPanelRuntimeOwner.EventOccurred += (source, eventId, data) => Console.WriteLine("event " + eventId + ": "
            + string.Join(", ", data.GetType().GetFields().Select(field => field.Name + " = " + DynamicCluster.Format(field.GetValue(data)))));

        var executionSupport = new DotNetExecutionSupport();
        var panel = new PanelExecutable(new FrontPanelRuntimeOwner(executionSupport));
        panel.AddControl(1, display);
        // The id 1 matches the one the control was added to the panel under.
        DisplayControlProxy proxy = DisplayControlProxyFactory.FindOrCreateProxy(1, panel);
        Console.WriteLine("proxy " + proxy.GetType().Name + ", reference " + DisplayControlProxyFactory.FindOrCreateProxyReference(1, panel));

        IntPtr image = IntPtr.Zero;
        BitmapHelper.IDC_GetPrivateImageByName("Gradient", ref image);
        // Fills 256 x 256 pixels with (x + y) / 2, where x = index % 256 and y = index / 256, so
        // values run from 0 to 255; index 257 is (1, 1) with value 1.
        BitmapHelper.IDC_SetImage(image, 256, 256, 8, Enumerable.Range(0, 256 * 256).Select(index => (index % 256 + index / 256) / 2).ToArray());
        // The value is handed over as the address of a native buffer holding a reference to the
        // image by its name.
        proxy.Value = executionSupport.CopyToNativeBuffer("Image", new TagRefnum("Gradient")).ToInt64();

        var contours = new List<ICluster>
        {
            new DynamicCluster(new[] { "ID", "Type", "Coordinates" }, new object[] { 1u, (uint)ToolbarTool.RectangleROI, new[] { 20, 20, 120, 90 } }),
            new DynamicCluster(new[] { "ID", "Type", "Coordinates" }, new object[] { 2u, (uint)ToolbarTool.EllipseROI, new[] { 140, 100, 230, 200 } })
        };
        // The global rectangle spans both contours: left 20, top 20, right 230, bottom 200.
        var roi = new DynamicCluster(new[] { "Global Rectangle", "Contours" }, new object[] { new[] { 20, 20, 230, 200 }, contours });
        proxy.ROI = executionSupport.CopyToNativeBuffer("ROI", roi).ToInt64();
        // Reads the ROI value back through the proxy and prints it.
        Console.WriteLine("ROI: " + executionSupport.UnflattenToManagedData("ROI", new IntPtr(proxy.ROI)));
        proxy.PaletteType = PaletteType.Rainbow;

        Console.WriteLine("Draw or delete ROIs in the window; their events are printed here.");
        // Run blocks until the window is closed.
        new Application().Run(new Window { Title = "Display control", Content = display, Width = 800, Height = 600 });
    }
}
