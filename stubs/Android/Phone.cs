// Stand-in for the Android platform: the phone that runs the app on plain .NET. It owns the UI thread
// (a message queue with a SynchronizationContext), the activity task, resources, permissions, dialogs,
// the camera and the network switch, and it reads commands (one a line) from stdin or from tests.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android
{
    /// <summary>The UI thread: runs queued work in due order; counts outstanding async void operations.</summary>
    internal sealed class Looper : SynchronizationContext
    {
        readonly List<(long due, Action run, object owner)> queue = new List<(long, Action, object)>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly Action<Exception> crash;
        readonly Thread thread;
        bool busy;
        int operations;

        public Looper(Action<Exception> crash)
        {
            this.crash = crash;
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool OnThread => Thread.CurrentThread == thread;

        public void Enqueue(Action action, long delayMillis = 0, object owner = null)
        {
            lock (queue)
            {
                long due = clock.ElapsedMilliseconds + Math.Max(0, delayMillis);
                int at = queue.FindIndex(q => q.due > due);
                queue.Insert(at < 0 ? queue.Count : at, (due, action, owner));
                Monitor.PulseAll(queue);
            }
        }

        /// <summary>Drops the queued work that was enqueued for this owner and has not run yet.</summary>
        public void RemoveAll(object owner) { lock (queue) queue.RemoveAll(q => q.owner == owner); }

        /// <summary>Nothing queued (delayed posts included), nothing running, no async void operation pending.</summary>
        public bool Idle { get { lock (queue) return queue.Count == 0 && !busy && Volatile.Read(ref operations) <= 0; } }

        void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action run;
                lock (queue)
                {
                    while (true)
                    {
                        if (queue.Count == 0) { Monitor.Wait(queue); continue; }
                        long wait = queue[0].due - clock.ElapsedMilliseconds;
                        if (wait <= 0) break;
                        Monitor.Wait(queue, (int)Math.Min(wait, int.MaxValue));
                    }
                    run = queue[0].run;
                    queue.RemoveAt(0);
                    busy = true;
                }
                try { run(); }
                catch (Exception e) { crash(e); }
                finally { lock (queue) busy = false; }
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));
        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);
    }

    /// <summary>
    /// The phone. Main runs it on stdin commands; tests use new Phone(...), Start(), Do(command), Post(action), Front.
    /// </summary>
    public class Phone
    {
        const int Timeout = 30000;
        internal static Phone Current { get; private set; }

        readonly Assembly app;
        readonly string appDir, permissionsFile;
        readonly HashSet<string> granted = new HashSet<string>();
        readonly List<Activity> stack = new List<Activity>();
        readonly StringBuilder output = new StringBuilder();
        readonly Dictionary<string, Dictionary<string, int>> ids = new Dictionary<string, Dictionary<string, int>>();
        Dictionary<string, string> strings;
        string packageName;
        Type launcher;
        Activity resumed;
        int pendingStarts, generatedId = 0x7f200000;
        (Activity activity, string[] permissions, int code)? prompt;
        TaskCompletionSource<ZXing.Result> camera;
        bool echo;

        public Phone(Assembly app, string storage, int width = 1080, int height = 1920)
        {
            this.app = app;
            appDir = Path.GetDirectoryName(app.Location);
            Storage = Path.GetFullPath(storage);
            Width = width;
            Height = height;
            Directory.CreateDirectory(Storage);
            permissionsFile = Path.Combine(Storage, ".phone-permissions");
            if (File.Exists(permissionsFile)) granted.UnionWith(File.ReadAllLines(permissionsFile).Where(l => l.Length > 0));
        }

        internal string Storage { get; }
        internal int Width { get; }
        internal int Height { get; }
        internal Looper Looper { get; private set; }
        internal Application App { get; private set; }
        internal Resources Resources { get; } = new Resources();
        internal bool NetworkOn { get; private set; } = true;
        internal List<Dialog> Dialogs { get; } = new List<Dialog>();

        /// <summary>The activity in front (top of the task), or null.</summary>
        public Activity Front { get { lock (stack) return stack.LastOrDefault(); } }

        bool WaitsForUser => Dialogs.Count > 0 || prompt != null || camera != null;

        public static int Main(Assembly app, string[] args)
        {
            string storage = "phone-storage";
            int width = 1080, height = 1920;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--storage") storage = args[++i];
                else if (args[i] == "--size")
                {
                    var wh = args[++i].Split('x');
                    width = int.Parse(wh[0]);
                    height = int.Parse(wh[1]);
                }
            }
            var phone = new Phone(app, storage, width, height) { echo = true };
            phone.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
                if (line.Trim().Length > 0) phone.Do(line);
            phone.WaitIdle();
            return 0;
        }

        /// <summary>Boots the app on the UI thread: the [Application] class, its OnCreate, then the launcher activity.</summary>
        public void Start()
        {
            Current = this;
            Looper = new Looper(Crash);
            OnUi(() =>
            {
                var types = AppTypes();
                var appType = types.FirstOrDefault(t => t.IsDefined(typeof(ApplicationAttribute), false));
                App = appType == null ? new Application() : (Application)Create(appType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                Application.Context = App;
                App.OnCreate();
                launcher = types.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                if (launcher != null) Launch(new Intent(App, launcher));
                return true;
            }, Timeout);
        }

        /// <summary>Runs an action on the UI thread and waits for it; its exception is thrown here.</summary>
        public void Post(Action action) => OnUi(() => { action(); return true; }, System.Threading.Timeout.Infinite, capture: true);

        /// <summary>Waits until the UI thread is idle or the app waits for the user; false on time-out.</summary>
        public bool WaitIdle(int timeoutMillis = Timeout)
        {
            if (Looper == null) return true;
            var sw = Stopwatch.StartNew();
            int stable = 0;
            while (sw.ElapsedMilliseconds < timeoutMillis)
            {
                stable = Looper.Idle || WaitsForUser ? stable + 1 : 0;
                if (stable >= 3) return true;
                Thread.Sleep(10);
            }
            return false;
        }

        /// <summary>Runs one command (after waiting until idle) and returns what was printed since the last Do.</summary>
        public string Do(string command)
        {
            // The network is switched at any moment, as a user can; the other commands wait for the app.
            if (!command.Trim().StartsWith("network ")) WaitIdle();
            Run(command.Trim());
            lock (output)
            {
                var s = output.ToString();
                output.Clear();
                return s;
            }
        }

        void Run(string command)
        {
            int sp = command.IndexOf(' ');
            string verb = sp < 0 ? command : command.Substring(0, sp), rest = sp < 0 ? "" : command.Substring(sp + 1).Trim();
            string arg1 = rest.Split(' ')[0], arg2 = rest.Contains(' ') ? rest.Substring(rest.IndexOf(' ') + 1) : "";
            void Until(Func<bool> attempt)
            {
                var sw = Stopwatch.StartNew();
                while (sw.ElapsedMilliseconds < Timeout)
                {
                    if (OnUi(() => { try { return attempt(); } catch (Exception e) { Crash(e); return true; } }, Math.Max(1, Timeout - (int)sw.ElapsedMilliseconds))) return;
                    Thread.Sleep(20);
                }
                Print("[phone] timeout: " + command);
            }
            switch (verb)
            {
                case "screen": Print(OnUi(Screen, Timeout) ?? "[phone] timeout: screen"); break;
                case "wait": Until(() => Front != null && (Front.GetType().Name == rest || Front.GetType().FullName == rest)); break;
                case "tap": Until(() => Usable(Find(rest)) is View v && (v.PerformClick() || true)); break;
                case "type": Until(() => Usable(Find(arg1)) is TextView tv && (tv.Text = arg2) != null); break;
                case "key":
                    var code = Enum.TryParse<Keycode>(arg2, true, out var k) ? k : Keycode.Enter;
                    Until(() =>
                    {
                        if (!(Usable(Find(arg1)) is View v)) return false;
                        v.KeyListener?.OnKey(v, code, new KeyEvent(KeyEventActions.Down, code));
                        return true;
                    });
                    break;
                case "item":
                    int n = int.TryParse(arg2, out var parsed) ? parsed : 0;
                    Until(() =>
                    {
                        if (!(Find(arg1) is ListView lv) || lv.Visibility != ViewStates.Visible || WaitsForUser || lv.Adapter == null || lv.Adapter.Count <= n) return false;
                        lv.PerformItemClick(lv.Adapter.GetView(n, null, lv), n, lv.Adapter.GetItemId(n));
                        return true;
                    });
                    break;
                case "touch": Until(() => Front != null && !WaitsForUser && (Front.OnTouchEvent(new MotionEvent(MotionEventActions.Down)) || true)); break;
                case "back":
                    Until(() =>
                    {
                        if (Dialogs.Count > 0) Dialogs.Last().Cancel();
                        else if (camera != null) AnswerCamera(null);
                        else if (prompt != null) AnswerPrompt(false);
                        else if (Front != null) Front.OnBackPressed();
                        else return false;
                        return true;
                    });
                    break;
                case "dialog":
                    Until(() =>
                    {
                        var d = Dialogs.LastOrDefault() as AlertDialog;
                        var b = d?.Buttons.FirstOrDefault(x => x.Value.text == rest);
                        if (b?.Value.text == null) return false;
                        d.Press(b.Value.Key);
                        return true;
                    });
                    break;
                case "allow":
                case "deny": Until(() => prompt != null && AnswerPrompt(verb == "allow")); break;
                case "scan": Until(() => camera != null && AnswerCamera(rest.Length == 0 ? null : new ZXing.Result(rest, null, null, ZXing.BarcodeFormat.QR_CODE))); break;
                case "network" when rest == "on" || rest == "off": NetworkOn = rest == "on"; break;
                case "launch":
                    if (launcher != null) StartActivity(new Intent(App, launcher));
                    break;
                default: Print("[phone] unknown command: " + command); break;
            }
        }

        View Usable(View v) => v != null && v.Visibility == ViewStates.Visible && v.Enabled && !WaitsForUser ? v : null;

        View Find(string name) => Views(Front?.Content).FirstOrDefault(v => NameOf(v) == name);

        static IEnumerable<View> Views(View root)
        {
            if (root == null) yield break;
            yield return root;
            if (root is ViewGroup g)
                foreach (var c in g.children.ToList())
                    foreach (var v in Views(c)) yield return v;
        }

        string NameOf(View v) => v.Id == View.NoId ? null : Name("Id", v.Id) ?? v.idName;

        string Screen()
        {
            var sb = new StringBuilder("[screen] " + (Front == null ? "none" : Front.GetType().Name));
            foreach (var v in Views(Front?.Content))
            {
                var name = NameOf(v);
                if (name == null) continue;
                sb.Append("\n  ").Append(name).Append(' ').Append(v.GetType().Name);
                if (v is TextView tv) sb.Append(" \"").Append(tv.Text.Replace("\n", "\\n")).Append('"');
                if (v.isRoot || v.LayoutParameters != null)
                {
                    var m = v.isRoot ? null : v.LayoutParameters as ViewGroup.MarginLayoutParams;
                    sb.Append($" @{m?.LeftMargin ?? 0},{m?.TopMargin ?? 0} {v.Width}x{v.Height}");
                }
                if (v.Visibility != ViewStates.Visible) sb.Append(" hidden");
                if (!v.Enabled) sb.Append(" disabled");
                if (v is Switch s && s.Checked) sb.Append(" checked");
                if (v is ListView lv && lv.Adapter != null)
                {
                    var rows = Enumerable.Range(0, lv.Adapter.Count)
                        .Select(i => Views(lv.Adapter.GetView(i, null, lv)).OfType<TextView>().FirstOrDefault()?.Text ?? "")
                        .Select(t => "\"" + t + "\"").ToList();
                    sb.Append(" rows: ").Append(rows.Count == 0 ? "none" : string.Join(" | ", rows));
                }
            }
            foreach (var d in Dialogs)
            {
                sb.Append("\n[dialog]");
                if (d is AlertDialog a)
                {
                    if (a.Title != null) sb.Append(" title=\"").Append(a.Title).Append('"');
                    if (a.Message != null) sb.Append(" message=\"").Append(a.Message).Append('"');
                    sb.Append(" buttons: ").Append(string.Join(" | ", a.Buttons.Values.Select(b => b.text)));
                }
            }
            if (prompt != null) sb.Append("\n[prompt] permissions: ").Append(string.Join(", ", prompt.Value.permissions));
            if (camera != null) sb.Append("\n[camera] open");
            return sb.ToString();
        }

        void Print(string text)
        {
            lock (output)
            {
                output.Append(text).Append('\n');
                if (echo) { Console.Out.WriteLine(text); Console.Out.Flush(); }
            }
        }

        T OnUi<T>(Func<T> f, int timeoutMillis, bool capture = false)
        {
            if (Looper.OnThread) return f();
            var done = new ManualResetEventSlim();
            T result = default;
            ExceptionDispatchInfo error = null;
            bool cancelled = false;
            Looper.Enqueue(() =>
            {
                if (Volatile.Read(ref cancelled)) return;
                try { result = f(); }
                catch (Exception e) when (capture) { error = ExceptionDispatchInfo.Capture(e); }
                finally { done.Set(); }
            });
            if (!done.Wait(timeoutMillis)) { Volatile.Write(ref cancelled, true); return default; }
            error?.Throw();
            return result;
        }

        void Crash(Exception e)
        {
            var args = new RaiseThrowableEventArgs(e);
            AndroidEnvironment.Raise(App, args);
            if (args.Handled) return;
            Console.Out.Flush();
            Console.Error.WriteLine("[phone] app crashed: " + e);
            Console.Error.Flush();
            System.Environment.Exit(1);
        }

        // ---- activities ----

        internal void StartActivity(Intent intent)
        {
            if (intent.Component == null)
            {
                Print(("[device] opened " + intent.Action + " " + intent.Data).TrimEnd());
                return;
            }
            Interlocked.Increment(ref pendingStarts);
            Looper.Enqueue(() => { Interlocked.Decrement(ref pendingStarts); Launch(intent); });
        }

        /// <summary>
        /// Only OnPause, OnCreate and OnResume are ever called by this stub. Android also runs
        /// OnStart before OnResume, and OnStop and OnDestroy when an activity leaves the screen or
        /// finishes.
        /// </summary>
        void Launch(Intent intent)
        {
            if (resumed != null) { var r = resumed; resumed = null; r.CallPause(); }
            var a = (Activity)Create(intent.Component);
            a.Intent = intent;
            lock (stack) stack.Add(a);
            a.CallCreate();
            if (!a.IsFinishing && Front == a) { resumed = a; a.CallResume(); }
        }

        internal void Finish(Activity a)
        {
            if (a.IsFinishing) return;
            a.IsFinishing = true;
            lock (stack) stack.Remove(a);
            Dialogs.RemoveAll(d => d.Context == a);
            Looper.Enqueue(UpdateFront);
        }

        internal void FinishAffinity(Activity a)
        {
            List<Activity> all;
            lock (stack) all = stack.ToList();
            foreach (var x in all) Finish(x);
            Finish(a);
        }

        void UpdateFront()
        {
            if (Volatile.Read(ref pendingStarts) > 0 || Front == resumed) return;
            if (resumed != null) { var r = resumed; resumed = null; r.CallPause(); }
            if (Front != null) { resumed = Front; resumed.CallResume(); }
        }

        // ---- permissions, camera ----

        internal bool IsGranted(string permission) { lock (granted) return granted.Contains(permission); }

        internal void RequestPermissions(Activity a, string[] permissions, int code)
        {
            if (permissions.All(IsGranted))
                Looper.Enqueue(() => a.OnRequestPermissionsResult(code, permissions, permissions.Select(_ => Permission.Granted).ToArray()));
            else prompt = (a, permissions, code);
        }

        bool AnswerPrompt(bool allow)
        {
            var p = prompt.Value;
            prompt = null;
            if (allow)
                lock (granted)
                {
                    granted.UnionWith(p.permissions);
                    File.WriteAllLines(permissionsFile, granted);
                }
            var results = p.permissions.Select(x => IsGranted(x) ? Permission.Granted : Permission.Denied).ToArray();
            Looper.Enqueue(() => p.activity.OnRequestPermissionsResult(p.code, p.permissions, results));
            return true;
        }

        internal Task<ZXing.Result> OpenCamera()
        {
            var c = new TaskCompletionSource<ZXing.Result>(TaskCreationOptions.RunContinuationsAsynchronously);
            Interlocked.Exchange(ref camera, c)?.TrySetResult(null);
            return c.Task;
        }

        bool AnswerCamera(ZXing.Result result)
        {
            Interlocked.Exchange(ref camera, null)?.TrySetResult(result);
            return true;
        }

        // ---- resources ----

        Type[] AppTypes()
        {
            try { return app.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }

        static object Create(Type type, params object[] args) =>
            Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DoNotWrapExceptions, null, args, null);

        Dictionary<string, int> Ids(string kind)
        {
            lock (ids)
            {
                if (ids.TryGetValue(kind, out var map)) return map;
                var res = AppTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested)?.GetNestedType(kind);
                map = res == null ? new Dictionary<string, int>()
                    : res.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int))
                         .GroupBy(f => f.Name).ToDictionary(g => g.Key, g => (int)g.First().GetValue(null));
                return ids[kind] = map;
            }
        }

        string Name(string kind, int id) => Ids(kind).FirstOrDefault(p => p.Value == id).Key;

        internal static string AppFile(params string[] parts) => Path.Combine(new[] { Current.appDir }.Concat(parts).ToArray());

        /// <summary>Resources/FOLDER/NAME.* for the id's name in Resource.KIND, or null.</summary>
        internal static string ResourceFile(int id, string kind, string folder)
        {
            var name = Current.Name(kind, id);
            var dir = AppFile("Resources", folder);
            return name == null || !Directory.Exists(dir) ? null : Directory.GetFiles(dir, name + ".*").FirstOrDefault();
        }

        internal string PackageName => packageName ??=
            File.Exists(AppFile("Properties", "AndroidManifest.xml"))
                ? XElement.Load(AppFile("Properties", "AndroidManifest.xml")).Attribute("package")?.Value
                : app.GetName().Name;

        internal string GetString(int id)
        {
            if (strings == null)
            {
                var file = AppFile("Resources", "values", "strings.xml");
                strings = !File.Exists(file) ? new Dictionary<string, string>()
                    : XElement.Load(file).Elements("string").GroupBy(e => (string)e.Attribute("name"))
                        .ToDictionary(g => g.Key, g => g.First().Value.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\""));
            }
            var name = Name("String", id);
            if (name != null && strings.TryGetValue(name, out var s)) return s;
            throw new Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
        }

        internal View Inflate(int layoutId, Context context)
        {
            var file = ResourceFile(layoutId, "Layout", "layout") ?? throw new Resources.NotFoundException("Resource ID #0x" + layoutId.ToString("x"));
            var root = Build(XElement.Load(file), context);
            root.isRoot = true;
            return root;
        }

        View Build(XElement e, Context context)
        {
            string A(string name) => e.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;
            // A tag that names no concrete view in Android.Widget or Android.Views becomes a
            // FrameLayout, if it has children, or a plain View. Android's LayoutInflater instead
            // throws an InflateException for an unknown class.
            var type = new[] { "Android.Widget.", "Android.Views." }.Select(ns => typeof(View).Assembly.GetType(ns + e.Name.LocalName))
                .FirstOrDefault(t => t != null && typeof(View).IsAssignableFrom(t) && !t.IsAbstract)
                ?? (e.HasElements ? typeof(FrameLayout) : typeof(View));
            var view = (View)Create(type, context);
            var id = A("id");
            if (id != null)
            {
                view.idName = id.Substring(id.IndexOf('/') + 1);
                view.Id = Ids("Id").TryGetValue(view.idName, out var n) ? n : generatedId++;
            }
            var text = A("text");
            if (text != null && view is TextView tv)
                tv.Text = text.StartsWith("@string/") && Ids("String").TryGetValue(text.Substring(8), out var sid) ? GetString(sid) : text;
            // Build reads only the id, text, visibility, enabled and checked attributes. Sizes,
            // margins and every other layout attribute are ignored here, unlike Android's
            // inflater, which applies them.
            view.Visibility = A("visibility") == "invisible" ? ViewStates.Invisible : A("visibility") == "gone" ? ViewStates.Gone : ViewStates.Visible;
            view.Enabled = A("enabled") != "false";
            if (view is Switch sw) sw.Checked = A("checked") == "true";
            if (view is ViewGroup g)
                foreach (var child in e.Elements()) g.AddView(Build(child, context));
            return view;
        }
    }
}
