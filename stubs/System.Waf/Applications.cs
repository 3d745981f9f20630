// Stand-in for the WPF Application Framework (System.Waf), which no package registry serves:
// only the members that the project's files use.
using System.Reflection;
using System.Waf.Foundation;
using System.Windows.Input;

namespace System.Waf.Applications
{
    public abstract class DataModel : Model
    {
    }

    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;

        public DelegateCommand(Action execute) : this(p => execute())
        {
        }

        public DelegateCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }

    public static class ApplicationInfo
    {
        /// <summary>
        /// The product name of the running program, or its assembly name when it has none.
        /// </summary>
        public static string ProductName
        {
            get
            {
                Assembly entry = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                var product = entry.GetCustomAttribute<AssemblyProductAttribute>();
                return product != null ? product.Product : entry.GetName().Name;
            }
        }
    }
}
