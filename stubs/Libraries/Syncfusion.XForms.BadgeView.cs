// Stand-in for Syncfusion's badge view (Syncfusion.XForms.BadgeView), which the registry does not
// serve: a content view that carries its badge settings.
using Xamarin.Forms;

namespace Syncfusion.XForms.BadgeView
{
    public enum BadgeType
    {
        None
    }

    public class BadgeSetting
    {
        public Color BackgroundColor { get; set; }
        public BadgeType BadgeType { get; set; }
    }

    public class SfBadgeView : ContentView
    {
        public static readonly BindableProperty BadgeSettingsProperty =
            BindableProperty.Create(nameof(BadgeSettings), typeof(BadgeSetting), typeof(SfBadgeView));

        public BadgeSetting BadgeSettings
        {
            get { return (BadgeSetting)GetValue(BadgeSettingsProperty); }
            set { SetValue(BadgeSettingsProperty, value); }
        }
    }
}
