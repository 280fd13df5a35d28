/*
 * A Xamarin.Forms view whose XAML binds to the view itself, exposing a continue command.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MiriNex.Views.Panels
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class QRStart : ContentView
	{

		public ICommand Continue { get; }

		public QRStart() : this(null) { }

		public QRStart(ICommand continueCommand)
		{
			// A null argument becomes a do-nothing command, so Continue is never null.
			Continue = continueCommand ?? new Command(() => { });
			BindingContext = this;
			InitializeComponent();
        }
	}
}
