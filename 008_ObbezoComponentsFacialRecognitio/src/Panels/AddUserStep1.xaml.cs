/*
 * A Xamarin.Forms view for the first add-user step that holds a caller-supplied continue command
 * and serves as its own binding source.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace Obbezo.Components.FacialRecognition.Panels;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AddUserStep1 : ContentView
{
	public ICommand Continue { get; }

	public AddUserStep1(ICommand continueCommand)
		: base()
	{
		Continue = continueCommand;
		// Bindings in the compiled XAML resolve against this view, so they can reach Continue.
		base.BindingContext = this;
		InitializeComponent();
	}
};
