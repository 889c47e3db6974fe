/*
 * Groups enums for the current page or pager fragment, the outcome of a live data fetch and the
 * network connection type; they are referenced as clsEnums.eName.
 */
namespace syroNex
{
    public static class clsEnums
    {

        #region enums
        public enum eCurrentFragmentInViewPager
        {
            notInViewMainFrame,
            analytics,
            live,
            comingSoon1,
            comingSoon2
        }

        public enum eCurrentMainPage
        {
            analytics,
            live,
            generatorActions,
            alerts
        }
        public enum eGetLiveResult
        {
            noUpdate,
            fullUpdate,
            partialUpdate,
        }
        public enum eConnectivityType
        {
            wifi,
            mobile,
            none
        }
        #endregion
    }
}
