/*
 * Shows the user's chat conversations in a list, filtered by a value picked through the spinner,
 * and lets several be selected and hidden. The data lives in
 * StaticPersistance.Instance.ChatConversations, a shared query whose Filter and Result outlive
 * this screen; Search executes it and copies Result into the adapter. While resumed, the fragment
 * handles NotificationData events: a new message updates its row in place, and a contact list
 * change runs Search again; OnPause clears both. A long press toggles delete mode, in which taps
 * select rows and the toolbar shows the count and menu; remove asks for confirmation, hides each
 * selected conversation in turn and searches again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using quavelix.Data;
using quavelix.Data.Bindings;
using quavelix.Data.Commands;
using quavelix.Data.Enums;
using quavelix.Data.Extensions;
using quavelix.Data.Notifications;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.Shared;
using quavelix.Data.SharedModels;
using quavelix.Droid.Components;
using quavelix.Droid.Extensions;
using quavelix.Droid.Helpers;

namespace quavelix.Droid.Fragments
{
    public class ChatListFragment : BaseFragment
    {
        private Android.Widget.LinearLayout _watchListContainer;
        public Android.Widget.LinearLayout watchListContainer => _watchListContainer ?? (_watchListContainer = this.FindViewById<Android.Widget.LinearLayout>(quavelix.Droid.Resource.Id.watchListContainer));

        private Android.Widget.Spinner _spnChatFilter;
        public Android.Widget.Spinner spnChatFilter => _spnChatFilter ?? (_spnChatFilter = this.FindViewById<Android.Widget.Spinner>(quavelix.Droid.Resource.Id.spnChatFilter));

        private Android.Widget.ListView _conversationListView;
        public Android.Widget.ListView ConversationListView => _conversationListView ?? (_conversationListView = this.FindViewById<Android.Widget.ListView>(quavelix.Droid.Resource.Id.conversationListView));

        private Android.Widget.LinearLayout _conversationListNoResult;
        public Android.Widget.LinearLayout ConversationListNoResult => _conversationListNoResult ?? (_conversationListNoResult = this.FindViewById<Android.Widget.LinearLayout>(quavelix.Droid.Resource.Id.conversationListNoResult));

        private Android.Widget.ImageView _imageView1;
        public Android.Widget.ImageView imageView1 => _imageView1 ?? (_imageView1 = this.FindViewById<Android.Widget.ImageView>(quavelix.Droid.Resource.Id.imageView1));

        public ChatListFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public ChatListFragment() { }

        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Needed for OnCreateOptionsMenu and OnPrepareOptionsMenu to be called for this
            // fragment.
            HasOptionsMenu = true;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Handlers are added on every resume; OnPause sets both events to null, which removes
            // them along with any other handler on those events.
            NotificationData.OnMessage += (message, conversationId, uid, from, text) =>
            {
                // The row date is that of the first message in the payload, or the current time
                // when there is none.
                var msgDate = message.Messages.FirstOrDefault()?.SendDateValue ?? DateTime.Now;
                this.RunOnUi(() => _ListViewAdapter.UpdateItem(conversationId, uid, msgDate, text));
            };

            NotificationData.ContactListUpdate += () =>
            {
                TaskExt.RunSafe(Search);
            };

            this.GetMain().SetToolbarTitle(Strings.Fragment_ConversationList_Title);

            // Search runs on every resume, so the list refreshes when the screen is shown again.
            TaskExt.RunSafe(Search);
        }

        public override void OnPause()
        {
            base.OnPause();

            NotificationData.OnMessage = null;
            NotificationData.ContactListUpdate = null;
        }

        Android.Views.View _rootView = null;
        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            if (_rootView == null)
            {
                // Inflated once without a parent and cached; later calls return the same view.
                _rootView = inflater.Inflate(Resource.Layout.Fragment_ConversationList, null);
                isFirstLoad = true;
            }
            return _rootView;
        }

        private bool isFirstLoad = false;
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            if (isFirstLoad)
            {
                // Binding runs only for a new root view; OnViewCreated comes before OnResume, so
                // the adapter exists before the first Search uses it.
                BindView();
                isFirstLoad = false;
            }
        }

        private ChatListViewAdapter _ListViewAdapter;
        private void BindView()
        {
            _ListViewAdapter = new ChatListViewAdapter(this.Activity);
            ConversationListView.Adapter = _ListViewAdapter;

            var filters = new GetEnumValuesQuery().Execute<ChatConversationFilter>();
            var spnChatFilterAdapter = new DropDownListAdapter(this.Activity, Resource.Layout.StandardSpinner_TextView);

            spnChatFilter.Adapter = spnChatFilterAdapter;
            // Taps on the spinner are handled by the touch listener, set up with the current
            // shared filter as the selected value and a dialog title.
            spnChatFilter.Clickable = false;
            spnChatFilter.SetOnTouchListener(new SimpleEnumNameTouchAdapter<ChatConversationFilter>(
                this.Activity,
                spnChatFilterAdapter,
                filters,
                settings =>
                {
                    settings.Selected = StaticPersistance.Instance.ChatConversations.Filter;
                    settings.DialogTitle = Strings.ChatFilter_Title;
                    settings.OnSelect = action =>
                    {
                        // The chosen filter is stored in the shared query before Search runs with
                        // it.
                        StaticPersistance.Instance.ChatConversations.Filter = action.Id;
                        TaskExt.RunSafe(Search);
                    };
                }));

            ConversationListView.ItemClick += (sender, args) =>
            {
                if (DeleteMode)
                {
                    // In delete mode a tap marks the row in the adapter and updates the count in
                    // the title.
                    _ListViewAdapter.SetSelection(args.Position);
                    UpdateItemsSelected();
                }
                else
                {
                    var item = _ListViewAdapter[args.Position];
                    // Outside delete mode a tap opens the conversation of that row.
                    this.GetMain().GotoChatMessage(item.ConversationId, item.UserName, item.ConversationTitle);
                }
            };

            ConversationListView.ItemLongClick += (sender, args) =>
            {
                // A long press toggles delete mode and passes the pressed row to be selected when
                // entering it.
                ChangeDeleteMode(args.Position);
            };
        }

        private bool DeleteMode = false;
        /// <summary>
        /// Flips the mode and always clears selections; entering with a position selects that row,
        /// and a null position from the cancel item only leaves the mode. A long press on row 3
        /// with the mode off turns it on with row 3 as the only selection.
        /// </summary>
        private void ChangeDeleteMode(int? position)
        {
            DeleteMode = !DeleteMode;
            _ListViewAdapter.ClearSelections();
            if (DeleteMode && position.HasValue)
                _ListViewAdapter.SetSelection(position.Value);

            UpdateItemsSelected();
        }

        private void UpdateItemsSelected()
        {
            this.RunOnUi(() =>
            {
                // The title text comes from the saved ads strings, with the selection count from
                // the adapter.
                if (DeleteMode)
                    this.GetMain().SetToolbarTitle(string.Format(Strings.Fragment_SavedAds_Selected, _ListViewAdapter.GetSelectionCount()));
                else
                    this.GetMain().SetToolbarTitle(Strings.Fragment_SavedAds_Title);

                // Invalidating the menu makes OnPrepareOptionsMenu run again with the new
                // DeleteMode.
                this.Activity.InvalidateOptionsMenu();
            });
        }

        public async Task Search()
        {
            this.GetMain().ShowProgressLoading();

            // Errors go to ProceedValidations, and Result is read below in any case.
            await StaticPersistance.Instance.ChatConversations.Execute(error => this.ProceedValidations(error)).ConfigureAwait(false);

            this.RunOnUi(() =>
            {
                _ListViewAdapter.SetItems(StaticPersistance.Instance.ChatConversations.Result, true);
                var hasItems = _ListViewAdapter.Count > 0;
                // An empty result shows the no-result panel and hides the list, and the reverse
                // when there are items.
                ConversationListNoResult.Visibility = hasItems ? ViewStates.Gone : ViewStates.Visible;
                ConversationListView.Visibility = hasItems ? ViewStates.Visible : ViewStates.Gone;
            });

            this.GetMain().HideProgress();
        }

        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            // Only the first menu item is shown or hidden by delete mode.
            menu.GetItem(0).SetVisible(DeleteMode);
            base.OnPrepareOptionsMenu(menu);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.toolbar_saved_ads, menu);

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menu_remove:
                    #region
                    try
                    {
                        // When the activity is finishing no dialog is shown, but the item still
                        // counts as handled.
                        if (Activity.IsFinishing)
                            return true;

                        var alert = new Android.App.AlertDialog.Builder(this.Activity);
                        alert.SetTitle(Strings.View_Conversation_AskDeleteTitle);
                        // The dialog cannot be dismissed by a tap outside; cancel does nothing, so
                        // delete mode and selections stay.
                        alert.SetCancelable(false);
                        alert.SetPositiveButton(Strings.Option_ChatListAction_Remove, (sender, args) =>
                        {
                            TaskExt.RunSafe(DeleteItems);
                        });
                        alert.SetNegativeButton(Strings.Options_Cancel, (sender, args) =>
                        {

                        });
                        alert.Show();
                    }
                    catch (Exception exc)
                    {
                        // An exception while building or showing the dialog is recorded in
                        // Crashlytics as a string value and goes no further.
                        Crashlytics.Crashlytics.SetString("ChatListFragment-OnOptionsItemSelected issue", exc.Message.ToString());
                    }
                    #endregion
                    return true;
                case Resource.Id.menu_cancel:
                    // Leaving delete mode from the menu passes no position, so only the selections
                    // are cleared.
                    ChangeDeleteMode(null);
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        private async Task DeleteItems()
        {
            this.RunOnUi(() =>
            {
                // Progress is shown on the UI thread because this method is run through
                // TaskExt.RunSafe.
                this.GetMain().ShowProgressSubmitting();
            });

            // The last selected id decides which success callback navigates; with no selections
            // the loop does not run and only the clean-up and Search follow.
            var lastConversationId = _ListViewAdapter.GetSelections().LastOrDefault();
            foreach (var conversationId in _ListViewAdapter.GetSelections())
            {
                // Conversations are hidden one at a time, each awaited before the next, in the
                // adapter's selection order.
                await new HideChatConversationCommand()
                {
                    ConversationId = conversationId,
                }
                .Execute(error =>
                {
                    this.ProceedValidations(error);
                },
                s =>
                {

                    // Only the last successful hide navigates to the chat list, once the others
                    // are hidden too; this screen is still attached then.
                    if (conversationId != lastConversationId || Activity == null || Activity.IsFinishing)
                        return;

                    this.GetMain().GotoChatList(true);
                })
                .ConfigureAwait(false);
            }

            // After all requests, selections are cleared and delete mode is left on the UI thread
            // before the list is reloaded.
            this.RunOnUi(() =>
            {
                _ListViewAdapter.ClearSelections();
                DeleteMode = false;
                UpdateItemsSelected();
            });

            // The list is reloaded from the shared query so hidden conversations no longer appear.
            await Search().ConfigureAwait(false);
        }
    }
}
