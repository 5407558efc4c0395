// Stands in for the host's panel run-time: the panel executable that holds the controls, the
// control proxies and their factories, and the run-time owner that receives the controls' events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using NationalInstruments.Composition;

namespace NationalInstruments.PanelRuntime
{
    /// <summary>
    /// The run-time side of a panel: its execution support and the events its controls raise.
    /// </summary>
    public class FrontPanelRuntimeOwner
    {
        public FrontPanelRuntimeOwner(object executableFunction)
        {
            ExecutableFunction = executableFunction;
        }

        /// <summary>The running code; it implements IDotNetExecutionSupport.</summary>
        public object ExecutableFunction { get; }

        /// <summary>Raised, off the UI thread, with the source control, the event id and its data.</summary>
        public static event Action<DependencyObject, uint, object> EventOccurred;

        internal static void OccurEvent(DependencyObject source, uint eventId, object data)
        {
            EventOccurred?.Invoke(source, eventId, data);
        }
    }

    /// <summary>A running panel: its controls by model id, and its owner.</summary>
    public interface IPanelExecutable
    {
        FrontPanelRuntimeOwner Owner { get; }

        ICompositionHost Host { get; }

        DependencyObject FindControl(int modelId);
    }

    public class PanelExecutable : IPanelExecutable, ICompositionHost
    {
        readonly Dictionary<int, DependencyObject> _controls = new Dictionary<int, DependencyObject>();

        public PanelExecutable(FrontPanelRuntimeOwner owner)
        {
            Owner = owner;
        }

        public FrontPanelRuntimeOwner Owner { get; }

        public ICompositionHost Host { get { return this; } }

        public void AddControl(int modelId, DependencyObject control)
        {
            _controls.Add(modelId, control);
        }

        public DependencyObject FindControl(int modelId)
        {
            return _controls[modelId];
        }
    }

    /// <summary>
    /// The surrogate of a control for running code: every access runs on the control's dispatcher.
    /// </summary>
    public abstract class ControlProxy
    {
        public FrontPanelRuntimeOwner Owner { get; private set; }

        public DependencyObject ProxiedObject { get; private set; }

        protected virtual void Initialize(ICompositionHost host, DependencyObject control, FrontPanelRuntimeOwner owner)
        {
            ProxiedObject = control;
            Owner = owner;
        }

        internal void InitializeProxy(ICompositionHost host, DependencyObject control, FrontPanelRuntimeOwner owner)
        {
            control.Dispatcher.Invoke(() => Initialize(host, control, owner));
        }

        protected T InvokeGetter<T>(Func<T> getter)
        {
            return ProxiedObject.Dispatcher.Invoke(getter);
        }

        protected void ForceInvokeSetter(Action setter, string propertyName)
        {
            ProxiedObject.Dispatcher.Invoke(setter);
        }

        /// <summary>The stand-in runs these setters like the others, to completion.</summary>
        protected void ForceInvokeSetter(Action setter, bool refreshesDisplay, bool waitsForRefresh, string propertyName)
        {
            ProxiedObject.Dispatcher.Invoke(setter);
        }

        protected void InvokeMethod(Action method)
        {
            ProxiedObject.Dispatcher.Invoke(method);
        }
    }

    public abstract class ControlReferenceProxyFactory
    {
        public abstract ControlProxy CreateProxy();
    }

    public class ControlReferenceProxyFactory<TProxy> : ControlReferenceProxyFactory where TProxy : ControlProxy, new()
    {
        public override ControlProxy CreateProxy()
        {
            return new TProxy();
        }
    }

    public class ControlProxyInfo
    {
        public ControlProxyInfo(ControlProxy proxy, int controlReference)
        {
            Proxy = proxy;
            ControlReference = controlReference;
        }

        public ControlProxy Proxy { get; }

        /// <summary>The reference number, boxed.</summary>
        public object ControlReference { get; }
    }

    /// <summary>
    /// Finds or creates the proxy of a control: one per panel executable and model id, made by the
    /// factory exported for the control's type.
    /// </summary>
    public static class ControlReferenceExports
    {
        static readonly Dictionary<Tuple<IPanelExecutable, int>, ControlProxyInfo> _proxies = new Dictionary<Tuple<IPanelExecutable, int>, ControlProxyInfo>();

        public static ControlProxy FindOrCreateControlReference(int modelId, IPanelExecutable executable)
        {
            return FindOrCreateControlProxyInfo(modelId, executable).Proxy;
        }

        public static ControlProxyInfo FindOrCreateControlProxyInfo(int modelId, IPanelExecutable executable)
        {
            lock (_proxies)
            {
                var key = Tuple.Create(executable, modelId);
                ControlProxyInfo info;
                if (!_proxies.TryGetValue(key, out info))
                {
                    DependencyObject control = executable.FindControl(modelId);
                    ControlProxy proxy = FindFactory(control.GetType().FullName).CreateProxy();
                    proxy.InitializeProxy(executable.Host, control, executable.Owner);
                    info = new ControlProxyInfo(proxy, _proxies.Count + 1);
                    _proxies.Add(key, info);
                }
                return info;
            }
        }

        static ControlReferenceProxyFactory FindFactory(string controlTypeName)
        {
            Type factoryType = AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => !assembly.IsDynamic)
                .SelectMany(assembly => assembly.GetExportedTypes())
                .FirstOrDefault(type => type.GetCustomAttributes(typeof(ExportControlReferenceProxyFactoryAttribute), false)
                    .Cast<ExportControlReferenceProxyFactoryAttribute>()
                    .Any(export => export.ControlTypeName == controlTypeName));
            if (factoryType == null)
            {
                throw new InvalidOperationException("No control reference proxy factory is exported for " + controlTypeName);
            }
            return (ControlReferenceProxyFactory)Activator.CreateInstance(factoryType);
        }
    }

    /// <summary>Hands the events of the control it is bound to on to the run-time.</summary>
    public abstract class EventBehaviorManager
    {
        protected DependencyObject Target { get; private set; }

        protected virtual void BindToTarget(DependencyObject target)
        {
            Target = target;
        }

        protected Task OccurEventAsync(uint eventId, object data)
        {
            DependencyObject target = Target;
            return Task.Run(() => FrontPanelRuntimeOwner.OccurEvent(target, eventId, data));
        }
    }
}
