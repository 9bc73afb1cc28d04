using Xamarin.Forms;

namespace TelveTia
{
    /// <summary>
    /// Shows the embedded resource of this assembly named by ResourceId, e.g. "TelveTia.paperclip.svg".
    /// </summary>
    public class Icon : Image
    {
        public static readonly BindableProperty ResourceIdProperty =
            BindableProperty.Create(nameof(ResourceId), typeof(string), typeof(Icon), null,
                propertyChanged: (icon, oldValue, newValue) =>
                    ((Icon)icon).Source = ImageSource.FromResource((string)newValue, typeof(Icon).Assembly));

        public string ResourceId
        {
            get => (string)GetValue(ResourceIdProperty);
            set => SetValue(ResourceIdProperty, value);
        }
    }
}
