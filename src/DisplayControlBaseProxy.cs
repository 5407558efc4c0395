/*
 * Exposes a display control to running panel code through a proxy: property reads go through
 * InvokeGetter, property writes through ForceInvokeSetter, and the two methods through
 * InvokeMethod, each acting on ProxiedObject cast to DisplayControl. Initialize must run first,
 * because it stores the execution support object and the type descriptor strings that the
 * marshalled properties depend on. Zoom, scroll bar, toolbar and information-panel settings map
 * one to one onto control members, with Visibility turned into bool where needed. Structured
 * values such as ROIs, ROI color, grid size, 16-bit display mapping and user palettes travel as a
 * native buffer address in a long. Getters build clusters and copy them out with
 * CopyToNativeBuffer, while setters unflatten the address into clusters, check the fields and
 * apply them to the control.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Design;
using NationalInstruments.DataTypes;
using NationalInstruments.DataValues;
using NationalInstruments.Diagram;
using NationalInstruments.Editor;
using NationalInstruments.Core;
using NationalInstruments.ReferencedPlugin;
using NationalInstruments.PanelRuntime;
using NationalInstruments.EditorPersistence;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Execution;
using NationalInstruments.BlockDiagram.Runtime;
using NationalInstruments.ParametricRuntime;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// This class is the surrogate in the panel for the given front panel control.
    /// </summary>
    [HasLocalizableResources("DisplayControlBaseProxy")]
    public class DisplayControlBaseProxy : ControlProxy
    {
        /// <summary>
        /// Converts between native buffers and managed clusters. It is cast from the owner's
        /// executable function in Initialize and used in both directions by every long-typed
        /// property, so those properties fail until Initialize has run.
        /// </summary>
        internal IDotNetExecutionSupport _executionSupport;

        /// <summary>
        /// Cluster layout for ROI data, shared by ROI and ROISignaling: a global rectangle plus an
        /// array of contour clusters. The same string goes to both CopyToNativeBuffer and
        /// UnflattenToManagedData, so the buffer layout matches the cluster built or read here.
        /// </summary>
        string _roiDataTypeDescriptor;
        /// <summary>
        /// Layout for the ROI color cluster, whose four byte fields are read and written in Red,
        /// Green, Blue, Alpha order.
        /// </summary>
        string _roiColorTypeDescriptor;
        /// <summary>
        /// Layout for the two-field X, Y grid size cluster.
        /// </summary>
        string _roiGridTypeDescriptor;
        /// <summary>
        /// Shared by UserPalette16Bit and UserPalette8Bit; the two properties differ only in their
        /// entry cap (65536 or 256), not in this descriptor.
        /// </summary>
        string _userDefinedPaletteTypeDescriptor;
        /// <summary>
        /// Layout for the four-field display mapping cluster: conversion method, minimum, maximum
        /// and shift count.
        /// </summary>
        string _displayMapping16BitTypeDescriptor;
        /// <summary>
        /// Read in Initialize like the other descriptors, but internal rather than private, so
        /// other classes in the assembly can read it.
        /// </summary>
        internal string UdrTypeDescriptor;
        
        #region Dynamic VI Passthrough
        
        /// <summary>
        /// Runs the base initialization first, then reads Owner and the control's attached
        /// properties. The order matters because Owner is used right after the base call.
        /// </summary>
        protected override void Initialize(NationalInstruments.Composition.ICompositionHost host, DependencyObject control, FrontPanelRuntimeOwner owner)
        {
            base.Initialize(host, control, owner);
            // A direct cast, so an ExecutableFunction that does not implement
            // IDotNetExecutionSupport throws InvalidCastException here, while a null one leaves
            // the field null until the first marshalled access fails.
            _executionSupport = (IDotNetExecutionSupport)Owner.ExecutableFunction;
            // Each descriptor is read once here. The marshalled properties use these cached
            // strings on every access and nothing in this class reassigns them, so later changes
            // to the attached properties are not picked up.
            _roiDataTypeDescriptor = DisplayControlRuntimeAttachedProperties.GetROIDataTypeDescriptor(control);
            _roiColorTypeDescriptor = DisplayControlRuntimeAttachedProperties.GetROIColorTypeDescriptor(control);
            _roiGridTypeDescriptor = DisplayControlRuntimeAttachedProperties.GetROIGridTypeDescriptor(control);
            _userDefinedPaletteTypeDescriptor = DisplayControlRuntimeAttachedProperties.GetUserDefinedPaletteTypeDescriptor(control);
            _displayMapping16BitTypeDescriptor = DisplayControlRuntimeAttachedProperties.GetDisplayMapping16BitTypeDescriptor(control);
            UdrTypeDescriptor = DisplayControlRuntimeAttachedProperties.GetUDRTypeDescriptor(control);
        }

        #region Properties
        
        /// <summary>
        /// ProxiedObject is cast with as, so if it is not a DisplayControl the member access throws
        /// NullReferenceException inside the action. Each setter passes its own property name as
        /// the last ForceInvokeSetter argument.
        /// </summary>
        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).HorizontalScrollBarVisibility); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).HorizontalScrollBarVisibility = value, "HorizontalScrollBarVisibility"); }
        }

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).VerticalScrollBarVisibility); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).VerticalScrollBarVisibility = value, "VerticalScrollBarVisibility"); }
        }

        /// <summary>
        /// Passed through unchecked; 1.0 is the exact level that Zoom100Percent tests for and sets.
        /// </summary>
        public double ZoomLevel
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ZoomLevel); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ZoomLevel = value, "ZoomLevel"); }
        }

        /// <summary>
        /// Reads true only when ZoomLevel equals 1.0 exactly, so 0.999 reads false. Writing true
        /// sets ZoomLevel to 1.0; writing false still goes through ForceInvokeSetter but leaves the
        /// zoom as it was.
        /// </summary>
        public bool Zoom100Percent
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ZoomLevel == 1.0); }
            set
            {
                ForceInvokeSetter(() =>
                {
                    DisplayControl displayControl = ProxiedObject as DisplayControl;
                    if (value)
                    {
                        displayControl.ZoomLevel = 1.0;
                    }
                }, "Zoom100Percent");
            }
        }

        /// <summary>
        /// Unsigned pass-through, so a negative count cannot be expressed through this property.
        /// </summary>
        public uint MaxContourCount
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).MaxContourCount); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).MaxContourCount = value, "MaxContourCount"); }
        }

        /// <summary>
        /// Reaches the toolbar through ToolbarReference rather than the control itself, like all
        /// the tool visibility flags below.
        /// </summary>
        public ToolbarTool SelectedTool
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ToolbarReference.SelectedTool); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ToolbarReference.SelectedTool = value, "SelectedTool"); }
        }

        /// <summary>
        /// Read-only; the text is taken as is from the information panel's InfoText and has no
        /// setter to change it.
        /// </summary>
        public string ImageInformationString
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ImageInformationReference.InfoText); }
        }

        /// <summary>
        /// Unlike the plain pass-throughs, the setter also calls RefreshDisplayControl(true) after
        /// changing Palette. It uses the ForceInvokeSetter overload with two extra true arguments,
        /// as the display mapping and user palette setters do.
        /// </summary>
        public PaletteType PaletteType
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).Palette); }
            set { ForceInvokeSetter(() =>
                {
                    (ProxiedObject as DisplayControl).Palette = value;
                    (ProxiedObject as DisplayControl).RefreshDisplayControl(true);
                }, true, true, "PaletteType");
            }
        }

        /// <summary>
        /// Each show flag toggles one item of ImageInformationReference and does not change the
        /// panel's own visibility, which ImageInformationVisible controls.
        /// </summary>
        public bool ShowImageSize
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ImageInformationReference.ShowImageSize); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ImageInformationReference.ShowImageSize = value, "ShowImageSize"); }
        }

        public bool ShowImageType
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ImageInformationReference.ShowImageType); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ImageInformationReference.ShowImageType = value, "ShowImageType"); }
        }

        public bool ShowPixelValue
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ImageInformationReference.ShowPixelValue); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ImageInformationReference.ShowPixelValue = value, "ShowPixelValue"); }
        }

        public bool ShowROIInfo
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ImageInformationReference.ShowROIInfo); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ImageInformationReference.ShowROIInfo = value, "ShowROIInfo"); }
        }

        public bool ShowZoomValue
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ImageInformationReference.ShowZoomValue); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ImageInformationReference.ShowZoomValue = value, "ShowZoomValue"); }
        }

        /// <summary>
        /// Writing true gives Visible and writing false gives Collapsed. The getter compares with
        /// Visible, so a panel that is Hidden reads false, and writing that false back makes it
        /// Collapsed.
        /// </summary>
        public bool ImageInformationVisible
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ImageInformationReference.Visibility == Visibility.Visible); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ImageInformationReference.Visibility = value ? Visibility.Visible : Visibility.Collapsed, "ImageInformationVisible"); }
        }

        /// <summary>
        /// Each tool flag through ZoomRectangularSelectionVisible uses the same Visible/Collapsed
        /// mapping as ImageInformationVisible, applied to one toolbar button.
        /// </summary>
        public bool AnnulusROIToolVisible
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ToolbarReference.AnnulusROIVisibility == Visibility.Visible); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ToolbarReference.AnnulusROIVisibility = value ? Visibility.Visible : Visibility.Collapsed, "AnnulusROIToolVisible"); }
        }
        
        public bool ClearROIToolVisible
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ToolbarReference.ClearROIVisibility == Visibility.Visible); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ToolbarReference.ClearROIVisibility = value ? Visibility.Visible : Visibility.Collapsed, "ClearROIToolVisible"); }
        }

        public bool ClosedFreehandROIToolVisible
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ToolbarReference.ClosedFreehandROIVisibility == Visibility.Visible); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ToolbarReference.ClosedFreehandROIVisibility = value ? Visibility.Visible : Visibility.Collapsed, "ClosedFreehandROIToolVisible"); }
        }        
        
        public bool EllipseROIToolVisible
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ToolbarReference.EllipseROIVisibility == Visibility.Visible); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ToolbarReference.EllipseROIVisibility = value ? Visibility.Visible : Visibility.Collapsed, "EllipseROIToolVisible"); }
        }

        public bool FreehandROIToolVisible
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ToolbarReference.FreehandROIVisibility == Visibility.Visible); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ToolbarReference.FreehandROIVisibility = value ? Visibility.Visible : Visibility.Collapsed, "FreehandROIToolVisible"); }
        }

        public bool LineROIToolVisible
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ToolbarReference.LineROIVisibility == Visibility.Visible); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ToolbarReference.LineROIVisibility = value ? Visibility.Visible : Visibility.Collapsed, "LineROIToolVisible"); }
        }

        public bool PanToolVisible
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ToolbarReference.PanVisibility == Visibility.Visible); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ToolbarReference.PanVisibility = value ? Visibility.Visible : Visibility.Collapsed, "PanToolVisible"); }
        }

        public bool PointROIToolVisible
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ToolbarReference.PointROIVisibility == Visibility.Visible); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ToolbarReference.PointROIVisibility = value ? Visibility.Visible : Visibility.Collapsed, "PointROIToolVisible"); }
        }

        public bool PolygonROIToolVisible
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ToolbarReference.PolygonROIVisibility == Visibility.Visible); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ToolbarReference.PolygonROIVisibility = value ? Visibility.Visible : Visibility.Collapsed, "PolygonROIToolVisible"); }
        }

        public bool PolylineROIToolVisible
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ToolbarReference.PolylineROIVisibility == Visibility.Visible); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ToolbarReference.PolylineROIVisibility = value ? Visibility.Visible : Visibility.Collapsed, "PolylineROIToolVisible"); }
        }

        public bool RectangleROIToolVisible
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ToolbarReference.RectangleROIVisibility == Visibility.Visible); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ToolbarReference.RectangleROIVisibility = value ? Visibility.Visible : Visibility.Collapsed, "RectangleROIToolVisible"); }
        }

        public bool RotatedRectangleROIToolVisible
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ToolbarReference.RotatedRectangleROIVisibility == Visibility.Visible); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ToolbarReference.RotatedRectangleROIVisibility = value ? Visibility.Visible : Visibility.Collapsed, "RotatedRectangleROIToolVisible"); }
        }

        public bool SaveImageToolVisible
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ToolbarReference.SaveImageVisibility == Visibility.Visible); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ToolbarReference.SaveImageVisibility = value ? Visibility.Visible : Visibility.Collapsed, "SaveImageToolVisible"); }
        }

        public bool SelectionToolVisible
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ToolbarReference.SelectionVisibility == Visibility.Visible); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ToolbarReference.SelectionVisibility = value ? Visibility.Visible : Visibility.Collapsed, "SelectionToolVisible"); }
        }

        public bool ZoomInToolVisible
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ToolbarReference.ZoomInVisibility == Visibility.Visible); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ToolbarReference.ZoomInVisibility = value ? Visibility.Visible : Visibility.Collapsed, "ZoomInToolVisible"); }
        }

        public bool ZoomOutToolVisible
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ToolbarReference.ZoomOutVisibility == Visibility.Visible); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ToolbarReference.ZoomOutVisibility = value ? Visibility.Visible : Visibility.Collapsed, "ZoomOutToolVisible"); }
        }

        public bool ZoomToFitToolVisible
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ToolbarReference.ZoomToFitVisibility == Visibility.Visible); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ToolbarReference.ZoomToFitVisibility = value ? Visibility.Visible : Visibility.Collapsed, "ZoomToFitToolVisible"); }
        }

        public bool ZoomToOneHundredToolVisible
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ToolbarReference.ZoomToOneHundredVisibility == Visibility.Visible); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ToolbarReference.ZoomToOneHundredVisibility = value ? Visibility.Visible : Visibility.Collapsed, "ZoomToOneHundredToolVisible"); }
        }

        public bool ZoomRectangularSelectionVisible
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ToolbarReference.ZoomRectangularSelectionVisibility == Visibility.Visible) ; }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ToolbarReference.ZoomRectangularSelectionVisibility = value ? Visibility.Visible : Visibility.Collapsed, "ZoomRectangularSelectionVisible"); }
        }

        /// <summary>
        /// Sets only ToolbarReference.Visibility; this setter leaves the per-tool flags above
        /// untouched.
        /// </summary>
        public bool ToolbarVisible
        {
            get { return InvokeGetter(() => (ProxiedObject as DisplayControl).ToolbarReference.Visibility == Visibility.Visible); }
            set { ForceInvokeSetter(() => (ProxiedObject as DisplayControl).ToolbarReference.Visibility = value ? Visibility.Visible : Visibility.Collapsed, "ToolbarVisible"); }
        }

        /// <summary>
        /// ROI set exchanged as the address of a native buffer laid out by _roiDataTypeDescriptor:
        /// a global rectangle followed by an array of contour clusters, each holding ID, type and
        /// coordinates.
        /// </summary>
        [CustomDiagramTypeId("ROIDataResolver")]
        public long ROI
        {
            get 
            {
                // Converts the control's legacy descriptor into that cluster shape, copies it into
                // a native buffer and returns the buffer address as the property value.
                return InvokeGetter(() =>
                {
                    Legacy.ROIDescriptor roiDescriptor = (ProxiedObject as DisplayControl).GetLegacyROIDescriptor();

                    IList<ICluster> contours = new List<ICluster>();
                    // A descriptor with null contours yields an empty contour array instead of a
                    // null field, so the cluster always carries both fields.
                    if (roiDescriptor.contours != null)
                    {
                        for (int index = 0, count = roiDescriptor.contours.Count; index < count; index++)
                        {
                            // Field order must match the indexes the setter reads back: 0 is ID, 1
                            // is type and 2 is coordinates.
                            ICluster coordinatesCluster = new DynamicCluster(new[] { "ID", "Type", "Coordinates" },
                                new object[] 
                            {
                               roiDescriptor.contours[index].contourType,      //Contour ID
                               roiDescriptor.contours[index].roiType,          //Type of ROI
                               roiDescriptor.contours[index].points            //Coordinates of the contour
                            });
                            contours.Add(coordinatesCluster);
                        }
                    }

                    // The rectangle and contour array sit at indexes 0 and 1, the same indexes the
                    // setter reads.
                    ICluster roiCluster = new DynamicCluster(new[] { "Global Rectangle", "Contours" },
                        new Object[] { roiDescriptor.globalRect, contours });

                    // ToInt64 keeps the full pointer on 64-bit processes, where converting to a
                    // 32-bit int would truncate the address.
                    IntPtr buffer = _executionSupport.CopyToNativeBuffer(_roiDataTypeDescriptor, roiCluster);
                    return buffer.ToInt64();
                });
            }
            set
            {
                // The long is reinterpreted as a pointer and unflattened before ForceInvokeSetter
                // is called, so the action captures only the managed cluster. A result that is not
                // an ICluster makes the action do nothing.
                ICluster marshalledInput = _executionSupport.UnflattenToManagedData(_roiDataTypeDescriptor, (IntPtr)(value)) as ICluster;

                ForceInvokeSetter(() =>
                {
                    if (marshalledInput != null)
                    {
                        DisplayControl displayControl = ProxiedObject as DisplayControl;
                        Legacy.ROIDescriptor roiDescriptor = new Legacy.ROIDescriptor();

                        // The as casts turn a field of the wrong type into null instead of
                        // throwing, and a null field leads to the delete-all branch below.
                        int[] globalRect = marshalledInput[0] as Int32[];                      //Coordinates of the Global Rectangle
                        var contours = marshalledInput[1] as ClusterFieldCollection;
 
                        if (globalRect != null)
                        {
                            roiDescriptor.globalRect = new List<int>(globalRect.Length);
                            for (int index = 0; index < globalRect.Length; index++)
                            {
                                roiDescriptor.globalRect.Add(globalRect[index]);
                            }
                        }

                        // A null or wrongly typed contour array leaves roiDescriptor.contours
                        // unset and also ends in deleting all ROIs.
                        if (contours != null)
                        {
                            var contoursCount = contours.Count;
                            // Capacity is the incoming count, but null entries are skipped, so the
                            // list can come out shorter; for example, three entries with the
                            // middle one null give two contours.
                            roiDescriptor.contours = new List<Legacy.Contour>(contoursCount);
                            for (int index = 0; index < contoursCount; index++)
                            {
                                if (contours[index] != null)
                                {
                                    Legacy.Contour roiContour = new Legacy.Contour();
                                    // The casts to uint require the ID and type fields to hold
                                    // uint values; any other type makes the setter action throw.
                                    roiContour.contourType = (uint)contours[index][0];              //Contour ID
                                    roiContour.roiType = (uint)contours[index][1];                  //Type of ROI
                                    // A contour with missing or wrongly typed coordinates is still
                                    // added, with points left as the Contour constructor set them.
                                    int[] coordinates = contours[index][2] as Int32[];              //Coordinates of the contour
                                    if (coordinates != null)
                                    {
                                        roiContour.points = new List<int>(coordinates.Length);
                                        for (int index2 = 0; index2 < coordinates.Length; index2++)
                                        {
                                            roiContour.points.Add(coordinates[index2]);
                                        }
                                    }

                                    roiDescriptor.contours.Add(roiContour);
                                }
                            }
                        }
                        // Both parts must be present to rebuild. An empty but non-null contour
                        // array still takes this branch and passes a descriptor with no contours.
                        // ROI passes false here, whereas ROISignaling passes true.
                        if (globalRect != null && contours != null)
                        {
                            displayControl.CreateROIsFromROIDescriptor(roiDescriptor, false);
                        }
                        else
                        {
                            //if globalRect == null or contours == null just delete all ROIs.
                            displayControl.DeleteAllROIsNoEvent();
                        }
                    }
                }
                , "ROI");
            }
        }

        /// <summary>
        /// Write-only counterpart of ROI's setter with identical parsing. It differs only in
        /// passing true to CreateROIsFromROIDescriptor and in calling DeleteAllROIs instead of
        /// DeleteAllROIsNoEvent, so any change to the parsing in one setter must be mirrored in the
        /// other.
        /// </summary>
        [CustomDiagramTypeId("ROIDataResolver")]
        public long ROISignaling
        {
            set
            {
                // Uses the same ROI descriptor as ROI, so a buffer read from ROI can be written
                // back through this property.
                ICluster marshalledInput = _executionSupport.UnflattenToManagedData(_roiDataTypeDescriptor, (IntPtr)(value)) as ICluster;

                ForceInvokeSetter(() =>
                {
                    if (marshalledInput != null)
                    {
                        DisplayControl displayControl = ProxiedObject as DisplayControl;
                        Legacy.ROIDescriptor roiDescriptor = new Legacy.ROIDescriptor();

                        int[] globalRect = marshalledInput[0] as Int32[];                  //Coordinates of the Global Rectangle
                        var contours = marshalledInput[1] as ClusterFieldCollection;

                        if (globalRect != null)
                        {
                            roiDescriptor.globalRect = new List<int>(globalRect.Length);
                            for (int index = 0; index < globalRect.Length; index++)
                            {
                                roiDescriptor.globalRect.Add(globalRect[index]);
                            }
                        }

                        if (contours != null)
                        {
                            var contoursCount = contours.Count;
                            roiDescriptor.contours = new List<Legacy.Contour>(contoursCount);
                            for (int index = 0; index < contoursCount; index++)
                            {
                                if (contours[index] != null)
                                {
                                    Legacy.Contour roiContour = new Legacy.Contour();
                                    roiContour.contourType = (uint)contours[index][0];              //Contour ID
                                    roiContour.roiType = (uint)contours[index][1];                  //Type of ROI
                                    int[] coordinates = contours[index][2] as Int32[];              //Coordinates of the contour
                                    if (coordinates != null)
                                    {
                                        roiContour.points = new List<int>(coordinates.Length);
                                        for (int index2 = 0; index2 < coordinates.Length; index2++)
                                        {
                                            roiContour.points.Add(coordinates[index2]);
                                        }
                                    }

                                    roiDescriptor.contours.Add(roiContour);
                                }
                            }
                        }

                        if (globalRect != null && contours != null)
                        {
                            displayControl.CreateROIsFromROIDescriptor(roiDescriptor, true);
                        }
                        else
                        {
                            //if globalRect == null or contours == null just delete all ROIs.
                            displayControl.DeleteAllROIs();
                        }
                    }
                }
                , "ROISignaling");
            }
        }

        /// <summary>
        /// Color of normal ROIs, exchanged as a four-byte cluster in Red, Green, Blue, Alpha order.
        /// </summary>
        [CustomDiagramTypeId("ROIColorResolver")]
        public long ROIColor
        {
            get
            {
                return InvokeGetter(() =>
                {
                    // Only a solid brush can be expressed as one color; any other brush type, or
                    // no brush, makes the getter throw NotImplementedException.
                    var brush = (ProxiedObject as DisplayControl).ROINormalBrush as SolidColorBrush;
                    if(brush == null)
                    {
                        throw new NotImplementedException("ROI Color has only been implemented for SolidColorBrush");
                    }
                    // Alpha is placed last here, while Color.FromArgb in the setter takes it
                    // first, so the setter reorders the fields.
                    ICluster roiColorCluster = new DynamicCluster(new[] { "Red", "Green", "Blue", "Alpha" },
                        new Object[] { brush.Color.R, brush.Color.G, brush.Color.B, brush.Color.A });

                    IntPtr buffer = _executionSupport.CopyToNativeBuffer(_roiColorTypeDescriptor, roiColorCluster);
                    return buffer.ToInt64();
                });
            }
            set
            {
                // Unflattened before the setter action, as in ROI, so the action captures only the
                // managed cluster.
                ICluster marshalledInput = _executionSupport.UnflattenToManagedData(_roiColorTypeDescriptor, (IntPtr)(value)) as ICluster;

                ForceInvokeSetter(() =>
                {
                    if (marshalledInput != null)
                    {
                        DisplayControl displayControl = ProxiedObject as DisplayControl;
                        // All four channels must be present; if any one is missing, the brush is
                        // left unchanged instead of being filled with defaults.
                        if(marshalledInput[0] != null && marshalledInput[1] != null && marshalledInput[2] != null && marshalledInput[3] != null)
                        {
                            // Field 3 moves to the front as alpha: fields (255, 128, 0, 200) give
                            // A=200, R=255, G=128, B=0. The Byte casts require byte-typed fields.
                            var color = Color.FromArgb(((Byte)marshalledInput[3]), ((Byte)marshalledInput[0]), ((Byte)marshalledInput[1]), ((Byte)marshalledInput[2]));
                            // Assigning a new SolidColorBrush means the getter's SolidColorBrush
                            // check passes after any successful set.
                            displayControl.ROINormalBrush = new SolidColorBrush(color);
                        }
                    }
                }
                , "ROIColor");
            }
        }

        /// <summary>
        /// Grid spacing for ROIs, exchanged as an X, Y cluster of the control's ROIGridSizeX and
        /// ROIGridSizeY.
        /// </summary>
        [CustomDiagramTypeId("ROIGridSizeResolver")]
        public long ROIGridSize
        {
            get
            {
                return InvokeGetter(() =>
                {
                    // Both values are read inside one getter action and returned together in one
                    // cluster.
                    var x = (ProxiedObject as DisplayControl).ROIGridSizeX;
                    var y = (ProxiedObject as DisplayControl).ROIGridSizeY;
               
                    ICluster roiGridSizeCluster = new DynamicCluster(new[] { "X", "Y" },
                        new Object[] { x, y });
                
                    IntPtr buffer = _executionSupport.CopyToNativeBuffer(_roiGridTypeDescriptor, roiGridSizeCluster);
                    return buffer.ToInt64();
                });
            }
            set
            {
                // A result that is not an ICluster, including a failed unflatten, skips the update
                // entirely.
                ICluster marshalledInput = _executionSupport.UnflattenToManagedData(_roiGridTypeDescriptor, (IntPtr)(value)) as ICluster;

                ForceInvokeSetter(() =>
                {
                    if (marshalledInput != null)
                    {
                        DisplayControl displayControl = ProxiedObject as DisplayControl;
                        // A half-filled cluster changes neither size, so X and Y are always
                        // updated together.
                        if (marshalledInput[0] != null && marshalledInput[1] != null)
                        {
                            // The UInt32 casts require uint fields; the values are not range
                            // checked, so 0 is applied as given.
                            displayControl.ROIGridSizeX = (UInt32)marshalledInput[0];
                            displayControl.ROIGridSizeY = (UInt32)marshalledInput[1];
                        }
                    }
                }
                , "ROIGridSize");
            }
        }

        /// <summary>
        /// Mapping from 16-bit pixels to display values, exchanged as a cluster of method, minimum,
        /// maximum and shift count. The control stores five base methods with an added offset and a
        /// flag, and this getter and setter convert between that stored form and the plain method
        /// seen in the cluster.
        /// </summary>
        [CustomDiagramTypeId("DisplayMapping16BitResolver")]
        public long DisplayMapping16Bit
        {
            get 
            {
                return InvokeGetter(() => 
                {
                    DisplayControl displayControl = (ProxiedObject as DisplayControl);

                    // The switch runs on the stored value, before the offset is removed further
                    // down.
                    DisplayMappingConversionMethodChoice conversionMethod = displayControl.DisplayMappingConversionMethod;
                   
                    // Minimum, maximum and shifts start at 0, and only the fields that belong to
                    // the stored method are filled; every other method reports all three as 0.
                    int zero = 0;
                    int max = 0;
                    int shifts = 0;
                    
                    switch(conversionMethod)
                    {
                        // Percentage form, where the setter only ever stores values from 0 to 100
                        // with minimum not above maximum.
                        case DisplayMappingConversionMethodChoice.DisplayMapGivenRangeToFull8Bit:
                            max = displayControl.DisplayMappingGivenPercentageMapTo255;
                            zero = displayControl.DisplayMappingGivenPercentageMapToZero;
                            break;
                        // Pixel-value form, where the setter only ever stores values from -32768
                        // to 32767 with minimum not above maximum.
                        case DisplayMappingConversionMethodChoice.DisplayMapRangeToFull8Bit:
                            max = displayControl.DisplayMappingGivenRangeMapTo255;
                            zero = displayControl.DisplayMappingGivenRangeMapToZero;
                            break;
                        // Only the LSB is reported, because the setter always stores the MSB as
                        // LSB + 7, so the MSB adds no information.
                        case DisplayMappingConversionMethodChoice.DisplayMapByShifting:
                            shifts = displayControl.DisplayMappingDownshiftLSB;
                            break;
                        case DisplayMappingConversionMethodChoice.DisplayMapAbsoluteValue:
                        case DisplayMappingConversionMethodChoice.DisplayMapLowEdgeToZero:
                        case DisplayMappingConversionMethodChoice.DisplayMapHighEdgeTo255:
                        default:
                            break;
                    }

                    // Undoes the setter's encoding: when the flag is set and the stored method is
                    // at or above DisplayMapAbsoluteValueForSpecifiedBitDepth, that member's value
                    // is subtracted. For example, a stored DisplayMapLowEdgeToZero plus the offset
                    // reports DisplayMapLowEdgeToZero. Without the flag, the stored value is
                    // reported unchanged.
                    if (displayControl.DisplayMappingApplyWhenBitDepthZero && 
                        displayControl.DisplayMappingConversionMethod >= DisplayMappingConversionMethodChoice.DisplayMapAbsoluteValueForSpecifiedBitDepth)
                    {
                        conversionMethod = (DisplayMappingConversionMethodChoice)(displayControl.DisplayMappingConversionMethod - DisplayMappingConversionMethodChoice.DisplayMapAbsoluteValueForSpecifiedBitDepth);
                    }

                    // Minimum takes zero and Maximum takes max, matching the indexes 1 and 2 that
                    // the setter reads them from.
                    ICluster displayMapping16BitCluster = new DynamicCluster(new[] { "Conversion Method", 
                                                                                     "Minimum Value",
                                                                                     "Maximum Value",
                                                                                     "Number of Shifts"},
                                                                                     new Object[] {conversionMethod, zero, max, shifts });

                    IntPtr buffer = _executionSupport.CopyToNativeBuffer(_displayMapping16BitTypeDescriptor, displayMapping16BitCluster);
                    return buffer.ToInt64();
                });
            }
            set 
            {      
                // A result that is not an ICluster skips the whole update, including the refresh.
                ICluster marshalledInput = _executionSupport.UnflattenToManagedData(_displayMapping16BitTypeDescriptor, (IntPtr)(value)) as ICluster;
                
                ForceInvokeSetter(() => 
                {                      
                    if (marshalledInput != null)
                    {
                        DisplayControl displayControl = ProxiedObject as DisplayControl;
                        // The method changes only if field 0 is present and is a defined enum
                        // value; otherwise the switch below runs on the control's current method.
                        // The (int) cast requires field 0 to hold an int.
                        if (marshalledInput[0] != null && Enum.IsDefined(typeof(DisplayMappingConversionMethodChoice), (int)marshalledInput[0]) )
                        {
                            displayControl.DisplayMappingConversionMethod = (DisplayMappingConversionMethodChoice)(int)marshalledInput[0];
                        }

                        var zero = 0;
                        var max = 0;

                        // Cleared before every switch so that only the five base methods below end
                        // up flagged; every other method is stored without the flag.
                        displayControl.DisplayMappingApplyWhenBitDepthZero = false;
                        switch (displayControl.DisplayMappingConversionMethod)
                        {
                            // The minimum, maximum and shift fields are ignored for these five
                            // methods.
                            case DisplayMappingConversionMethodChoice.DisplayMapAbsoluteValue:
                            case DisplayMappingConversionMethodChoice.DisplayMapLowEdgeToZero:
                            case DisplayMappingConversionMethodChoice.DisplayMapHighEdgeTo255:
                            case DisplayMappingConversionMethodChoice.DisplayMapGivenRange32768To255:
                            case DisplayMappingConversionMethodChoice.DisplayMapDownshiftBits:
                                displayControl.DisplayMappingApplyWhenBitDepthZero = true;
                                // The setter adds DisplayMapAbsoluteValueForSpecifiedBitDepth (12)
                                // to these five base methods and sets
                                // DisplayMappingApplyWhenBitDepthZero, while the getter undoes
                                // this by subtracting the same member.
                                displayControl.DisplayMappingConversionMethod = displayControl.DisplayMappingConversionMethod + (int)DisplayMappingConversionMethodChoice.DisplayMapAbsoluteValueForSpecifiedBitDepth;
                                break;
                            // Each bound starts at its default (0 and 100) and takes the input
                            // only if the input lies within 0 to 100. The pair is written only if
                            // minimum is not above maximum: inputs 20 and 150 store 20 and 100,
                            // while inputs 80 and 30 change nothing.
                            case DisplayMappingConversionMethodChoice.DisplayMapGivenRangeToFull8Bit:
                                zero = 0;
                                max = 100;
                                if (marshalledInput[1] != null && (int)marshalledInput[1] >= 0 && (int)marshalledInput[1] <= 100)
                                {
                                    zero = (int)marshalledInput[1];
                                }
                                if (marshalledInput[2] != null && (int)marshalledInput[2] >= 0 && (int)marshalledInput[2] <= 100)
                                {
                                    max = (int)marshalledInput[2];
                                }

                                if (zero <= max)
                                {
                                    displayControl.DisplayMappingGivenPercentageMapTo255 = max;
                                    displayControl.DisplayMappingGivenPercentageMapToZero = zero;
                                }
                                break;
                            // Same rule over -32768 to 32767, with those limits as the defaults:
                            // inputs -100 and 40000 store -100 and 32767.
                            case DisplayMappingConversionMethodChoice.DisplayMapRangeToFull8Bit:
                                zero = -32768;
                                max = 32767;
                                if (marshalledInput[1] != null && (int)marshalledInput[1] >= -32768 && (int)marshalledInput[1] <= 32767)
                                {
                                    zero = (int)marshalledInput[1];
                                }
                                if (marshalledInput[2] != null && (int)marshalledInput[2] >= -32768 && (int)marshalledInput[2] <= 32767)
                                {
                                    max = (int)marshalledInput[2];
                                }
                                if (zero <= max)
                                {
                                    displayControl.DisplayMappingGivenRangeMapTo255 = max;
                                    displayControl.DisplayMappingGivenRangeMapToZero = zero;
                                }
                                break;
                            case DisplayMappingConversionMethodChoice.DisplayMapByShifting:
                                // Shift counts from 0 to 8 are accepted, and the MSB is set 7
                                // above the LSB so the LSB to MSB span covers 8 positions; for
                                // example, 4 shifts store LSB 4 and MSB 11. A missing or
                                // out-of-range count leaves both unchanged.
                                if (marshalledInput[3] != null && (int)marshalledInput[3] >= 0 && (int)marshalledInput[3] <= 8)
                                {
                                    int shifts = (int)marshalledInput[3];
                                    displayControl.DisplayMappingDownshiftLSB = shifts;
                                    displayControl.DisplayMappingDownshiftMSB = shifts + 7;
                                }
                                break;
                            // This method takes no stored parameters, so only the method and the
                            // cleared flag change.
                            case DisplayMappingConversionMethodChoice.DisplayMapEachImage:
                                break;
                        }

                        // Runs for every non-null input, even when nothing above changed. It
                        // passes false, where the palette setters pass true.
                        displayControl.RefreshDisplayControl(false);
                    }
                }
                , true, true, "DisplayMapping16Bit"); 
            }           
        }

        /// <summary>
        /// User palette of up to 65536 entries, exchanged as an array of Red, Green, Blue byte
        /// clusters.
        /// </summary>
        [CustomDiagramTypeId("UserPaletteResolver")]
        public long UserPalette16Bit
        {
            get
            {
                return InvokeGetter(() =>
                {
                    // If the control has no palette, this stays null and null is handed to
                    // CopyToNativeBuffer instead of an empty collection.
                    ClusterFieldCollection userPaletteClusterFieldCollection = null;
                    var userPalette = (ProxiedObject as DisplayControl).UserDefinedPalette16Bit;
                    if (userPalette != null)
                    {
                        int length = userPalette.Length;
                        // Entries beyond 65536 are dropped, so a 70000-entry palette exports only
                        // its first 65536.
                        if (length > 65536)
                        {
                            length = 65536;
                        }

                        userPaletteClusterFieldCollection = new ClusterFieldCollection(length);
                        for (int index = 0; index < length; index++)
                        {
                            ICluster userPaletteCluster = new DynamicCluster(new[] { "Red", "Green", "Blue" },
                                new Object[] { userPalette[index].Red, userPalette[index].Green, userPalette[index].Blue });
                            userPaletteClusterFieldCollection.SetCluster(index, userPaletteCluster);
                        }
                    }

                    IntPtr buffer = _executionSupport.CopyToNativeBuffer(_userDefinedPaletteTypeDescriptor, userPaletteClusterFieldCollection);
                    return buffer.ToInt64();
                });
            }

            set
            {
                // Unflattened as an array of clusters; any other result skips the update and the
                // refresh.
                ClusterFieldCollection marshalledInput = _executionSupport.UnflattenToManagedData(_userDefinedPaletteTypeDescriptor, (IntPtr)(value)) as ClusterFieldCollection;

                ForceInvokeSetter(() =>
                {
                    if (marshalledInput != null)
                    {
                        DisplayControl displayControl = ProxiedObject as DisplayControl;
                        // The length comes from ClusterCapacity, capped at 65536. Each slot up to
                        // that length is read with GetCluster and its three fields are cast to
                        // Byte.
                        int length = marshalledInput.ClusterCapacity;
                        if (length > 65536)
                        {
                            length = 65536;
                        }
                        RGB[] userPalette = new RGB[length];
                        for (int index = 0; index < length; index++)
                        {
                            ICluster userPaletteCluster = marshalledInput.GetCluster(index);
                            userPalette[index].Red = (Byte)userPaletteCluster[0];
                            userPalette[index].Green = (Byte)userPaletteCluster[1];
                            userPalette[index].Blue = (Byte)userPaletteCluster[2];
                        }
                        // The new array replaces the whole palette, so a shorter input shrinks it;
                        // the display is then refreshed with true.
                        displayControl.UserDefinedPalette16Bit = userPalette;
                        displayControl.RefreshDisplayControl(true);
                    }
                }
                , true, true, "UserPalette16Bit");
            }
        }

        /// <summary>
        /// Same as UserPalette16Bit but capped at 256 entries and backed by UserDefinedPalette8Bit,
        /// with the same shared descriptor.
        /// </summary>
        [CustomDiagramTypeId("UserPaletteResolver")]
        public long UserPalette8Bit
        {
            get
            {
                return InvokeGetter(() =>
                {
                    ClusterFieldCollection userPaletteClusterFieldCollection = null;
                    var userPalette = (ProxiedObject as DisplayControl).UserDefinedPalette8Bit;
                    if (userPalette != null)
                    {
                        int length = userPalette.Length;
                        // A 300-entry palette exports only its first 256 entries.
                        if (length > 256)
                        {
                            length = 256;
                        }

                        userPaletteClusterFieldCollection = new ClusterFieldCollection(length);
                        for (int index = 0; index < length; index++)
                        {
                            ICluster userPaletteCluster = new DynamicCluster(new[] { "Red", "Green", "Blue" },
                                new Object[] { userPalette[index].Red, userPalette[index].Green, userPalette[index].Blue });
                            userPaletteClusterFieldCollection.SetCluster(index, userPaletteCluster);
                        }
                    }

                    IntPtr buffer = _executionSupport.CopyToNativeBuffer(_userDefinedPaletteTypeDescriptor, userPaletteClusterFieldCollection);
                    return buffer.ToInt64();
                });
            }

            set
            {
                // Unflattened as an array of clusters; any other result skips the update and the
                // refresh.
                ClusterFieldCollection marshalledInput = _executionSupport.UnflattenToManagedData(_userDefinedPaletteTypeDescriptor, (IntPtr)(value)) as ClusterFieldCollection;

                ForceInvokeSetter(() =>
                {
                    if (marshalledInput != null)
                    {
                        DisplayControl displayControl = ProxiedObject as DisplayControl;
                        // The cap here is 256, so a 1000-entry input keeps only its first 256
                        // clusters.
                        int length = marshalledInput.ClusterCapacity;
                        if (length > 256)
                        {
                            length = 256;
                        }
                        RGB[] userPalette = new RGB[length];
                        for (int index = 0; index < length; index++)
                        {
                            ICluster userPaletteCluster = marshalledInput.GetCluster(index);
                            userPalette[index].Red = (Byte)userPaletteCluster[0];
                            userPalette[index].Green = (Byte)userPaletteCluster[1];
                            userPalette[index].Blue = (Byte)userPaletteCluster[2];
                        }
                        // Replaces the whole 8-bit palette and refreshes with true, as the 16-bit
                        // setter does.
                        displayControl.UserDefinedPalette8Bit = userPalette;
                        displayControl.RefreshDisplayControl(true);
                    }
                }
                , true, true, "UserPalette8Bit");
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Copies the control's last event data into the out parameters. All four are assigned on
        /// every path, and the arrays are never null.
        /// </summary>
        public void GetLastEvent(uint input, out int type, out int tool, out int[] coordinates, out float[] otherParameters)
        {
            Legacy.LastEventData lastEvent = new Legacy.LastEventData();
            // The lambda assigns the captured local, replacing the placeholder instance with
            // GetLastEventData; the outputs below come from whatever the local holds after
            // InvokeMethod returns.
            InvokeMethod( () => lastEvent = (ProxiedObject as DisplayControl).GetLastEventData );
            if (lastEvent != null)
            {
                type = lastEvent.type;
                tool = lastEvent.tool;
                // Lists are copied into new arrays, and a missing list becomes an empty array.
                if(lastEvent.coordinates != null)
                    coordinates = lastEvent.coordinates.ToArray();
                else
                    coordinates = new int[0];

                if (lastEvent.otherParameters != null)
                    otherParameters = lastEvent.otherParameters.ToArray();
                else
                    otherParameters = new float[0];
            }
            else
            {
                // When there is no event data, the result is type 0, tool 0 and two empty arrays.
                type = 0;
                tool = 0; 
                coordinates = new int[0];
                otherParameters  = new float[0];
            }
        }
       
        /// <summary>
        /// Removes every ROI with the same DeleteAllROIsNoEvent call as ROI's missing-part branch,
        /// not the DeleteAllROIs call that ROISignaling uses.
        /// </summary>
        public void ClearROI()
        {
            InvokeMethod( () => (ProxiedObject as DisplayControl).DeleteAllROIsNoEvent() );
        }

        #endregion

#endregion
    }
}
