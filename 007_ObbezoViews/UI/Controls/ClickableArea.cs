/*
 * A tap recognizer bound to this control's own Command forwards each tap. A command set later, or
 * changed by a binding, is picked up without rewiring.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.UI.Controls
{
    /// <summary>
    /// Any content that runs Command when tapped.
    /// </summary>
    public class ClickableArea : ContentView
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ClickableArea));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public ClickableArea()
        {
            var tap = new TapGestureRecognizer();
            // The binding's source is the control itself, not its BindingContext.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(Command), source: this));
            GestureRecognizers.Add(tap);
        }
    }
}
