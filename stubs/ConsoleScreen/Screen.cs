// The console screen: stand-in for the phone's renderer, screen and touch. The app runs on one main
// thread (MainThread.cs); after each command the screen waits until the app is idle and shows the page
// on top as numbered text (Render.cs); commands act on those numbers as a finger would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Plugin.PushNotification;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ConsoleScreen
{
    public sealed partial class Screen
    {
        /// <summary>The one screen; made by Init.</summary>
        public static Screen Current { get; private set; }

        /// <summary>How long nothing may be posted to the main thread before the app counts as idle
        /// (lets calls to a local server finish and post back).</summary>
        public static TimeSpan Settle { get; set; } = TimeSpan.FromMilliseconds(200);

        /// <summary>The longest a command waits for the app to become idle.</summary>
        public static TimeSpan MaxWait { get; set; } = TimeSpan.FromSeconds(30);

        static string nextFile, nextScan;
        readonly MainThread main;
        readonly List<object> dialogs = new List<object>();   // AlertArguments or ActionSheetArguments, top last
        readonly List<string> notes = new List<string>();
        List<Page> shown = new List<Page>();

        Screen() { main = new MainThread(SyncPages, e => Note(Describe(e))); }

        /// <summary>What Forms.Init does here: Device.PlatformServices, the system resources provider, the main thread.</summary>
        public static void Init()
        {
            if (Current != null) return;
            Current = new Screen();
            Device.PlatformServices = new PlatformServices(Current.main);
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(Array.Empty<string>());
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            MessagingCenter.Subscribe<Page, AlertArguments>(Current, Page.AlertSignalName, (_, a) => Current.dialogs.Add(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Current, Page.ActionSheetSignalName, (_, a) => Current.dialogs.Add(a));
        }

        /// <summary>What LoadApplication does here: the app runs on this screen's main thread.</summary>
        public void Load(Application application) => Load(() => application);

        /// <summary>Creates the app on the main thread (its constructor navigates), starts it, waits until idle.</summary>
        public void Load(Func<Application> create)
        {
            void load()
            {
                dialogs.Clear();
                main.Forget();
                Application.Current = create();
                main.Enqueue(Application.Current.SendStart);
            }
            if (main.IsCurrent) load();
            else if (OnMain(load)) WaitIdle();
        }

        /// <summary>Ends the running app as the phone ends its process (what it left waiting is dropped);
        /// an empty app takes its place.</summary>
        public void Close() { if (OnMain(main.End)) Load(() => new Application()); }

        /// <summary>Runs the action on the main thread (e.g. the activity's OnCreate), waits until idle,
        /// returns what the screen then shows.</summary>
        public string Invoke(Action action)
        {
            if (OnMain(() => { try { action(); } catch (Exception e) { Note(Describe(e)); } })) WaitIdle();
            return TakeNotes() + Render();
        }

        /// <summary>Runs one command line, waits until the app is idle, returns what the screen then shows.</summary>
        public string Do(string command)
        {
            var (verb, rest) = Split(command.Trim());
            if (verb == "wait")
            {
                if (double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) && seconds >= 0)
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                else Note("error: wait SECONDS");
            }
            else if (!OnMain(() =>
            {
                try { Execute(verb, rest); }
                catch (ScreenError e) { Note("error: " + e.Message); }
                catch (Exception e) { Note(Describe(e)); }
            })) return TakeNotes();
            WaitIdle();
            return TakeNotes() + Render();
        }

        /// <summary>What the screen shows now.</summary>
        public string Render()
        {
            string text = null;
            return OnMain(() => { try { text = Draw(); } catch (Exception e) { text = Describe(e) + "\n"; } }) ? text : TakeNotes();
        }

        /// <summary>Reads commands until quit or the end of input, printing the screen after each.</summary>
        public void Run(TextReader input, TextWriter output)
        {
            output.Write(TakeNotes() + Render());
            string line;
            while ((line = input.ReadLine()?.Trim()) != null && line != "quit")
            {
                if (line.Length == 0) continue;
                output.WriteLine("> " + line);
                output.Write(Do(line));
                output.Flush();
            }
        }

        /// <summary>What the next file picker or camera returns (`file PATH`); taken once.</summary>
        public static string TakeNextFile() => Interlocked.Exchange(ref nextFile, null);

        /// <summary>What the next QR scan reads (`scan TEXT`); taken once.</summary>
        public static string TakeNextScan() => Interlocked.Exchange(ref nextScan, null);

        internal void Note(string line) { lock (notes) notes.Add(line); }

        string TakeNotes()
        {
            lock (notes)
            {
                var text = string.Concat(notes.Select(n => n + "\n"));
                notes.Clear();
                return text;
            }
        }

        /// <summary>Runs the action on the main thread; false (and a note) if that thread stays blocked.</summary>
        bool OnMain(Action action)
        {
            if (main.Invoke(action, MaxWait)) return true;
            Note($"[main thread blocked for {MaxWait.TotalSeconds:0} s]");
            return false;
        }

        void WaitIdle()
        {
            var until = DateTime.UtcNow + MaxWait;
            while (!main.IsIdle(Settle, dialogs.Count > 0))
            {
                if (DateTime.UtcNow > until) { Note($"[still busy after {MaxWait.TotalSeconds:0} s]"); return; }
                Thread.Sleep(10);
            }
        }

        static string Describe(Exception e)
        {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null) e = e.InnerException;
            return $"! {e.GetType().Name}: {e.Message}";
        }

        static (string, string) Split(string text)
        {
            int space = text.IndexOf(' ');
            return space < 0 ? (text, "") : (text.Substring(0, space), text.Substring(space + 1).Trim());
        }

        sealed class ScreenError : Exception { public ScreenError(string message) : base(message) { } }

        // ---- commands (main thread) ----

        void Execute(string verb, string rest)
        {
            if (targets == null) Draw();
            switch (verb)
            {
                case "type": { var (n, text) = Split(rest); Type(Enabled(n), text); break; }
                case "done": Done(Enabled(rest)); break;
                case "tap": Tap(Enabled(rest)); break;
                case "hold": Hold(Enabled(rest)); break;
                case "toggle":
                    switch (Enabled(rest))
                    {
                        case Switch s: s.IsToggled = !s.IsToggled; break;
                        case CheckBox c: c.IsChecked = !c.IsChecked; break;
                        // A tappable area around one switch (a list row's) shows as one thing; the switch in it flips.
                        case Layout<View> l when l.Children.OfType<Switch>().Count() == 1: var inner = l.Children.OfType<Switch>().Single(); inner.IsToggled = !inner.IsToggled; break;
                        default: throw new ScreenError($"{rest} is not a switch");
                    }
                    break;
                case "pick":
                    {
                        var (n, i) = Split(rest);
                        var picker = Enabled(n) as Picker ?? throw new ScreenError($"{n} is not a picker");
                        picker.SelectedIndex = Index(i, picker.Items.Count);
                        break;
                    }
                case "tab":
                    {
                        var tabs = VisibleChain().OfType<TabbedPage>().LastOrDefault() ?? throw new ScreenError("no tabs");
                        tabs.CurrentPage = tabs.Children[Index(rest, tabs.Children.Count)];
                        break;
                    }
                case "menu":
                    {
                        var flyout = VisibleChain().OfType<FlyoutPage>().FirstOrDefault() ?? throw new ScreenError("no menu");
                        flyout.IsPresented = !flyout.IsPresented;
                        break;
                    }
                case "back": Back(); break;
                case "answer": Answer(rest); break;
                case "link": Application.Current.SendOnAppLinkRequestReceived(new Uri(rest)); break;
                case "notify":
                    CrossPushNotification.RaiseNotificationOpened(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                        .Select(pair => pair.Split('=', 2)).ToDictionary(kv => kv[0], kv => (object)(kv.Length > 1 ? kv[1] : "")));
                    break;
                case "push":
                    PushReceived?.Invoke(System.Text.RegularExpressions.Regex.Split(rest, @" (?=\w+=)")
                        .Select(pair => pair.Split('=', 2)).ToDictionary(kv => kv[0], kv => kv.Length > 1 ? kv[1] : ""));
                    break;
                case "share": ShareReceived?.Invoke(rest, null); break;
                case "share-file": ShareReceived?.Invoke(null, rest); break;
                case "file": nextFile = rest; break;
                case "scan": nextScan = rest; break;
                case "quit": break;
                default: throw new ScreenError("unknown command: " + verb);
            }
        }

        object Enabled(string number)
        {
            if (!targets.TryGetValue(number.Trim(), out var target)) throw new ScreenError($"no element {number}");
            if (target is VisualElement { IsEnabled: false }) throw new ScreenError($"{number} is disabled");
            return target;
        }

        static int Index(string text, int count) =>
            int.TryParse(text, out var i) && i >= 0 && i < count ? i : throw new ScreenError($"no index {text} (0..{count - 1})");

        static void Type(object target, string text)
        {
            switch (target)
            {
                case InputView input: input.Text = text; break;   // Entry, Editor, SearchBar
                case DatePicker date: date.Date = DateTime.Parse(text, CultureInfo.InvariantCulture); break;
                case TimePicker time: time.Time = TimeSpan.Parse(text, CultureInfo.InvariantCulture); break;
                default: throw new ScreenError("not a text field");
            }
        }

        static void Done(object target)
        {
            switch (target)
            {
                case Entry entry: entry.SendCompleted(); break;
                case Editor editor: editor.SendCompleted(); break;
                case SearchBar search: search.OnSearchButtonPressed(); break;
                default: throw new ScreenError("not a text field");
            }
        }

        void Tap(object target)
        {
            switch (target)
            {
                case Row row: TapRow(row); break;
                case ToolbarItem item: ((IMenuItemController)item).Activate(); break;
                case Button button: button.SendClicked(); break;
                case ImageButton button: button.SendClicked(); break;
                case View view when TapView(view): break;
                default: throw new ScreenError("not tappable");
            }
        }

        /// <summary>A touch on the view: its tap gestures and a tap command attached by an effect.</summary>
        static bool TapView(View view)
        {
            var gestures = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            foreach (var gesture in gestures) gesture.SendTapped(view);
            var (command, parameter) = EffectTap(view);
            if (command != null && command.CanExecute(parameter)) command.Execute(parameter);
            return gestures.Count > 0 || command != null;
        }

        /// <summary>A row is touched on its own view if that view takes taps, else as a list row,
        /// else through the one tappable thing in it.</summary>
        void TapRow(Row row)
        {
            var view = row.Content as View ?? (row.Content as ViewCell)?.View;
            if (view != null && TapView(view)) return;
            switch (row.Owner)
            {
                case ListView list: list.NotifyRowTapped(row.Group, row.Index, (Cell)row.Content, false); return;
                case SelectableItemsView items when items.SelectionMode != SelectionMode.None: items.SelectedItem = row.Item; return;
            }
            var tappable = row.Parts.Where(p => Tappable(p.Target)).ToList();
            if (tappable.Count != 1) throw new ScreenError("the row has no single tappable thing: tap N.i.k");
            Tap(tappable[0].Target);
        }

        /// <summary>What the phone's push service does with a data message for this app (`push KEY=VALUE …`,
        /// values may hold spaces); the push service's stand-in sets it.</summary>
        public static Action<IDictionary<string, string>> PushReceived;

        /// <summary>What Android does when another app shares a text (`share TEXT`) or a file (`share-file PATH`)
        /// with this one; the Android stand-in sets it.</summary>
        public static Action<string, string> ShareReceived;

        /// <summary>A long press on a view or list row: the command a long-press effect attaches to it
        /// (the Command beside its NormalPressCommand, with its CommandParameter).</summary>
        static void Hold(object target)
        {
            var view = target is Row row ? row.Content as View ?? (row.Content as ViewCell)?.View : target as View;
            var set = view == null ? new List<BindableProperty>() : ((System.Collections.IDictionary)properties.GetValue(view)).Keys.Cast<BindableProperty>().ToList();
            var hold = set.FirstOrDefault(p => p.PropertyName == "Command" && view.GetValue(p) is System.Windows.Input.ICommand
                && set.Any(q => q.DeclaringType == p.DeclaringType && q.PropertyName == "NormalPressCommand"));
            if (hold == null) throw new ScreenError("nothing to hold");
            var parameter = set.FirstOrDefault(p => p.DeclaringType == hold.DeclaringType && p.PropertyName == "CommandParameter");
            var command = (System.Windows.Input.ICommand)view.GetValue(hold);
            var value = parameter == null ? null : view.GetValue(parameter);
            if (command.CanExecute(value)) command.Execute(value);
        }

        /// <summary>Android's back button: the dialog, else the modal page, else the main page; unhandled closes the app.</summary>
        void Back()
        {
            var app = Application.Current;
            var modals = app.MainPage.Navigation.ModalStack;
            if (dialogs.Count > 0) Resolve(dialogs[^1], -1);
            else if (modals.Count > 0) { if (!modals[^1].SendBackButtonPressed()) Watch(app.MainPage.Navigation.PopModalAsync()); }
            else if (!app.MainPage.SendBackButtonPressed()) Note("[app closed]");
        }

        static async void Watch(Task task) => await task;   // its exception reaches the main loop and is shown

        void Answer(string answer)
        {
            var dialog = dialogs.LastOrDefault() ?? throw new ScreenError("no alert is open");
            var options = Options(dialog);
            int k = int.TryParse(answer, out var n) && n >= 1 && n <= options.Count ? n - 1
                : options.FindIndex(o => string.Equals(o, answer, StringComparison.OrdinalIgnoreCase));
            if (k < 0) throw new ScreenError($"no answer {answer}");
            Resolve(dialog, k);
        }

        /// <summary>Closes the dialog with option k (-1: cancelled).</summary>
        void Resolve(object dialog, int k)
        {
            dialogs.Remove(dialog);
            if (dialog is AlertArguments alert) alert.SetResult(k == 0 && alert.Accept != null);
            else ((ActionSheetArguments)dialog).SetResult(k < 0 ? ((ActionSheetArguments)dialog).Cancel : Options(dialog)[k]);
        }

        static List<string> Options(object dialog) => (dialog is AlertArguments a
            ? new[] { a.Accept, a.Cancel }
            : ((ActionSheetArguments)dialog).Buttons.Concat(new[] { ((ActionSheetArguments)dialog).Destruction, ((ActionSheetArguments)dialog).Cancel }))
            .Where(o => o != null).ToList();

        // ---- pages (main thread) ----

        /// <summary>After every main-thread action: every page is platform-enabled (so alerts reach the
        /// screen), and pages coming on or off the screen get Appearing/Disappearing as a renderer sends them.</summary>
        void SyncPages()
        {
            var app = Application.Current;
            if (app?.MainPage == null) return;
            var roots = new[] { app.MainPage }.Concat(app.MainPage.Navigation.ModalStack).ToList();
            foreach (var page in roots.SelectMany(AllPages)) page.IsPlatformEnabled = true;
            var before = shown;
            shown = OnScreen(roots[^1]).ToList();
            foreach (var page in before.Except(shown).Reverse()) page.SendDisappearing();
            foreach (var page in shown.Except(before)) page.SendAppearing();
        }

        static IEnumerable<Page> AllPages(Page page) => new[] { page }.Concat((page switch
        {
            FlyoutPage f => new[] { f.Flyout, f.Detail },
            NavigationPage n => n.Navigation.NavigationStack,
            MultiPage<Page> m => m.Children,
            _ => Enumerable.Empty<Page>(),
        }).Where(p => p != null).SelectMany(AllPages));

        /// <summary>The pages a renderer has on the screen: a flyout keeps both menu and detail attached.</summary>
        static IEnumerable<Page> OnScreen(Page page) => page == null ? Enumerable.Empty<Page>() : new[] { page }.Concat(page switch
        {
            FlyoutPage f => OnScreen(f.Flyout).Concat(OnScreen(f.Detail)),
            IPageContainer<Page> c => OnScreen(c.CurrentPage),
            _ => Enumerable.Empty<Page>(),
        });

        /// <summary>The pages from the top root (last modal or main page) down to the one that is seen.</summary>
        static IEnumerable<Page> VisibleChain()
        {
            var app = Application.Current;
            var modals = app.MainPage.Navigation.ModalStack;
            for (var page = modals.Count > 0 ? modals[^1] : app.MainPage; page != null; page = Next(page)) yield return page;
        }

        static Page Next(Page page) => page switch
        {
            FlyoutPage f => f.IsPresented ? f.Flyout : f.Detail,
            IPageContainer<Page> c => c.CurrentPage,
            _ => null,
        };
    }
}
