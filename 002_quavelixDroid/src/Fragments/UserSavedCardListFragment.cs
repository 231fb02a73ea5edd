/*
 * Loads the current advertiser's saved cards and lists them, or shows a no-results layout when
 * there are none. OnViewCreated awaits LoadPageData with ConfigureAwait(false) and then calls
 * BindView, which sends its view changes through RunOnUi. The list adapter gets two callbacks: one
 * shows a toast through the main activity, the other opens the card edit page for the chosen card.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using quavelix.Data.Base;
using quavelix.Data.Commands;
using quavelix.Data.Models;
using quavelix.Data.Queries;
using quavelix.Data.Res;
using quavelix.Data.Shared;
using quavelix.Droid.Adapters;
using quavelix.Droid.Extensions;

namespace quavelix.Droid.Fragments
{
    public class UserSavedCardListFragment : BaseFragment
    {
        View _rootView;
        ListView _cardsListView;
        TextView _cardListlabel;
        /// <summary>
        /// Null until the query succeeds; BindView treats null and empty in the same way.
        /// </summary>
        List<CardViewModel> _cards;
        public LinearLayout AdsSwipeRefreshLayout { get; private set; }
        public LinearLayout NoResultsLayout { get; private set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflation and the toolbar title happen only on the first call; later calls return
            // the cached view without setting the title again.
            if (_rootView == null)
            {
                _rootView = inflater.Inflate(Resource.Layout.UserCardListFragmentLayout, container, false);
                this.GetMain().SetToolbarTitle(Strings.SavedCardsList);

            }

            return _rootView;
        }




        public async override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);


            // ConfigureAwait(false) means BindView may continue on a thread other than the UI
            // thread.
            await LoadPageData().ConfigureAwait(false);

            BindView();
        }


        async Task LoadPageData()
        {
            var userCards = await new GetCardsByAdvertiserIdQuery
            {
                CurrentAdvertiserId = PazarSettings.AdvertiserId
            }.Execute().ConfigureAwait(false);

            if (userCards.Success)
            {
                _cards = userCards.Data;
            }
        }

        public void BindView()
        {

            NoResultsLayout = _rootView.FindViewById<LinearLayout>(Resource.Id.cardsNoResultsLayout);
            _cardsListView = _rootView.FindViewById<ListView>(Resource.Id.cardsListView);
            _cardListlabel = _rootView.FindViewById<TextView>(Resource.Id.cardList_label);

            // Example: a failed query (null) or zero cards hides the label and the list and shows
            // the no-results layout; otherwise the visibilities stay unchanged and only the
            // adapter is set.
            if (_cards == null || _cards.Count == 0)
            {
                this.RunOnUi(() => {
                    _cardListlabel.Visibility = ViewStates.Invisible;
                    _cardsListView.Visibility = ViewStates.Invisible;
                    NoResultsLayout.Visibility = ViewStates.Visible;
                });
            }
            else
            {

                this.RunOnUi(() => {
                    _cardsListView.Adapter = new UserCardListViewAdapter(Context,
                                                                         _cards,
                                                                         value =>
                                                                         { this.GetMain()?.ShowToast(value); },
                                                                         RedirectToCardUpdate);
                });
            }

        }

        void RedirectToCardUpdate(CardViewModel cardViewModel)
        {
            this.GetMain()
                .GoCardEditFragment(cardViewModel);
        }
    }
}
