/*
 * Declares six attached string properties that hold type descriptors for ROI data, ROI color, ROI
 * grid, the user-defined palette, 16-bit display mapping and UDR. Each property is registered with
 * an empty-string default and has no change callback. Setting one therefore only stores the string
 * on the element, and nothing here reacts to it. Static Get and Set pairs wrap GetValue and
 * SetValue for each property. They accept any DependencyObject, not just a DisplayControl.
 */
using System;
using System.Windows;
using NationalInstruments.Controls;
using NationalInstruments.DataTypes.Primitives;
using System.Windows.Markup;
using NationalInstruments;
using NationalInstruments.Net;

namespace NationalInstruments.VisionCommon
{
    public class DisplayControlRuntimeAttachedProperties
    {
        /// <summary>
        /// The registration uses no validation and no callback. The metadata default makes an unset
        /// property read as an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty ROIDataTypeDescriptorProperty =
            DependencyProperty.RegisterAttached("ROIDataTypeDescriptor", typeof(String), typeof(DisplayControlRuntimeAttachedProperties), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ROIColorTypeDescriptorProperty =
            DependencyProperty.RegisterAttached("ROIColorTypeDescriptor", typeof(String), typeof(DisplayControlRuntimeAttachedProperties), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ROIGridTypeDescriptorProperty =
            DependencyProperty.RegisterAttached("ROIGridTypeDescriptor", typeof(String), typeof(DisplayControlRuntimeAttachedProperties), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty UserDefinedPaletteTypeDescriptorProperty =
            DependencyProperty.RegisterAttached("UserDefinedPaletteTypeDescriptor", typeof(String), typeof(DisplayControlRuntimeAttachedProperties), new PropertyMetadata(string.Empty));

        /// <summary>
        /// This follows the same pattern as the other descriptor properties: a string value with an
        /// empty default.
        /// </summary>
        public static readonly DependencyProperty DisplayMapping16BitTypeDescriptorProperty =
    DependencyProperty.RegisterAttached("DisplayMapping16BitTypeDescriptor", typeof(String), typeof(DisplayControlRuntimeAttachedProperties), new PropertyMetadata(string.Empty));


        /// <summary>
        /// The getters cast GetValue to string. They return "" when the property was never set, and
        /// null only if null was explicitly stored.
        /// </summary>
        public static string GetROIDataTypeDescriptor(DependencyObject element)
        {
            return (string)element.GetValue(ROIDataTypeDescriptorProperty);
        }
        public static string GetROIColorTypeDescriptor(DependencyObject element)
        {
            return (string)element.GetValue(ROIColorTypeDescriptorProperty);
        }
        public static string GetROIGridTypeDescriptor(DependencyObject element)
        {
            return (string)element.GetValue(ROIGridTypeDescriptorProperty);
        }
        public static string GetUserDefinedPaletteTypeDescriptor(DependencyObject element)
        {
            return (string)element.GetValue(UserDefinedPaletteTypeDescriptorProperty);
        }
        public static string GetDisplayMapping16BitTypeDescriptor(DependencyObject element)
        {
            return (string)element.GetValue(DisplayMapping16BitTypeDescriptorProperty);
        }
        /// <summary>
        /// The UDR descriptor is declared after the getters, but it is registered and defaulted
        /// exactly like the other five.
        /// </summary>
        public static readonly DependencyProperty UDRTypeDescriptorProperty =
            DependencyProperty.RegisterAttached("UDRTypeDescriptor", typeof(String), typeof(DisplayControlRuntimeAttachedProperties), new PropertyMetadata(string.Empty));

        public static string GetUDRTypeDescriptor(DependencyObject element)
        {
            return (string)element.GetValue(UDRTypeDescriptorProperty);
        }

        /// <summary>
        /// The setters store the value as given, including null or an empty string, without
        /// checking its format.
        /// </summary>
        public static void SetROIDataTypeDescriptor(DependencyObject element, string value)
        {
            element.SetValue(ROIDataTypeDescriptorProperty, value);
        }

        public static void SetROIColorTypeDescriptor(DependencyObject element, string value)
        {
            element.SetValue(ROIColorTypeDescriptorProperty, value);
        }
        public static void SetROIGridTypeDescriptor(DependencyObject element, string value)
        {
            element.SetValue(ROIGridTypeDescriptorProperty, value);
        }
        public static void SetUserDefinedPaletteTypeDescriptor(DependencyObject element, string value)
        {
            element.SetValue(UserDefinedPaletteTypeDescriptorProperty, value);
        }
        public static void SetDisplayMapping16BitTypeDescriptor(DependencyObject element, string value)
        {
            element.SetValue(DisplayMapping16BitTypeDescriptorProperty, value);
        }
        public static void SetUDRTypeDescriptor(DependencyObject element, string value)
        {
            element.SetValue(UDRTypeDescriptorProperty, value);
        }
    }
}
