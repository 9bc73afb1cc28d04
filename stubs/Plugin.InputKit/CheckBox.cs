// Stand-in for the Plugin.InputKit package, which no registry here serves: the members the app
// calls. A tap toggles IsChecked and raises CheckChanged; a binding that sets IsChecked does not.
using System;
using Xamarin.Forms;

namespace Plugin.InputKit.Shared.Controls
{
    public class CheckBox : ContentView
    {
        public enum CheckType { Check }

        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay);

        public static readonly BindableProperty KeyProperty =
            BindableProperty.Create(nameof(Key), typeof(int), typeof(CheckBox), 0);

        public CheckBox()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                IsChecked = !IsChecked;
                CheckChanged?.Invoke(this, EventArgs.Empty);
            };
            GestureRecognizers.Add(tap);
        }

        public event EventHandler CheckChanged;

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public int Key
        {
            get => (int)GetValue(KeyProperty);
            set => SetValue(KeyProperty, value);
        }

        public Color BoxBackgroundColor { get; set; }
        public Color Color { get; set; }
        public CheckType Type { get; set; }
    }
}
