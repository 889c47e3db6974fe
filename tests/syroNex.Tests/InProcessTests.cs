/*
 * Runs app code directly inside the test process against one phone that the fixture boots once, so
 * every test shares clsSystem's static state. Tests drive screens with text commands through
 * Phone.Do, run UI-thread code through Phone.Post, then inspect clsSystem, its DBManager and the
 * styled text that sTypeface builds. Because login and selection carry over from one test to the
 * next, each test first waits for or sets up the state it depends on. Span checks go through
 * assertSpans, which uses describe to turn each span into a comparable string.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Widget;
using x_AndroidViews;
using Xunit;

namespace syroNex.Tests
{
    /// <summary>
    /// Logout, DbManager's rules, styled text, the crash log and the login's restore of the saved
    /// selection, called in this process on one stand-in phone (the app keeps static state)
    /// against the stand-in server.
    /// </summary>
    public class InProcessTests : IClassFixture<InProcessTests.Fixture>
    {
        /// <summary>
        /// The server, and one phone booted to the login screen for all the tests.
        /// </summary>
        public sealed class Fixture : IDisposable
        {
            /// <summary>
            /// Owns the server and the storage folder. The phone is created on Lab.Storage, so
            /// files the app writes, such as its database and crash log, land where tests can read
            /// them.
            /// </summary>
            public PhoneLab Lab { get; } = new PhoneLab();
            public Android.Phone Phone { get; }

            public Fixture()
            {
                // The boot taps past the permission explanation, allows the prompt and waits for
                // the login screen, the same steps as the Boot script in PhoneJobTests.
                Lab.StartServer();
                Phone = new Android.Phone(typeof(clsApplication).Assembly, Lab.Storage);
                Phone.Start();
                Phone.Do("tap BtnGotIt");
                Phone.Do("allow");
                Phone.Do("wait viewLogin");
            }

            /// <summary>
            /// Disposing the lab is the only teardown; the phone is not disposed separately.
            /// </summary>
            public void Dispose() => Lab.Dispose();
        }

        private readonly Fixture fx;

        public InProcessTests(Fixture fx)
        {
            this.fx = fx;
        }

        /// <summary>
        /// Commands run in order, and the first one whose output reports a phone timeout fails the
        /// test. The output is otherwise ignored.
        /// </summary>
        private void run(params string[] commands)
        {
            foreach (var command in commands)
                Assert.DoesNotContain("[phone] timeout", fx.Phone.Do(command));
        }

        /// <summary>
        /// The text and its spans, each as "kind value start-end", in any order.
        /// </summary>
        private static void assertSpans(Java.Lang.ICharSequence text, string expected, params string[] spans)
        {
            // Fails unless the text is a SpannableString. Both span lists are then sorted before
            // comparing, so the order spans were attached in doesn't matter, but duplicates must
            // match in count.
            var s = Assert.IsType<SpannableString>(text);
            Assert.Equal(expected, s.ToString());
            // Each entry is describe's text plus the span's start and end offsets, with the end
            // exclusive, for example "size 14 dip 0-5".
            var actual = s.GetSpans(0, s.Length(), null).Select(o => describe(o) + $" {s.GetSpanStart(o)}-{s.GetSpanEnd(o)}");
            Assert.Equal(spans.OrderBy(x => x), actual.OrderBy(x => x));
        }

        private static string describe(Java.Lang.Object span)
        {
            var paint = new TextPaint();
            switch (span)
            {
                case AbsoluteSizeSpan a: return $"size {a.Size} {(a.Dip ? "dip" : "px")}";
                // The cast to Color makes the value print as #AARRGGBB, for example #FFFFFFFF for
                // Color.White.
                case ForegroundColorSpan f: return "color " + (Color)f.ForegroundColor;
                case BackgroundColorSpan b: return "background " + (Color)b.BackgroundColor;
                // The span is applied to two fresh paints, one for drawing and one for measuring.
                // The entry names the drawn typeface and adds the measured one only when the two
                // differ.
                case CustomTypefaceSpan t:
                    var measured = new TextPaint();
                    t.UpdateDrawState(paint);
                    t.UpdateMeasureState(measured);
                    return "font " + paint.Typeface + (measured.Typeface == paint.Typeface ? "" : " measured in " + measured.Typeface);
                // Any other span kind falls back to its type name, so an unexpected span still
                // shows up as a mismatch.
                default: return span.GetType().Name;
            }
        }

        [Fact]
        public async Task LogoutClearsAndSavesTheSessionAndOpensLogin()
        {
            var phone = fx.Phone;
            // Logs in through the screens so that clsSystem.Token is set before the logout.
            run("wait viewLogin", "type Login_TxtUsername tech", "type Login_TxtPassword secret", "tap Login_BtnContinue", "wait viewFleetsList");
            Assert.NotEqual("", clsSystem.Token);
            // Saves a state with fleet g3 so the test can see that logout overwrites the stored
            // selection.
            await clsSystem.DBManager.updateState(new clsUserState("tech", "", "", "", "English", false, true, "g3"));

            // Logout runs on the UI thread with the front activity, after the in-memory selection
            // is set to type g and id 3.
            phone.Post(() =>
            {
                clsSystem.State.SelectedFleet = "g3";
                clsSystem.SelectedObjectType = "g";
                clsSystem.SelectedObjectId = "3";
                clsSystem.Logout(phone.Front, true);
            });
            run("wait viewLogin");

            // Logout resets the selection to type u with id -1 and empties the token and the
            // in-memory password.
            Assert.Equal(("", "", "u", "-1"), (clsSystem.Token, clsSystem.State.Password, clsSystem.SelectedObjectType, clsSystem.SelectedObjectId));
            var saved = clsSystem.DBManager.getState();
            // The saved row keeps the username, but its selected fleet is cleared.
            Assert.Equal(("tech", ""), (saved.Username, saved.SelectedFleet));
            Assert.IsType<viewLogin>(phone.Front);
        }

        /// <summary>
        /// ControlsManager.GetControls matches the exact type, so the login's dark grey for plain
        /// TextViews leaves the EditTexts in their state colours; fonts go by the controls' tags.
        /// </summary>
        [Fact]
        public void LoginStylesEachControlByItsTypeAndTag()
        {
            var phone = fx.Phone;
            run("wait viewLogin");
            // The views are read inside Post so they are touched on the UI thread.
            phone.Post(() =>
            {
                var username = phone.Front.FindViewById<EditText>(Resource.Id.Login_TxtUsername);
                var label = phone.Front.FindViewById<TextView>(Resource.Id.Login_TxtTag_username);
                Assert.Equal(sColor.talnotec_black, (Color)username.CurrentTextColor);
                Assert.Equal(sColor.talnotec_darkGrey, (Color)label.CurrentTextColor);
                // Assert.Same requires the exact shared Typeface instance, not merely an equal
                // one.
                Assert.Same(sTypeface.FontRegular, username.Typeface);
                Assert.Same(sTypeface.Light, label.Typeface);
            });
        }

        [Fact]
        public async Task DbManagerKeepsSettingsAndStateByItsRules()
        {
            var db = clsSystem.DBManager;
            // Writing the same key twice replaces its value, as the second read shows.
            Assert.True(db.setKVPair("InProcess.key", "first"));
            Assert.Equal("first", db.getKVPropertyDictionary()["InProcess.key"]);
            Assert.True(db.setKVPair("InProcess.key", "second"));
            Assert.Equal("second", db.getKVPropertyDictionary()["InProcess.key"]);

            // Load returns the given default when the key was never saved.
            Assert.Equal("none", await clsSystem.Load<string>("InProcess.missing", "none"));

            // Both autoLogin values are tried. The in-memory state keeps its password only when
            // autoLogin is on, while the stored row's password is empty either way.
            foreach (var autoLogin in new[] { false, true })
            {
                var state = new clsUserState("tech", "secret", "", "", "English", autoLogin, true, "");
                Assert.True(await db.updateState(state));
                Assert.Equal(autoLogin ? "secret" : "", state.Password);
                var row = db.getState();
                Assert.Equal(("tech", "", autoLogin), (row.Username, row.Password, row.ShouldAutoLogin));
            }

            // After deleteState, getState still returns a row, but with an empty Username.
            Assert.True(await db.deleteState());
            Assert.Equal("", db.getState().Username);
        }

        [Fact]
        public void StyledTextSpansCoverTheirCharacters()
        {
            var bold = sTypeface.FontBold;
            var light = sTypeface.Light;
            // 14.9f becomes "size 14 dip", so the float is truncated rather than rounded. The
            // colour and font spans each cover all five characters.
            assertSpans(sTypeface.getColoredCharSequence("Fleet", 14.9f, Color.White, bold), "Fleet",
                "size 14 dip 0-5", "color #FFFFFFFF 0-5", "font font_bold.ttf 0-5");
            // Matching ignores case, so "fleet" marks "Fleet" at 3-8. Only that first match gets a
            // background; the lowercase "fleet" at 10-15 stays unmarked.
            assertSpans(sTypeface.getHighlightedSubString("My Fleet, fleet", "fleet"), "My Fleet, fleet", "background #FFFFFF00 3-8");
            // With no match, the text comes back with no spans at all.
            assertSpans(sTypeface.getHighlightedSubString("My Fleet", "truck"), "My Fleet");
            // The separator takes the first size: "ab" is 0-2 and " - " is 2-5, both 20 px, and
            // "cde" starts at 5 with 12 px. Without typefaces the sizes are in px.
            assertSpans(sTypeface.getConcatStringsWithSize("ab", 20, "cde", 12, " - "), "ab - cde",
                "size 20 px 0-2", "size 20 px 2-5", "size 12 px 5-8");
            // Passing typefaces switches every size to dip and adds one font span per string, but
            // none over the separator.
            assertSpans(sTypeface.getConcatStringsWithSize("ab", 20, "cde", 12, " - ", bold, light), "ab - cde",
                "size 20 dip 0-2", "font font_bold.ttf 0-2", "size 20 dip 2-5", "size 12 dip 5-8", "font font_light.ttf 5-8");
        }

        [Fact]
        public void UnhandledUiExceptionIsWrittenToTheCrashLog()
        {
            // Added after the app's logger, so the logger runs first; Handled keeps the test host alive.
            EventHandler<RaiseThrowableEventArgs> keepAlive = (s, e) => e.Handled = true;
            AndroidEnvironment.UnhandledExceptionRaiser += keepAlive;
            try
            {
                // The zero-delay handler post throws on a later turn of the UI loop, outside
                // Post's own call. The exception therefore reaches the app's unhandled-exception
                // logger rather than this test.
                fx.Phone.Post(() => new Android.OS.Handler().PostDelayed(() => throw new InvalidOperationException("crash-test"), 0));
                // The screen command is sent while keepAlive is still attached, so the queued
                // throw runs with both handlers in place.
                fx.Phone.Do("screen");
            }
            finally
            {
                AndroidEnvironment.UnhandledExceptionRaiser -= keepAlive;
            }

            // The crash log lies in the same folder of the lab storage as the app's database.
            var log = Path.Combine(fx.Lab.Storage, "Talnotec/SCANNER/crash.log");
            Assert.True(File.Exists(log));
            Assert.Contains("crash-test", File.ReadAllText(log));
        }

        [Fact]
        public async Task LoginRestoresOnlyAValidSavedSelection()
        {
            // Login is called directly, bypassing the screens, with credentials placed in
            // clsSystem.State.
            clsSystem.State.Username = "tech";
            clsSystem.State.Password = "secret";
            clsSystem.State.SelectedFleet = "g12";
            // The saved fleet "g12" splits into type "g" and id "12".
            Assert.True(await viewLogin.Login(fx.Phone.Front));
            Assert.Equal(("g", "12"), (clsSystem.SelectedObjectType, clsSystem.SelectedObjectId));

            // A type other than g, an id of 0 and a missing id are all rejected. Each time, login
            // still succeeds but the selection set just before stays u and 7.
            foreach (var saved in new[] { "x5", "f0", "f" })
            {
                clsSystem.SelectedObjectType = "u";
                clsSystem.SelectedObjectId = "7";
                clsSystem.State.SelectedFleet = saved;
                Assert.True(await viewLogin.Login(fx.Phone.Front));
                Assert.Equal(("u", "7"), (clsSystem.SelectedObjectType, clsSystem.SelectedObjectId));
            }
        }
    }
}
