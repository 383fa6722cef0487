// Test-only double of the two WPF members that ServerManager and WebRequestHandler use: a
// UserControl whose Dispatcher runs the delegate on the calling thread.
namespace System.Windows.Controls
{
    public class UserControl
    {
        public Threading.Dispatcher Dispatcher { get; } = new Threading.Dispatcher();
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        public object Invoke(Delegate method, params object[] args)
        {
            return method.DynamicInvoke(args);
        }
    }
}
