// Stand-in for WPF's Dispatcher (WindowsBase), whose Invoke Mono does not implement: runs a
// delegate synchronously on the thread that took CurrentDispatcher, through Windows Forms.
using System.Windows.Forms;

namespace System.Windows.Threading
{
	public class Dispatcher
	{
		[ThreadStatic]
		static Dispatcher current;
		readonly Control control = new Control();

		Dispatcher() { GC.KeepAlive(control.Handle); }

		public static Dispatcher CurrentDispatcher
		{
			get { return current ?? (current = new Dispatcher()); }
		}

		public object Invoke(Delegate method, params object[] args)
		{
			return control.Invoke(method, args);
		}
	}
}
