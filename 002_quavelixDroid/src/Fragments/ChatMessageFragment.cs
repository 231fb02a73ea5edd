/*
 * Shows and drives one chat conversation: it pages message history into a list adapter, sends new
 * messages, reacts to pushed messages and block changes, and shows a card about the ad or store
 * behind the chat. OnCreate reads the conversation arguments, OnCreateView inflates the layout
 * once, and OnViewCreated then binds the list and starts BindChatDetails. OnResume subscribes to
 * NotificationData and the MainActivity keyboard hooks and loads the newest page if the adapter is
 * empty; OnPause clears those hooks again. BindChatDetails fills UserId and MenuState, which the
 * options menu and the block and unblock commands then read and update. Sending tries the chat hub
 * first and falls back to SendChatMessageCommand.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using quavelix.Data.Base;
using quavelix.Data.Commands;
using quavelix.Data.Enums;
using quavelix.Data.Extensions;
using quavelix.Data.Helpers;
using quavelix.Data.Notifications;
using quavelix.Data.Queries;
using quavelix.Data.Shared;
using quavelix.Droid.Animations;
using quavelix.Droid.Extensions;
using quavelix.Droid.Helpers;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using Color = Android.Graphics.Color;

namespace quavelix.Droid.Fragments
{
    /// <summary>
    /// Chat screen for one conversation. ConversationId, IsChatRunning and EarliestDate are
    /// static, so every instance shares them and the most recently created or resumed fragment
    /// decides their values.
    /// </summary>
    public class ChatMessageFragment : BaseFragment
    {
        #region UI Elements

        /// <summary>
        /// Each view property looks up its id on first access and keeps the result in its backing
        /// field; a null result is not kept, so the lookup repeats on the next access.
        /// </summary>
        private Android.Widget.RelativeLayout _chatMessageRoot;
        public Android.Widget.RelativeLayout chatMessageRoot => _chatMessageRoot ?? (_chatMessageRoot = this.FindViewById<Android.Widget.RelativeLayout>(Resource.Id.chatMessageRoot));

        private Android.Widget.ListView _conversationListView;
        public Android.Widget.ListView ConversationListView => _conversationListView ?? (_conversationListView = this.FindViewById<Android.Widget.ListView>(Resource.Id.conversationListView));

        private Android.Widget.LinearLayout _conversationListNoResult;
        public Android.Widget.LinearLayout ConversationListNoResult => _conversationListNoResult ?? (_conversationListNoResult = this.FindViewById<Android.Widget.LinearLayout>(Resource.Id.conversationListNoResult));

        private Android.Widget.ImageView _imageView1;
        public Android.Widget.ImageView imageView1 => _imageView1 ?? (_imageView1 = this.FindViewById<Android.Widget.ImageView>(Resource.Id.imageView1));

        private Android.Widget.LinearLayout _conversationBlockedMessage;
        public Android.Widget.LinearLayout ConversationBlockedMessage => _conversationBlockedMessage ?? (_conversationBlockedMessage = this.FindViewById<Android.Widget.LinearLayout>(Resource.Id.conversationBlockedMessage));

        private Android.Widget.ImageView _imageView2;
        public Android.Widget.ImageView imageView2 => _imageView2 ?? (_imageView2 = this.FindViewById<Android.Widget.ImageView>(Resource.Id.imageView2));

        private Android.Widget.EditText _txtText;
        public Android.Widget.EditText txtText => _txtText ?? (_txtText = this.FindViewById<Android.Widget.EditText>(Resource.Id.txtText));

        private Android.Widget.ImageView _btnSend;
        public Android.Widget.ImageView btnSend => _btnSend ?? (_btnSend = this.FindViewById<Android.Widget.ImageView>(Resource.Id.btnSend));

        #endregion

        #region Properties
        /// <summary>
        /// True from OnResume until OnPause of whichever fragment instance ran last.
        /// </summary>
        public static bool IsChatRunning { get; set; }
        /// <summary>
        /// Set by the constructor and again from Arguments in OnCreate; it filters incoming
        /// notifications and is the key for every query and command here.
        /// </summary>
        public static long ConversationId { get; set; }
        public string Title { get; set; }
        public string UserName { get; set; }

        /// <summary>
        /// Compared with OUTBACK after a send: when equal, the fragment hides the keyboard and goes
        /// back. The constructor argument reaches this property only through the Arguments bundle
        /// read in OnCreate.
        /// </summary>
        public int ChatOut { get; set; } = 0;

        /// <summary>
        /// Only Delete is set here; the block and unblock flags are set once BindChatDetails has
        /// the conversation data.
        /// </summary>
        public MenuStates MenuState { get; set; } = new MenuStates
        {
            Delete = true
        };

        /// <summary>
        /// The other party's id from the theme query; while it is null the hub send is skipped and
        /// the block-user and unblock-user actions do nothing.
        /// </summary>
        private long? UserId { get; set; }
        #endregion
        /// <summary>
        /// The platform recreates fragments through this constructor, so all state must come back
        /// from Arguments in OnCreate.
        /// </summary>
        public ChatMessageFragment() { }

        /// <summary>
        /// Used by the Xamarin runtime when it wraps an existing Java instance.
        /// </summary>
        public ChatMessageFragment(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }

        public ChatMessageFragment(long conversationId, string userName, string title, int chatOut = 0)
        {
            // Values go into the Arguments bundle so they survive recreation through the
            // parameterless constructor.
            Bundle args = new Bundle();
            args.PutLong("conversationId", conversationId);
            args.PutString("title", title);
            args.PutString("userName", userName);
            args.PutInt("chatOut", chatOut);

            this.Arguments = args;

            ConversationId = conversationId;
            this.Title = title;
            this.UserName = userName;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Without this flag OnCreateOptionsMenu and OnPrepareOptionsMenu are not called for
            // this fragment.
            HasOptionsMenu = true;

            // Reassigning the static ConversationId here means any fragment being created changes
            // it for all instances.
            ConversationId = Arguments.GetLong("conversationId");
            Title = Arguments.GetString("title");
            UserName = Arguments.GetString("userName");
            ChatOut = Arguments.GetInt("chatOut");
        }

        public override void OnResume()
        {
            base.OnResume();

            // AdjustResize shrinks the window when the keyboard opens, keeping the input row above
            // it.
            Activity.SetSoftInputMode(SoftInput.AdjustResize);

            // OnPause resets this to null and assigns null to both events, which removes every
            // subscriber, not only this fragment's handlers.
            NotificationData.ConversationId = ConversationId;
            NotificationData.OnMessage += OnMessage;
            NotificationData.Blocked += OnBlocked;

            string pageTitle = UserName;

            this.GetMain().SetToolbarTitle(pageTitle);

            IsChatRunning = true;

            // The adapter is built in BindView, which runs from OnViewCreated before OnResume.
            // Only an empty adapter triggers a clean load, so coming back to a kept view does not
            // reload the messages already shown.
            if (_ListViewAdapter.Count == 0)
                TaskExt.RunSafe(() => Search(true));

            // While the keyboard opens or closes, the list jumps near its end and the detail card,
            // if it has been inflated, runs a 200 ms TopMarginAnimation: opening passes false and
            // closing passes true.
            MainActivity.OnKeyboardOpened = (int keypadHeight) =>
            {
                ConversationListView.SetSelection(_ListViewAdapter.Count - 1);
                if (_chatDetailInfo != null)
                {
                    try
                    {
                        Android.Views.Animations.Animation animation = new TopMarginAnimation(_chatDetailInfo, false);
                        animation.Duration = 200;
                        _chatDetailInfo.StartAnimation(animation);
                    }
                    catch (Java.Lang.InterruptedException err)
                    {
                        err.PrintStackTrace();
                    }
                }

            };

            MainActivity.OnKeyboardClosed = () =>
            {
                ConversationListView.SetSelection(_ListViewAdapter.Count - 1);
                if (_chatDetailInfo != null)
                {
                    try
                    {

                        Android.Views.Animations.Animation animation = new TopMarginAnimation(_chatDetailInfo, true);
                        animation.Duration = 200;
                        _chatDetailInfo.StartAnimation(animation);
                    }
                    catch (Java.Lang.InterruptedException err)
                    {
                        err.PrintStackTrace();
                    }
                }


            };
        }

        public override void OnPause()
        {
            base.OnPause();
            // Clearing the keyboard hooks and notification targets stops them from touching this
            // fragment's views while it is paused.
            IsChatRunning = false;
            NotificationData.OnMessage = null;
            NotificationData.ConversationId = null;
            NotificationData.Blocked = null;
            MainActivity.OnKeyboardClosed = null;
            MainActivity.OnKeyboardOpened = null;
        }

        /// <summary>
        /// Messages for any other conversation are dropped; the adapter and list are only changed
        /// inside RunOnUi.
        /// </summary>
        private void OnMessage(GetChatMessagesQuery.Response message, long conversationId, string uid, string from, string text)
        {
            if (conversationId == ConversationId)
            {
                this.RunOnUi(() =>
                {
                    _ListViewAdapter.AppendItems(message.Messages, uid, false);
                    // The spacer header takes position 0, so the last message is at Count.
                    ConversationListView.SetSelection(_ListViewAdapter.Count);
                });
            }
        }

        /// <summary>
        /// A null conversation id never matches, so it is ignored.
        /// </summary>
        private void OnBlocked(long? convId, bool blocked)
        {
            if (convId.HasValue && convId.Value == ConversationId)
            {
                this.RunOnUi(() => SetBlockedConversation(blocked));
            }
        }

        /// <summary>
        /// A block made by this side wins: if the menu offers to unblock the conversation or the
        /// user, input stays disabled even when a notification reports blocked = false.
        /// </summary>
        private void SetBlockedConversation(bool blocked)
        {
            if (MenuState.UnBlockConversation || MenuState.UnBlockUser)
            {
                blocked = true;
            }

            txtText.Enabled = !blocked;
            btnSend.Enabled = !blocked;
            btnSend.Clickable = !blocked;

            // The banner is shown exactly when the input and send button are disabled.
            ConversationBlockedMessage.Visibility = blocked ? ViewStates.Visible : ViewStates.Gone;
        }

        private ChatMessagesViewAdapter _ListViewAdapter;
        private bool isFirstLoad;

        /// <summary>
        /// The inflated root is kept across OnCreateView calls, so isFirstLoad is true only for the
        /// first inflation and handlers are attached to the views once.
        /// </summary>
        private View _rootView;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (_rootView == null)
            {
                _rootView = inflater.Inflate(Resource.Layout.FChatMessage, container, false);
                isFirstLoad = true;
            }
            return _rootView;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // On later view creations, such as returning from the back stack, the existing views
            // already carry their adapter and handlers, so binding is skipped.
            if (isFirstLoad)
            {
                BindView();
                TaskExt.RunSafe(BindChatDetails);

                isFirstLoad = false;
            }
        }

        /// <summary>
        /// The card inflated by BindChatDetails; it stays null until that query succeeds, which is
        /// why the keyboard hooks check it.
        /// </summary>
        private View _chatDetailInfo;

        /// <summary>
        /// The query continues off the UI thread because of ConfigureAwait(false), so every view
        /// change is posted with RunOnUi. On a null or unsuccessful result no card is built and
        /// MenuState keeps only Delete.
        /// </summary>
        private async Task BindChatDetails()
        {
            var result = await new GetChatConversationThemeQuery { ConversationId = ConversationId }
                .Execute(e => this.ProceedValidations(e))
                .ConfigureAwait(false);

            if (result == null || !result.Success) return;

            this.RunOnUi(() =>
            {
                // Inflated with no parent and then added to the root layout on the next lines.
                this._chatDetailInfo = Activity.LayoutInflater.Inflate(Resource.Layout.AdditionalChatMessageView, null);

                var imageView = _chatDetailInfo.FindViewById<ImageView>(Resource.Id.myImgProfile);
                var txtAdTitle = _chatDetailInfo.FindViewById<TextView>(Resource.Id.txtAdTitle);
                var txtPrice = _chatDetailInfo.FindViewById<TextView>(Resource.Id.txtPrice);
                var lytFromUserData = _chatDetailInfo.FindViewById<LinearLayout>(Resource.Id.lytFromUserData);

                chatMessageRoot.AddView(_chatDetailInfo);

                txtPrice.Text = result.Data.AdPrice;
                // The title starts as UserName and is replaced by the ad title or the store's user
                // name below.
                txtAdTitle.Text = UserName;
                string imageUrl = null;

                // An ad takes priority over a store. With neither, the card is added but hidden,
                // has no click handler and no image URL.
                if (!result.Data.IsAdNull)
                {
                    imageUrl = new GetImageUrlQuery
                    {
                        Title = result.Data.AdTitle.Name,
                        Guid = result.Data.AdImgTitle,
                        Width = 200,
                        Height = 200,
                        IsVideo = false.ToString(),
                        Date = result.Data.AdImgDate
                    }.Execute();

                    _chatDetailInfo.Click += (sender, args) =>
                    {
                        this.GetMain().GoToAdDetails(result.Data.AdId, result.Data.AdTitle.Name, Resource.Animation.grow_from_top_short, true);
                    };

                    txtAdTitle.Text = result.Data.AdTitle.Name;
                }
                else if (result.Data.IsStore)
                {
                    imageUrl = new GetImageUrlQuery
                    {
                        Title = result.Data.UserLogin,
                        Guid = result.Data.UserImgTitle,
                        Width = 200,
                        Height = 200,
                        IsVideo = false.ToString(),
                        Date = result.Data.UserImgDate
                    }.Execute();

                    _chatDetailInfo.Click += (sender, args) =>
                    {
                        this.GetMain().GoToStoreDetails(result.Data.UserLogin, result.Data.UserName);
                    };

                    txtAdTitle.Text = result.Data.UserName;
                }
                else
                    _chatDetailInfo.Visibility = ViewStates.Gone;

                // Any earlier request on the image view is cancelled first; if loading throws, the
                // image is hidden instead.
                if (!string.IsNullOrWhiteSpace(imageUrl))
                {
                    try
                    {
                        Picasso3Http.With(Activity).CancelRequest(imageView);
                        Picasso3Http.With(Activity)
                            .Load(imageUrl).Error(Resource.Drawable.default_user_picture)
                            .Resize(200, 200)
                            .Into(imageView);
                    }
                    catch (Exception)
                    {
                        imageView.Visibility = ViewStates.Invisible;
                    }
                }

                // A status row goes into the sender area; it is shown only when StatusValue is not
                // Undefined and StatusText is not null, and its icon is the visited one only for
                // StatusVisited.
                View additionalView = Activity.LayoutInflater.Inflate(Resource.Layout.ItemAdditionalView, null);

                RelativeLayout additionalRootView = additionalView.FindViewById<RelativeLayout>(Resource.Id.root);
                ImageView additionalImgProfile = additionalView.FindViewById<ImageView>(Resource.Id.myImgProfile);
                TextView additionalTxtTitle = additionalView.FindViewById<TextView>(Resource.Id.txtTitle);
                TextView additionalTxtTime = additionalView.FindViewById<TextView>(Resource.Id.txtTime);
                additionalTxtTime.Visibility = ViewStates.Gone;

                LinearLayout.LayoutParams llpPostInfo = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
                {
                    Weight = 0,
                    Gravity = GravityFlags.Right | GravityFlags.CenterVertical
                };

                lytFromUserData.AddView(additionalView, llpPostInfo);

                bool hasStatus = result.Data.StatusValue != ChatStatusType.Undefined && result.Data.StatusText != null;
                additionalRootView.Visibility = hasStatus ? ViewStates.Visible : ViewStates.Gone;
                additionalRootView.SetBackgroundColor(Color.Transparent);

                if (hasStatus)
                {
                    additionalTxtTitle.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(Activity, Resource.Color.dot_dark_screen1)));
                    additionalTxtTitle.Text = result.Data.StatusText;
                    int imageId = result.Data.StatusValue == ChatStatusType.StatusVisited ?
                        Resource.Drawable.ic_in_conversation_ad_visited : Resource.Drawable.ic_in_conversation_ad_non_visited;
                    additionalImgProfile.SetImageDrawable(ResourcesCompat.GetDrawable(Resources, imageId, null));
                }

                // Any block on the conversation disables input; SetBlockedConversation may also
                // force it because of MenuState.
                if (result.Data.IsAnyBlocked)
                {
                    SetBlockedConversation(true);
                }
            });

            // Block and unblock flags are opposites for the conversation; the user pair also needs
            // UserId. Example: IsBlockedUser true with UserId null leaves both user items false.
            UserId = result.Data.UserId;

            MenuState.BlockConversation = !result.Data.IsBlockedConversation;
            MenuState.UnBlockConversation = result.Data.IsBlockedConversation;

            MenuState.BlockUser = !result.Data.IsBlockedUser && UserId.HasValue;
            MenuState.UnBlockUser = (result.Data.IsBlockedUser) && UserId.HasValue;

            MenuState.Delete = true;

            // Invalidating the menu makes the platform call OnPrepareOptionsMenu, which applies
            // these flags.
            this.RunOnUi(() => this.GetMain().InvalidateOptionsMenu());
        }

        #region Main methods
        /// <summary>
        /// Number of messages asked for in each history request.
        /// </summary>
        private const int PageSize = 25;

        private void BindView()
        {
            // An empty header of height adjustHeight takes list position 0, shifting every message
            // down by one; seeing position 0 therefore means the top of the history is reached.
            View header = new View(Activity);
            int headerHeight = (int)Resources.GetDimension(Resource.Dimension.adjustHeight);
            header.SetMinimumHeight(headerHeight);
            ConversationListView.AddHeaderView(header);

            this._ListViewAdapter = new ChatMessagesViewAdapter(Activity);
            ConversationListView.Adapter = _ListViewAdapter;

            // Older pages load once scrolling stops with the header visible, messages present and
            // the last page not empty; Search(false) then uses EarliestDate as the cursor.
            ConversationListView.ScrollStateChanged += (sender, args) =>
            {
                bool reachedFirstLine = ConversationListView.FirstVisiblePosition == 0
                               && _ListViewAdapter.Count > 0;

                if (reachedFirstLine
                    && !IsEmpty
                    && args.ScrollState == Android.Widget.ScrollState.Idle)
                {
                    TaskExt.RunSafe(() => Search(false));
                }

            };

            // Starting an hour back lets the first keystroke send a typing signal at once.
            lastTextChanged = DateTime.UtcNow.AddHours(-1);

            btnSend.Click += BtnSendOnClick;
            txtText.TextChanged += (sender, args) =>
            {
                // At most one typing signal every three seconds. Example: keystrokes at 0 s, 1 s,
                // 2 s and 3.5 s send signals at 0 s and 3.5 s only.
                if (lastTextChanged < DateTime.UtcNow.AddSeconds(-3))
                {
                    lastTextChanged = DateTime.UtcNow;
                    TaskExt.RunSafe(() => ChatHubClient.TypingMsg(ConversationId));
                }
            };
        }

        private void BtnSendOnClick(object sender, EventArgs eventArgs)
        {
            // Empty or whitespace-only text is not sent.
            if (string.IsNullOrWhiteSpace(txtText.Text)) return;

            // The message is shown at once marked StillSending, and the same fresh uid is handed
            // to both send paths in SendMsg.
            string uid = Guid.NewGuid().ToString();
            _ListViewAdapter.AddItem(new GetChatMessagesQuery.Response.MessageItem
            {
                Text = txtText.Text,
                IsYour = true,
                SendDateValue = DateTime.UtcNow,
                HasImage = false,
                HasText = true,
                IsReaded = false,
                StillSending = true,
                Uid = uid
            });
            ConversationListView.SetSelection(_ListViewAdapter.Count);

            // The text is copied before the box is cleared, because clearing changes txtText.Text.
            string txt = txtText.Text;
            txtText.Text = "";
            TaskExt.RunSafe(() => SendMsg(uid, txt));
        }

        private void SendMsg(string uid, string txt)
        {
            TaskExt.RunSafe(async () =>
            {
                // Without UserId the hub is not called and success is false. When the hub send
                // fails too, the message goes through SendChatMessageCommand with the same uid.
                bool success = UserId.HasValue && await ChatHubClient.SendMsg(ConversationId, UserId.Value, txt, null, uid).ConfigureAwait(false);
                if (!success)
                {
                    await new SendChatMessageCommand()
                    {
                        Text = txt,
                        ConversationId = ConversationId,
                        AdvertiserId = PazarSettings.AdvertiserId,
                        Uid = uid
                    }
                        .Execute(e => this.ProceedValidations(e))
                        .ConfigureAwait(false);
                }
                // This runs whether or not either send succeeded.
                if (ChatOut == ChatMessageFragment.OUTBACK)
                {
                    this.RunOnUi(() =>
                    {
                        this.GetMain().HideSoftInput();
                        this.GetMain().OnBackPressed();
                    });
                }
            });
        }

        #endregion

        #region Search
        /// <summary>
        /// Values for ChatOut: OUTNO stays on the chat after sending, OUTBACK leaves it.
        /// </summary>
        public const int OUTNO = 0;
        public const int OUTBACK = 1;
        private DateTime lastTextChanged;

        /// <summary>
        /// Paging cursor shared by all instances: a clean search resets it to null for the newest
        /// page, and each loaded page sets it to the adapter's earliest message date.
        /// </summary>
        private static DateTime? EarliestDate;
        private bool IsEmpty;

        /// <summary>
        /// A clean search loads the newest page and scrolls to the end; a non-clean one asks for
        /// messages before EarliestDate.
        /// </summary>
        private async Task Search(bool clean)
        {
            this.GetMain().ShowProgressLoading();

            if (clean)
                EarliestDate = null;

            var query = new GetChatHistoryQuery.ForAppSinceDate
            {
                BeforeDate = EarliestDate,
                ConversationId = ConversationId,
                PageSize = PageSize
            };


            var messages = await query.Execute(e => this.ProceedValidations(e)).ConfigureAwait(false);
            // Once a page comes back empty, the scroll handler stops asking for older pages of
            // this chat until another search runs.
            IsEmpty = messages.Data?.IsEmpty ?? false;

            // An empty or failed page leaves the list and the no-result view as they are; only the
            // progress indicator is hidden.
            if (messages.Success && !IsEmpty)
            {

                this.RunOnUi(() =>
                {
                    // All message blocks are flattened into one list, and clean is passed to the
                    // adapter with it.
                    _ListViewAdapter.AppendItems(
                        messages.Data.MessageBlocks.SelectMany(r => r.Messages).ToList(), null, clean);
                    if (clean)
                        ConversationListView.SetSelection(_ListViewAdapter.Count);
                    EarliestDate = this._ListViewAdapter.GetEarliestDate();

                    // The no-result view and the list swap visibility based on whether the adapter
                    // holds any item.
                    var hasMessages = _ListViewAdapter.Count > 0;
                    ConversationListNoResult.Visibility = hasMessages ? ViewStates.Gone : ViewStates.Visible;
                    ConversationListView.Visibility = hasMessages ? ViewStates.Visible : ViewStates.Gone;
                });
            }

            this.GetMain().HideProgress();
        }
        #endregion

        #region Menu

        /// <summary>
        /// Items are addressed by position, so chatMessageMenu must list block conversation,
        /// unblock conversation, block user, unblock user and delete in that order.
        /// </summary>
        public override void OnPrepareOptionsMenu(IMenu menu)
        {

            menu.GetItem(0).SetVisible(MenuState.BlockConversation);
            menu.GetItem(1).SetVisible(MenuState.UnBlockConversation);

            menu.GetItem(2).SetVisible(MenuState.BlockUser);
            menu.GetItem(3).SetVisible(MenuState.UnBlockUser);

            menu.GetItem(4).SetVisible(MenuState.Delete);

            base.OnPrepareOptionsMenu(menu);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.chatMessageMenu, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        /// <summary>
        /// Each action starts in the background, and the method returns the base result without
        /// waiting for it.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case (Resource.Id.DeleteConversation):
                    TaskExt.RunSafe(() => DeleteConversation());
                    break;

                case (Resource.Id.BlockConversation):
                    TaskExt.RunSafe(() => BlockConversation());
                    break;
                case (Resource.Id.UnBlockConversation):
                    TaskExt.RunSafe(() => UnBlockConversation());
                    break;

                case (Resource.Id.BlockUser):
                    TaskExt.RunSafe(() => BlockUser());
                    break;
                case (Resource.Id.UnBlockUser):
                    TaskExt.RunSafe(() => UnBlockUser());
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// After a successful hide, the app returns to the chat list unless the activity is
        /// finishing.
        /// </summary>
        private async Task DeleteConversation()
        {
            await new HideChatConversationCommand
            {
                ConversationId = ConversationId
            }
                .Execute(e => this.ProceedValidations(e), s =>
                {
                    if (Activity.IsFinishing) return;
                    this.GetMain().GotoChatList(true);
                })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// On success the conversation flags swap, so the menu then offers to unblock; the menu is
        /// refreshed on the UI thread.
        /// </summary>
        private async Task BlockConversation()
        {
            await new BlockChatConversationCommand
            {
                ConversationId = ConversationId
            }
            .Execute(e => this.ProceedValidations(e), s =>
            {
                if (Activity.IsFinishing) return;
                MenuState.BlockConversation = false;
                MenuState.UnBlockConversation = true;
                this.RunOnUi(() => { this.GetMain().InvalidateOptionsMenu(); });
            })
            .ConfigureAwait(false);
        }
        /// <summary>
        /// Mirror of BlockConversation: on success the menu offers to block the conversation again.
        /// </summary>
        private async Task UnBlockConversation()
        {
            await new UnblockChatConversationCommand
            {
                ConversationId = ConversationId
            }
                .Execute(e => this.ProceedValidations(e), s =>
                {
                    if (Activity.IsFinishing) return;
                    MenuState.BlockConversation = true;
                    MenuState.UnBlockConversation = false;
                    this.RunOnUi(() => { this.GetMain().InvalidateOptionsMenu(); });
                })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Blocking the user flips the user flags, so the menu then offers to unblock the user.
        /// </summary>
        private async Task BlockUser()
        {
            // Without a known user id nothing is sent and the menu is left as it is.
            if (!UserId.HasValue) return;
            await new BlockChatUserCommand
            {
                BlockUserId = UserId.Value
            }
           .Execute(e => this.ProceedValidations(e), s =>
           {
               if (Activity.IsFinishing) return;
               MenuState.BlockUser = false;
               MenuState.UnBlockUser = true;
               this.RunOnUi(() => { this.GetMain().InvalidateOptionsMenu(); });
           })
            .ConfigureAwait(false);
        }
        /// <summary>
        /// Mirror of BlockUser: on success the user flags swap back, and nothing happens without a
        /// UserId.
        /// </summary>
        private async Task UnBlockUser()
        {
            if (!UserId.HasValue) return;
            await new UnblockChatUserCommand
            {
                UnblockUserId = UserId.Value
            }
                .Execute(e => this.ProceedValidations(e), s =>
                {
                    if (Activity.IsFinishing) return;
                    MenuState.BlockUser = true;
                    MenuState.UnBlockUser = false;
                    this.RunOnUi(() => { this.GetMain().InvalidateOptionsMenu(); });
                })
                .ConfigureAwait(false);
        }

        #endregion
    }
}
