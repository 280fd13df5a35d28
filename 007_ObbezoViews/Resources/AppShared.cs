using Obbezo.UI.Forms;
using Xamarin.Forms;

namespace Obbezo.Resources
{
    /// <summary>
    /// The colours and styles the app merges into its resources.
    /// </summary>
    public class AppShared : ResourceDictionary
    {
        public AppShared()
        {
            Add("PrimaryColor", Color.FromHex("#1E3F74"));
            Add("PrimaryTextColor", Color.White);

            // Only phones hide it, and only while the page is wider than tall.
            Add("HiddenInLandscapePhone", new Style(typeof(View))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = VisualElement.IsVisibleProperty,
                        Value = Device.Idiom == TargetIdiom.Phone
                            ? new Binding(nameof(DisplayOrientation.IsPortrait), source: DisplayOrientation.Current)
                            : (object)true
                    }
                }
            });
        }
    }
}
