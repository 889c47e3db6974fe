/*
 * Shows the groups of the fleet chosen in viewFleetsList and passes the selected group on to
 * viewScanSparta. OnCreate awaits setGroups before inflating the layout, so the screen has no
 * content until that call completes. setGroups asks webAPIManager for the groups of
 * clsSystem.FleetId. The adapter is bound to the group names, and a tap writes GroupId and
 * GroupName to clsSystem for the next screen. Back clears the stored fleet and returns to the
 * fleet list; addControls lays out the headers, border strips and list with a local
 * ControlsManager.
 */
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.App;
using Android.OS;
using Android.Util;
using Android.Content;
using Android.Widget;
using Android.Graphics;

using Android.Graphics.Drawables;
using x_Android;
using x_commonLanlavia;
using Android.Views;

namespace syroNex.Activities
{

    [Activity()]
    public class viewGroupsList : Activity
    {
        private ListView listView;
        /// <summary>
        /// Group name to id. A repeated name keeps the last id seen, and the key order feeds both
        /// the adapter and groupClicked.
        /// </summary>
        private Dictionary<string, int> _groupDictionary;

        /// <summary>
        /// Because this is async void, Android does not wait for the task: control returns at the
        /// first await that does not finish at once, and the remaining steps run when the groups
        /// arrive.
        /// </summary>
        protected async override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _groupDictionary = new Dictionary<string, int>();

            await setGroups();

            SetContentView(Resource.Layout.viewGroupsList);
            ActionBar.Hide();

            listView = FindViewById<ListView>(Resource.Id.listView);

            listView.Adapter = new HomeScreenAdapter(this, _groupDictionary.Keys.ToList());
            listView.ItemClick += groupClicked;

            addControls();
        }

        void groupClicked(object sender, AdapterView.ItemClickEventArgs args)
        {
            // Positions index the same key list that was built for the adapter; for example,
            // tapping row 0 of [A, B] selects A.
            var groupName = _groupDictionary.Keys.ToList()[args.Position];
            clsSystem.GroupId = _groupDictionary[groupName];
            clsSystem.GroupName = groupName;
            TransitionManager.StartTransition(this, typeof(viewScanSparta), TransitionManager.eAnimation.slideLeft);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            // Resets the fleet selection to an empty name and id -1; viewFleetsList sets both
            // again when a fleet is tapped.
            clsSystem.FleetName = string.Empty;
            clsSystem.FleetId = -1;
            TransitionManager.StartTransition(this, typeof(viewFleetsList), TransitionManager.eAnimation.slideRight);

        }

        private async Task<bool> setGroups()
        {
            var listOfGroups = await webAPIManager.GetGroups(clsSystem.FleetId);
            foreach (var item in listOfGroups.Groups)
            {
                _groupDictionary[item.Name] = item.Id;
            }

            // True when at least one group arrived. OnCreate ignores this result, so an empty
            // reply simply shows no rows.
            return _groupDictionary.Keys.Count > 0;
        }

        private void addControls()
        {
            listView.Divider = new ColorDrawable(Color.ParseColor("#cbcbcb"));
            listView.DividerHeight = 1;

            ControlsManager controlsManager = new ControlsManager(clsSystem.LayoutGrid);

            TextView FleetBack = FindViewById<TextView>(Resource.Id.txtFleetpBack);
            controlsManager.Add(1, 1, 12, 0.65, ControlsManager.eLayoutOptions.NothingExtraIs3D, FleetBack);
            FleetBack.SetBackgroundColor(Color.ParseColor("#1f5d60"));
            // The header shows the fleet name that viewFleetsList stored before this screen
            // opened.
            FleetBack.Text = clsSystem.FleetName;
            FleetBack.SetPadding(130, 0, 0, 0);
            FleetBack.SetTextSize(ComplexUnitType.Dip, 24.5f);

            TextView GroupsHead = FindViewById<TextView>(Resource.Id.txtGroupsHeadOfListOfGroup);
            controlsManager.Add(1, 1.65, 12, 1, ControlsManager.eLayoutOptions.NothingExtraIs3D, GroupsHead);
            GroupsHead.Text = "Choose a group";
            GroupsHead.SetPadding(130, 25, 0, 0);
            GroupsHead.SetTextSize(ComplexUnitType.Dip, 25);
            GroupsHead.SetBackgroundColor(Color.ParseColor("#4d7276"));

            TextView _line_1 = FindViewById<TextView>(Resource.Id.txtLine);
            _line_1.SetBackgroundColor(Color.ParseColor("#cbcbcb"));

            controlsManager.Add(1, 3.45, 12, 0.01, ControlsManager.eLayoutOptions.NothingExtraIs3D, _line_1);

            controlsManager.Add(1, 3.45, 1, 20, ControlsManager.eLayoutOptions.NothingExtraIs3D, FindViewById<TextView>(Resource.Id.txtLeftSideCexter));

            FindViewById<TextView>(Resource.Id.txtLeftSideCexter).SetBackgroundColor(Color.White);
            FindViewById<TextView>(Resource.Id.txtLeftSideCexter).BringToFront();

            controlsManager.Add(12, 3.45, 1, 20, ControlsManager.eLayoutOptions.NothingExtraIs3D, FindViewById<TextView>(Resource.Id.txtRrightSideCexter));
            FindViewById<TextView>(Resource.Id.txtRrightSideCexter).SetBackgroundColor(Color.White);
            FindViewById<TextView>(Resource.Id.txtRrightSideCexter).BringToFront();

            FindViewById<RelativeLayout>(Resource.Id.rlistPlaceHolder).SetBackgroundColor(Color.White);

            controlsManager.Add(1, 3.5, 12, 35, ControlsManager.eLayoutOptions.NothingExtraIs3D, FindViewById(Resource.Id.listView));

            controlsManager.SetFont(sTypeface.FontRegular, GroupsHead.Id, FleetBack.Id);
        }
    }
}
