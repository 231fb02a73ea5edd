// Stand-in for Android.Widget.TextView, EditText, AutoCompleteTextView, Button and the compound buttons
// (CheckBox, Switch, RadioButton, RadioGroup) (Mono.Android). Text changes raise the text-watcher events with an editable text.
using System;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using AndroidStandIn;

namespace Android.Widget
{
    /// <summary>
    /// Imitates the text widgets: TextView holds the text, fills it from XML attributes and raises
    /// TextChanged and then AfterTextChanged on each change. Typed keys and edits through the
    /// editable both go through ChangeText, and compound buttons add a checked state that a radio
    /// group keeps exclusive.
    /// </summary>
    public class TextView : View
    {
        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2,
        }

        private string _text = string.Empty;

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { ReadAttributes(attrs); }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { ReadAttributes(attrs); }
        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public string Text { get => _text; set => ChangeText(value ?? string.Empty); }
        public Java.Lang.ICharSequence TextFormatted { get => new Java.Lang.String(_text); set => Text = value?.ToString(); }
        public string Hint { get; set; }
        public string Error { get; set; }
        public GravityFlags Gravity { get; set; }
        public PaintFlags PaintFlags { get; set; }
        internal bool IsPassword { get; set; }
        internal Color? TextColor { get; private set; }

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<TextChangedEventArgs> TextChanged;

        internal bool HasTextWatchers => AfterTextChanged != null || TextChanged != null;

        /// <summary>
        /// These setters have no effect here, while Android applies each one to how the text is
        /// drawn.
        /// </summary>
        public virtual void SetMaxLines(int maxLines) { }
        public virtual void SetTextSize(ComplexUnitType unit, float size) { }
        public virtual void SetTypeface(Typeface tf, TypefaceStyle style) { }
        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(int start, int top, int end, int bottom) { }
        public void SetLineSpacing(float add, float mult) { }
        public void SetText(Java.Lang.ICharSequence text, BufferType type) => Text = text?.ToString();
        public void SetText(string text, BufferType type) => Text = text;
        public void SetTextColor(Color color) => TextColor = color;

        /// <summary>Replaces the text and tells the watchers (TextChanged, then AfterTextChanged), as setText does.</summary>
        internal void ChangeText(string value)
        {
            var before = _text;
            if (before == value && !HasTextWatchers) return;
            _text = value;
            // Start is the first character that differs, so going from abc to abd gives start 2,
            // before 1, after 1; Android's setText reports start 0 with the whole old and new
            // lengths.
            int start = 0;
            while (start < before.Length && start < value.Length && before[start] == value[start]) start++;
            TextChanged?.Invoke(this, new TextChangedEventArgs(new Java.Lang.String(value), start, before.Length - start, value.Length - start));
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new Editable(this)));
        }

        /// <summary>
        /// The device types one key: the character is added at the end and the watchers run. As the editor does, an
        /// edit clears the error shown on the field.
        /// </summary>
        internal void TypeKey(char c)
        {
            Error = null;
            ChangeText(_text + c);
        }

        private void ReadAttributes(IAttributeSet attrs)
        {
            if (!(attrs is XmlAttributeSet set)) return;
            var text = set.Get("text");
            if (text != null) _text = Host.Resources.Text(text) ?? string.Empty;
            var hint = set.Get("hint");
            if (hint != null) Hint = Host.Resources.Text(hint);
            var input = set.Get("inputType") ?? string.Empty;
            if (input.Contains("Password") || set.Get("password") == "true") IsPassword = true;
            if (this is CompoundButton cb && set.Get("checked") == "true") cb.SetCheckedSilently(true);
        }

        internal override string Describe()
        {
            var s = IsPassword ? new string('•', _text.Length) : _text;
            if (string.IsNullOrEmpty(s) && !string.IsNullOrEmpty(Hint)) s = "(hint: " + Hint + ")";
            if (!string.IsNullOrEmpty(Error)) s += " [error: " + Error + "]";
            return s;
        }

        /// <summary>The editable text handed to AfterTextChanged; edits change the view's text (and run the watchers again).</summary>
        private sealed class Editable : Java.Lang.Object, IEditable
        {
            private readonly TextView _view;
            public Editable(TextView view) { _view = view; }
            public char CharAt(int index) => _view._text[index];
            public int Length() => _view._text.Length;
            public IEditable Delete(int st, int en) { _view.ChangeText(_view._text.Remove(st, en - st)); return this; }
            public IEditable Insert(int where, string text) { _view.ChangeText(_view._text.Insert(where, text)); return this; }
            public override string ToString() => _view._text;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : this(context, null) { }
        public EditText(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }

        /// <summary>Without a background of its own, a field has the theme's (the app tints it red and back).</summary>
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
            => Background ??= Android.Graphics.Drawables.Drawable.FromReference("@android:drawable/edit_text");
    }

    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context) : base(context) { }
        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public IListAdapter Adapter { get; set; }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public abstract class CompoundButton : Button
    {
        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }

        private bool _checked;

        protected CompoundButton(Context context) : base(context) { }
        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                if (value && this is RadioButton && ParentGroup is RadioGroup group) group.OnChildChecked(this);
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        internal void SetCheckedSilently(bool value) => _checked = value;

        public virtual void SetButtonDrawable(int resId) { }

        /// <summary>A click toggles the state (a radio button only turns on), then the click handlers run.</summary>
        public override bool PerformClick()
        {
            if (this is RadioButton) Checked = true;
            else Checked = !Checked;
            base.PerformClick();
            // Always true here, whereas Android returns whether a click listener ran.
            return true;
        }

        internal override string Describe() => "[" + (Checked ? "x" : " ") + "] " + base.Describe();
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context) { }
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int CheckedRadioButtonId =>
            Children.OfType<RadioButton>().FirstOrDefault(r => r.Checked)?.Id ?? -1;

        internal void OnChildChecked(CompoundButton button)
        {
            foreach (var other in Children.OfType<RadioButton>().Where(r => r != button && r.Checked).ToList())
                other.Checked = false;
        }
    }
}

namespace Android.Text
{
    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
        public IEditable Editable { get; }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(Java.Lang.ICharSequence text, int start, int before, int after)
        {
            Text = text; Start = start; BeforeCount = before; AfterCount = after;
        }
        public Java.Lang.ICharSequence Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
}
