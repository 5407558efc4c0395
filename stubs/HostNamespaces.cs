// Stands in for the host's SDK: the namespaces that the usings of src/ name and that hold no type
// the plug-in calls. They are declared empty so that the usings resolve.
namespace NationalInstruments.BlockDiagram.Runtime { }
namespace NationalInstruments.Controls { }
namespace NationalInstruments.DataTypes { }
namespace NationalInstruments.DataTypes.Primitives { }
namespace NationalInstruments.Design { }
namespace NationalInstruments.Diagram { }
namespace NationalInstruments.Editor { }
namespace NationalInstruments.EditorPersistence { }
namespace NationalInstruments.Execution { }
namespace NationalInstruments.Net { }
namespace NationalInstruments.ParametricRuntime { }
namespace NationalInstruments.ReferencedPlugin { }

namespace NationalInstruments.Composition
{
    /// <summary>The host's composition container; the stand-in panel executable is one.</summary>
    public interface ICompositionHost
    {
    }
}
