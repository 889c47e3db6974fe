/*
 * Lists the fleets returned by webAPIManager.GetFleets in a tappable ListView and passes the
 * chosen fleet on to viewGroupsList. OnCreate fills _fleetDictionary from the web call before the
 * layout is inflated. It then binds the adapter to the dictionary's key list and has addControls
 * place and style the header, border strips and waiting image through a ControlsManager. A tap
 * stores the fleet name and id on clsSystem, where viewGroupsList reads them, starts the spinner
 * and slides left; Back slides right to viewLogin.
 */
using System.Linq;
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Util;
using Android.Content;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Views.Animations;
using x_Android;
using x_commonLanlavia;

namespace syroNex.Activities
{
    [Activity()]
    public class viewFleetsList : Activity
    {
        private ListView listView;
        /// <summary>
        /// Fleet name to id. Names are the keys, so two fleets sharing a name collapse into one row
        /// that holds the later id.
        /// </summary>
        private Dictionary<string, int> _fleetDictionary;
        /// <summary>
        /// Created in addControls and reused by fleetClicked to reach the waiting image, so
        /// addControls must run before any click is handled.
        /// </summary>
        private ControlsManager _controlsManager;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _fleetDictionary = new Dictionary<string, int>();

            setFleets();

            // Android requires RequestFeature to come before SetContentView; calling it after
            // content is set throws.
            Window.RequestFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.viewFleetsList);
            listView = FindViewById<ListView>(Resource.Id.listView);

            // The adapter gets a list built from the keys, and fleetClicked rebuilds that list the
            // same way, so row positions line up only while the dictionary stays unchanged.
            listView.Adapter = new HomeScreenAdapter(this, _fleetDictionary.Keys.ToList());
            listView.ItemClick += fleetClicked;

            addControls();
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            // base.OnBackPressed finishes this activity, and the transition back to the login
            // screen starts after that.
            TransitionManager.StartTransition(this, typeof(viewLogin), TransitionManager.eAnimation.slideRight);

        }

        void fleetClicked(object sender, AdapterView.ItemClickEventArgs args)
        {
            // Example: with keys [North, South], tapping row 1 picks South and stores South's id.
            var fleetName = _fleetDictionary.Keys.ToList()[args.Position];
            clsSystem.FleetName = fleetName;
            clsSystem.FleetId = _fleetDictionary[fleetName];

            // The waiting image that addControls hid is made visible and set rotating while
            // viewGroupsList loads its groups.
            FindViewById(Resource.Id.imgvWaitingTilGroups).Visibility = ViewStates.Visible;
            _controlsManager.ImageView(Resource.Id.imgvWaitingTilGroups).StartAnimation(AnimationManager.Rotation);

            TransitionManager.StartTransition(this, typeof(viewGroupsList), TransitionManager.eAnimation.slideLeft);
        }

        private void setFleets()
        {
            var listOfFleets = webAPIManager.GetFleets();
            foreach (var item in listOfFleets.Fleets)
            {
                // Uses indexer assignment rather than Add, so a repeated name overwrites the
                // earlier entry instead of throwing.
                _fleetDictionary[item.Name] = item.Id;
            }
        }

        private void addControls()
        {
            listView.Divider = new ColorDrawable(Color.ParseColor("#cbcbcb"));
            listView.DividerHeight = 1;
            
            TextView FleetHead = FindViewById<TextView>(Resource.Id.txtFleetHeadOfListOfGroup);
            _controlsManager = new ControlsManager(clsSystem.LayoutGrid);
            _controlsManager.Add(1, 1.5, 12, 1, ControlsManager.eLayoutOptions.NothingExtraIs3D, FleetHead);
            FleetHead.Text = "Choose a fleet";
            FleetHead.SetPadding(130, 25, 0, 0);
            FleetHead.SetTextSize(ComplexUnitType.Dip, 25);
            FleetHead.SetBackgroundColor(Color.ParseColor("#4d7276"));

            TextView FleetBack = FindViewById<TextView>(Resource.Id.txtFleetpBack);
            _controlsManager.Add(1, 1, 12, 0.5, ControlsManager.eLayoutOptions.NothingExtraIs3D, FleetBack);
            FleetBack.SetBackgroundColor(Color.ParseColor("#1f5d60"));

            TextView _line_1 = FindViewById<TextView>(Resource.Id.txtLine);
            _line_1.SetBackgroundColor(Color.ParseColor("#cbcbcb"));
            _controlsManager.Add(1, 3.45, 12, 0.01, ControlsManager.eLayoutOptions.NothingExtraIs3D, _line_1);

            _controlsManager.Add(1, 3.5, 12, 35, ControlsManager.eLayoutOptions.NothingExtraIs3D, FindViewById(Resource.Id.listView));

            _controlsManager.Add(1, 3.45, 1, 20, ControlsManager.eLayoutOptions.NothingExtraIs3D, FindViewById<TextView>(Resource.Id.txtLeftSideCexter));

            FindViewById<TextView>(Resource.Id.txtLeftSideCexter).SetBackgroundColor(Color.White);
            FindViewById<TextView>(Resource.Id.txtLeftSideCexter).BringToFront();

            _controlsManager.Add(12, 3.45, 1, 20, ControlsManager.eLayoutOptions.NothingExtraIs3D, FindViewById<TextView>(Resource.Id.txtRrightSideCexter));
            FindViewById<TextView>(Resource.Id.txtRrightSideCexter).SetBackgroundColor(Color.White);
            FindViewById<TextView>(Resource.Id.txtRrightSideCexter).BringToFront();


            FindViewById<RelativeLayout>(Resource.Id.rlistPlaceHolder).SetBackgroundColor(Color.White);

            // The waiting image is positioned here but stays invisible until a fleet is tapped.
            _controlsManager.Add(7, 11.5, 6, 0.8, ControlsManager.eLayoutOptions.layout3Didly3Didly, FindViewById(Resource.Id.imgvWaitingTilGroups));
            FindViewById(Resource.Id.imgvWaitingTilGroups).Visibility = ViewStates.Invisible;

            _controlsManager.SetFont(sTypeface.FontRegular, FleetHead.Id);
        }
    }
}
