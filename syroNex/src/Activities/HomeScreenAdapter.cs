using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;

namespace syroNex.Activities
{
    /// <summary>
    /// List adapter of the fleet and group names: one text row a name, in the list's order.
    /// </summary>
    public class HomeScreenAdapter : BaseAdapter<string>
    {
        private Activity _activity;
        private List<string> _items;

        public HomeScreenAdapter(Activity activity, List<string> items)
        {
            _activity = activity;
            _items = items;
        }

        public override string this[int position] => _items[position];

        public override int Count => _items.Count;

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView as TextView ?? new TextView(_activity);
            view.Text = _items[position];
            return view;
        }
    }
}
