// Stands in for the host's SDK: the attributes the plug-in's classes carry. The host reads them to
// find, label and type the plug-in's parts; only the control reference export is read here.
using System;

namespace NationalInstruments.PanelRuntime
{
    /// <summary>Exports a proxy factory for the control type it names (full type name).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExportControlReferenceProxyFactoryAttribute : Attribute
    {
        public ExportControlReferenceProxyFactoryAttribute(string controlTypeName)
        {
            ControlTypeName = controlTypeName;
        }

        public string ControlTypeName { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class HasLocalizableResourcesAttribute : Attribute
    {
        public HasLocalizableResourcesAttribute(string resourceName)
        {
            ResourceName = resourceName;
        }

        public string ResourceName { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class HiddenInClassHierarchyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CustomDiagramTypeIdAttribute : Attribute
    {
        public CustomDiagramTypeIdAttribute(string diagramTypeId)
        {
            DiagramTypeId = diagramTypeId;
        }

        public string DiagramTypeId { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class GetTypeForDynamicPropertySymbolAttribute : Attribute
    {
        public GetTypeForDynamicPropertySymbolAttribute(string symbolName)
        {
            SymbolName = symbolName;
        }

        public string SymbolName { get; }
    }
}
