// Stand-in for Android.App.Dialog and Android.App.AlertDialog with its Builder (Mono.Android). A shown dialog is listed
// on the device's screen; its buttons and items can be pressed by the device.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidStandIn;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private PhoneWindow _window;
        private bool _created;

        public Dialog(Context context)
        {
            Context = context;
            // When the context is not an activity, this falls back to the top activity, while
            // Android leaves the owner activity null.
            OwnerActivity = context as Activity ?? Host.TopActivity;
        }

        protected Dialog(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { OwnerActivity = Host.TopActivity; Context = OwnerActivity; }

        public Context Context { get; }
        internal Activity OwnerActivity { get; }
        internal bool Cancelable { get; set; } = true;
        internal string Title { get; set; }
        internal bool IsShowing { get; private set; }
        internal EventHandler CancelHandler { get; set; }
        internal IDialogInterfaceOnCancelListener CancelListener { get; set; }
        internal AndroidX.Fragment.App.DialogFragment OwnerFragment { get; set; }

        public Window Window => _window ??= new PhoneWindow(Context ?? Host.TopActivity);
        internal ViewGroup Content => ((PhoneWindow)Window).Content;

        public T FindViewById<T>(int id) where T : View => (T)Window.DecorView.FindViewById(id);
        /// <summary>
        /// This always gives true and ignores the feature, while Android's can return false, or
        /// throw once content has been set.
        /// </summary>
        public bool RequestWindowFeature(int featureId) => true;

        public virtual void SetContentView(int layoutResID)
        {
            Content.RemoveAllViews();
            LayoutInflater.From(Context).Inflate(layoutResID, Content, true);
        }

        public virtual void SetContentView(View view)
        {
            Content.RemoveAllViews();
            Content.AddView(view);
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        internal void EnsureCreated()
        {
            if (_created) return;
            _created = true;
            OnCreate(null);
        }

        public virtual void Show()
        {
            Host.RunOnMain(() =>
            {
                EnsureCreated();
                if (IsShowing) return;
                IsShowing = true;
                lock (Host.Dialogs) Host.Dialogs.Add(this);
            });
        }

        public virtual void Dismiss()
        {
            Host.RunOnMain(() =>
            {
                if (!IsShowing) return;
                IsShowing = false;
                lock (Host.Dialogs) Host.Dialogs.Remove(this);
                DismissEvent?.Invoke(this, EventArgs.Empty);
                OwnerFragment?.OnDialogDismissed();
            });
        }

        /// <summary>
        /// This dismisses the dialog, so DismissEvent fires and the dialog leaves the screen's
        /// list, while Android's Hide only hides the window and does not dismiss.
        /// </summary>
        public virtual void Hide() => Dismiss();

        public event EventHandler DismissEvent;

        /// <summary>Back on a cancelable dialog.</summary>
        internal void Cancel()
        {
            if (!Cancelable) return;
            CancelHandler?.Invoke(this, EventArgs.Empty);
            CancelListener?.OnCancel(this);
            Dismiss();
        }
    }

    /// <summary>What an alert dialog shows: title, message, custom view, list items and up to three buttons.</summary>
    internal sealed class AlertController
    {
        public string Title;
        public View CustomTitle;
        public string Message;
        public View View;
        public IListAdapter Adapter;
        public EventHandler<DialogClickEventArgs> ItemHandler;
        public string[] MultiChoiceItems;
        public bool[] CheckedItems;
        public IDialogInterfaceOnMultiChoiceClickListener MultiChoiceListener;
        public readonly SortedDictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons = new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
        public readonly Dictionary<int, Button> ButtonViews = new Dictionary<int, Button>();
        public ListView ListView;
        public bool Cancelable = true;

        /// <summary>Builds the dialog's views (title, message, list, custom view, buttons) into its content.</summary>
        public void Install(Dialog dialog)
        {
            var context = dialog.Context ?? Host.TopActivity;
            dialog.Cancelable = Cancelable;
            dialog.Title = Title;
            var content = dialog.Content;
            if (CustomTitle != null) content.AddView(CustomTitle);
            if (Message != null) content.AddView(new TextView(context) { Text = Message });
            if (Adapter != null || MultiChoiceItems != null)
            {
                ListView = new ListView(context);
                if (Adapter != null)
                {
                    ListView.Adapter = Adapter;
                    ListView.ItemClick += (s, e) =>
                    {
                        ItemHandler?.Invoke(dialog, new DialogClickEventArgs(e.Position));
                        dialog.Dismiss();
                    };
                }
                else
                {
                    ListView.Adapter = new MultiChoiceAdapter(this);
                    ListView.ItemClick += (s, e) =>
                    {
                        CheckedItems[e.Position] = !CheckedItems[e.Position];
                        MultiChoiceListener?.OnClick(dialog, e.Position, CheckedItems[e.Position]);
                        ((BaseAdapter)ListView.Adapter).NotifyDataSetChanged();
                    };
                }
                content.AddView(ListView);
            }
            else if (ListView == null)
            {
                ListView = new ListView(context) { Visibility = ViewStates.Gone };
            }
            if (View != null) content.AddView(View);
            foreach (var b in Buttons)
            {
                var which = b.Key;
                var handler = b.Value.Handler;
                var button = new Button(context) { Text = b.Value.Text, Id = which };
                button.Click += (s, e) =>
                {
                    handler?.Invoke(dialog, new DialogClickEventArgs(which));
                    dialog.Dismiss();
                };
                ButtonViews[which] = button;
                content.AddView(button);
            }
        }

        private sealed class MultiChoiceAdapter : BaseAdapter
        {
            private readonly AlertController _owner;
            public MultiChoiceAdapter(AlertController owner) { _owner = owner; }
            public override int Count => _owner.MultiChoiceItems.Length;
            public override Java.Lang.Object GetItem(int position) => _owner.MultiChoiceItems[position];
            public override long GetItemId(int position) => position;
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var box = convertView as CheckBox ?? new CheckBox(parent?.Context ?? Host.TopActivity);
                box.Text = _owner.MultiChoiceItems[position];
                box.SetCheckedSilently(_owner.CheckedItems != null && _owner.CheckedItems[position]);
                return box;
            }
        }
    }

    public class AlertDialog : Dialog
    {
        internal readonly AlertController Alert = new AlertController();

        protected AlertDialog(Context context) : base(context) { }

        public class Builder : Java.Lang.Object
        {
            private readonly Context _context;
            private readonly AlertController _p = new AlertController();

            public Builder(Context context) { _context = context; }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(_context);
                Copy(_p, dialog.Alert);
                // Views, including the buttons, are built here at Create, while Android builds
                // them in the dialog's OnCreate on its first Show, so they don't exist before
                // that.
                dialog.Alert.Install(dialog);
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }

            public Builder SetCancelable(bool cancelable) { _p.Cancelable = cancelable; return this; }
            public Builder SetMessage(string message) { _p.Message = message; return this; }
            public Builder SetTitle(string title) { _p.Title = title; return this; }
            public Builder SetView(View view) { _p.View = view; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _p.Buttons[(int)DialogButtonType.Positive] = (text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _p.Buttons[(int)DialogButtonType.Negative] = (text, handler); return this; }
        }

        internal static void Copy(AlertController from, AlertController to)
        {
            to.Title = from.Title; to.CustomTitle = from.CustomTitle; to.Message = from.Message; to.View = from.View;
            to.Adapter = from.Adapter; to.ItemHandler = from.ItemHandler; to.MultiChoiceItems = from.MultiChoiceItems;
            to.CheckedItems = from.CheckedItems; to.MultiChoiceListener = from.MultiChoiceListener; to.Cancelable = from.Cancelable;
            foreach (var b in from.Buttons) to.Buttons[b.Key] = b.Value;
        }
    }
}
