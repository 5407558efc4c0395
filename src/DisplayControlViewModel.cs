/*
 * Connects DisplayControl to the panel runtime's control-reference mechanism. The factory is
 * exported under the control's full type name and obtains proxies and reference numbers from
 * ControlReferenceExports. The proxy's write-only Value property takes a number, treats it as the
 * address of flattened data, and unflattens it using UdrTypeDescriptor. It then copies the image
 * named by the resulting TagRefnum into the control's image and refreshes the display.
 */
using System;
using NationalInstruments.Controls;
using NationalInstruments.DataTypes;
using NationalInstruments.DataValues;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.PanelRuntime;

namespace NationalInstruments.VisionCommon
{
    [ExportControlReferenceProxyFactory("NationalInstruments.VisionCommon.DisplayControl")]
    public class DisplayControlProxyFactory : ControlReferenceProxyFactory<DisplayControlProxy>
    {
        public static new DisplayControlProxy FindOrCreateProxy(int modelId, IPanelExecutable executable)
        {
            return (DisplayControlProxy)ControlReferenceExports.FindOrCreateControlReference(modelId, executable);
        }

        public static new uint FindOrCreateProxyReference(int modelId, IPanelExecutable executable)
        {
            // The reference is converted to int and then reinterpreted as uint. In an unchecked
            // context a negative value wraps around, so -1 becomes 4294967295.
            return (uint)(int)ControlReferenceExports.FindOrCreateControlProxyInfo(modelId, executable).ControlReference;
        }
    }

    [HiddenInClassHierarchy]
    [HasLocalizableResources("DisplayControlProxy")]
    public sealed class DisplayControlProxy : DisplayControlBaseProxy
    {
        [GetTypeForDynamicPropertySymbol("UDRValueResolver")]
        public long Value
        {
            set
            {
                // Without a type descriptor the incoming value is dropped silently and nothing is
                // unflattened.
                if (string.IsNullOrEmpty(UdrTypeDescriptor))
                    return;

                // The long is wrapped as an IntPtr, so it is treated as a pointer to the flattened
                // data.
                var marshalledInput = _executionSupport.UnflattenToManagedData(UdrTypeDescriptor, new IntPtr(value));

                ForceInvokeSetter(() =>
                {
                    DisplayControl dc = ProxiedObject as DisplayControl;

                    if (marshalledInput != null)
                    {
                        string inputValue = ((TagRefnum)marshalledInput).Value;

                        // If the control's image handle is not valid (the check returns 0), the
                        // control's private image is first looked up by its GUID into that field
                        // by reference. This ensures the copy has a destination.
                        if (BitmapHelper.IDC_IsValidImage(dc.IDCGUIDImagePtr) == 0)
                        {
                            BitmapHelper.IDC_GetPrivateImageByName(dc.DisplayControlGUID, ref dc.IDCGUIDImagePtr);
                        }
                        BitmapHelper.IDC_CopyImage(inputValue, dc.IDCGUIDImagePtr);
                        dc.RefreshDisplayControl(false);
                    }
                }, nameof(Value));
            }
        }
    }
}
