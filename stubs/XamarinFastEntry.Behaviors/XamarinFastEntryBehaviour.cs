// Stand-in for the XamarinFastEntry.Behaviors package, which no registry here serves: as the user
// types, lays the digits into Mask ('#' is a digit, any other character stands as it is) and cuts
// the text at MaxLength.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace XamarinFastEntrySample.FastEntry
{
    public class XamarinFastEntryBehaviour : Behavior<Entry>
    {
        public string Mask { get; set; }
        public int MaxLength { get; set; }

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var text = e.NewTextValue ?? "";
            if (!string.IsNullOrEmpty(Mask))
            {
                var digits = new Queue<char>(text.Where(char.IsDigit));
                var masked = new StringBuilder();
                foreach (var m in Mask)
                {
                    if (digits.Count == 0)
                        break;
                    masked.Append(m == '#' ? digits.Dequeue() : m);
                }
                text = masked.ToString();
            }
            if (MaxLength > 0 && text.Length > MaxLength)
                text = text.Substring(0, MaxLength);
            if (text != e.NewTextValue)
                ((Entry)sender).Text = text;
        }
    }
}
