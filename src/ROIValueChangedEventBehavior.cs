/*
 * Forwards a DisplayControl's ROIValueChanged events to the event framework of
 * EventBehaviorManager. Assigning an instance through the attached Behavior property binds it to
 * the element, and for a DisplayControl it subscribes to ROIValueChanged. On each change, the new
 * and old ROI descriptors are converted into nested DynamicClusters. These are packed with the
 * tool, coordinates and other parameters from the last event data, and raised through
 * OccurEventAsync without waiting for completion.
 */
using System;
using System.Collections.Generic;

using NationalInstruments.Core;
using NationalInstruments.PanelRuntime;
using NationalInstruments.DataTypes.Primitives;
using System.Windows;
using NationalInstruments;
using NationalInstruments.Net;
using NationalInstruments.DataValues;

namespace NationalInstruments.VisionCommon
{
    public class ROIValueChangedEventBehavior : EventBehaviorManager
    {
        /// <summary>
        /// This struct is the payload passed to OccurEventAsync for each ROI change.
        /// </summary>
        struct ROIValueChangedEventNativeData
        {
            public DynamicCluster newROI;
            public DynamicCluster oldROI;
            public int tool;
            public List<int> coords;
            public List<float> otherParams;
        }

        public ROIValueChangedEventBehavior() { }

        public static readonly DependencyProperty BehaviorProperty =
            DependencyProperty.RegisterAttached(
                "Behavior",
                typeof(ROIValueChangedEventBehavior),
                typeof(ROIValueChangedEventBehavior),
                new FrameworkPropertyMetadata(null, HandleBehaviorChanged));


        public static void SetBehavior(DependencyObject visual, ROIValueChangedEventBehavior behavior)
        {
            visual.SetValue(BehaviorProperty, behavior);
        }

        public static ROIValueChangedEventBehavior GetBehavior(DependencyObject visual)
        {
            return visual.GetValue(BehaviorProperty) as ROIValueChangedEventBehavior;
        }

        static void HandleBehaviorChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            DependencyObject visual = sender as DependencyObject;

            ROIValueChangedEventBehavior newBehavior = e.NewValue as ROIValueChangedEventBehavior;

            // A null new value is ignored, so clearing the property does not unbind anything here.
            if (visual != null && newBehavior != null)
            {
                newBehavior.BindToTarget(visual);
            }
        }

        protected override void BindToTarget(DependencyObject target)
        {
            base.BindToTarget(target);

            DisplayControl displayControl = target as DisplayControl;
            if (displayControl == null)
                return;
            // A non-DisplayControl target still gets the base binding but receives no ROI
            // subscription.
            displayControl.ROIValueChanged += HandleROIValueChanged;
        }

        void HandleROIValueChanged(object sender, ROIValueChangedEventArgs e)
        {
            var buf = new ROIValueChangedEventNativeData();
            buf.newROI = DynamicClusterFromROIDescriptor(e.newROI);
            buf.oldROI = DynamicClusterFromROIDescriptor(e.oldROI);
            buf.tool = e.lastEventData.tool;

            buf.coords = e.lastEventData.coordinates;
            buf.otherParams = e.lastEventData.otherParameters;
            // The event is raised with id 2. IgnoreAwait starts the asynchronous call without
            // awaiting it, so the handler returns before the event is processed.
            AsyncHelpers.IgnoreAwait(OccurEventAsync((uint)2, buf), nameof(HandleROIValueChanged));
        }

        /// <summary>
        /// The result is a two-field cluster: the global rectangle plus a list of contour clusters.
        /// In each contour cluster, "ID" holds contourType, "Type" holds roiType and "Coordinates"
        /// holds points. An ROI with no contours yields an empty Contours list.
        /// </summary>
        private DynamicCluster DynamicClusterFromROIDescriptor(Legacy.ROIDescriptor roiDescriptor)
        {
            var contours = new List<DynamicCluster>();
            foreach (var contour in roiDescriptor.contours)
            {
                contours.Add(new DynamicCluster(new List<string> { "ID", "Type", "Coordinates" }, new List<dynamic> { contour.contourType, contour.roiType, contour.points }));
            }

            return new DynamicCluster(new List<string> { "Global Rectangle", "Contours" }, new List<dynamic> { roiDescriptor.globalRect, contours });
        }
    }
}
