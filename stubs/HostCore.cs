// Stands in for the host's SDK: the right-click menu support that builds a WPF ContextMenu from the
// commands that handlers add, and the helper that reports the faults of tasks nobody awaits.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NationalInstruments.Core
{
    /// <summary>A visual of the host's; the display control is one.</summary>
    public interface PlatformVisual
    {
    }

    public interface ICheckableCommandParameter
    {
        bool IsChecked { get; set; }
    }

    /// <summary>A menu command: a label, an optional submenu parent, and what it does.</summary>
    public class RelayCommandEx : ICommand
    {
        public delegate void ExecuteHandler(object parameter);

        public delegate bool CanExecuteHandler(object parameter);

        readonly ExecuteHandler _execute;
        readonly CanExecuteHandler _canExecute;

        public RelayCommandEx(ExecuteHandler execute)
            : this(execute, null)
        {
        }

        public RelayCommandEx(ExecuteHandler execute, CanExecuteHandler canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public string LabelTitle { get; set; }

        /// <summary>The command whose label names the submenu this command sits in.</summary>
        public RelayCommandEx PopupMenuParent { get; set; }

        public static void HandleNoOp(object parameter)
        {
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }

    public static class CommandHelpers
    {
        /// <summary>Added to a menu, it becomes a separator.</summary>
        public static readonly object SeparatorItem = new object();
    }

    /// <summary>Raised on a visual when it is right-clicked; the handlers add the menu's items.</summary>
    public class CreateContextMenuRoutedEventArgs : RoutedEventArgs
    {
        readonly List<object> _items = new List<object>();

        public CreateContextMenuRoutedEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
        }

        public IEnumerable<object> Items { get { return _items; } }

        public void Add(object item)
        {
            _items.Add(item);
        }
    }

    public static class ContextMenuSupport
    {
        public static readonly RoutedEvent CreateContextMenuEvent = EventManager.RegisterRoutedEvent(
            "CreateContextMenu", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ContextMenuSupport));

        sealed class CheckableCommandParameter : ICheckableCommandParameter
        {
            public bool IsChecked { get; set; }
        }

        /// <summary>
        /// Each call adds the handler once more. A right-click raises all of them into one menu:
        /// the first right-click handler marks the click handled, so the others do not run.
        /// </summary>
        public static void AddCreateContextMenuHandler(PlatformVisual visual, RoutedEventHandler handler)
        {
            var element = (UIElement)visual;
            element.AddHandler(CreateContextMenuEvent, handler);
            element.MouseRightButtonUp += OpenContextMenu;
        }

        /// <summary>Takes back one call of AddCreateContextMenuHandler.</summary>
        public static void RemoveCreateContextMenuHandler(PlatformVisual visual, RoutedEventHandler handler)
        {
            var element = (UIElement)visual;
            element.RemoveHandler(CreateContextMenuEvent, handler);
            element.MouseRightButtonUp -= OpenContextMenu;
        }

        static void OpenContextMenu(object sender, MouseButtonEventArgs e)
        {
            var element = (UIElement)sender;
            var args = new CreateContextMenuRoutedEventArgs(CreateContextMenuEvent);
            element.RaiseEvent(args);

            var menu = new ContextMenu { PlacementTarget = element };
            var submenus = new Dictionary<string, MenuItem>();
            foreach (object item in args.Items)
            {
                var command = item as RelayCommandEx;
                if (command == null)
                {
                    menu.Items.Add(new Separator());
                    continue;
                }
                var parameter = new CheckableCommandParameter();
                // Asked with the parameter, the command sets its check mark; WPF asks it again for
                // the item's enabled state.
                command.CanExecute(parameter);
                var menuItem = new MenuItem { Header = command.LabelTitle, Command = command, CommandParameter = parameter, IsChecked = parameter.IsChecked };
                if (command.PopupMenuParent == null)
                {
                    menu.Items.Add(menuItem);
                    continue;
                }
                // Parents are grouped by label: each palette item brings its own parent instance.
                MenuItem submenu;
                if (!submenus.TryGetValue(command.PopupMenuParent.LabelTitle, out submenu))
                {
                    submenu = new MenuItem { Header = command.PopupMenuParent.LabelTitle };
                    submenus.Add(command.PopupMenuParent.LabelTitle, submenu);
                    menu.Items.Add(submenu);
                }
                submenu.Items.Add(menuItem);
            }
            menu.IsOpen = true;
            e.Handled = true;
        }
    }

    public static class AsyncHelpers
    {
        /// <summary>Lets the task run on unawaited, and writes its fault, if any, to the error output.</summary>
        public static void IgnoreAwait(Task task, string operation)
        {
            task.ContinueWith(faulted => Console.Error.WriteLine(operation + " failed: " + faulted.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
