/*
 * Reformats an Entry's text to Mask as the user types. Each TextChanged keeps only the digits and
 * lays them into the mask, inserting its literal characters. Attaching subscribes the handler and
 * detaching removes it. Setting Text from the handler raises TextChanged again, and that second
 * pass stops because the text already matches.
 */
using System.Linq;
using Xamarin.Forms;

namespace MileZa.Behaviors
{
    /// <summary>
    /// Typing mask: each 'X' in Mask takes a digit and the other characters are inserted
    /// automatically (e.g. "XXX.XXX.XXX-XX").
    /// </summary>
    public class MaskedBehavior : Behavior<Entry>
    {
        public string Mask { get; set; }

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

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty mask or empty text leaves the entry untouched, so clearing the field is
            // never reformatted.
            if (string.IsNullOrEmpty(Mask) || string.IsNullOrEmpty(e.NewTextValue))
                return;

            var digitos = new string(e.NewTextValue.Where(char.IsDigit).ToArray());
            var texto = "";
            var i = 0;
            // Example: with mask "XXX.XXX.XXX-XX" and typed "12a34", the digits are "1234", so the
            // loop writes 1, 2, 3, '.', 4 and stops when the digits run out, giving "123.4".
            // Digits beyond the count of 'X' are dropped, and a literal after the last digit is
            // not added.
            foreach (var c in Mask)
            {
                if (i == digitos.Length)
                    break;
                texto += c == 'X' ? digitos[i++] : c;
            }

            // Assigning only when the text differs keeps the re-raised TextChanged from looping.
            if (texto != e.NewTextValue)
                ((Entry)sender).Text = texto;
        }
    }
}
