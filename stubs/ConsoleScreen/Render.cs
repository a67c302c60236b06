// The console screen (stand-in for the phone's renderer, screen and touch), its rendering: the page on
// top as text. Every visible leaf gets a number that the next command can name; list rows are N.i and
// the things in a row N.i.k.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ConsoleScreen
{
    public sealed partial class Screen
    {
        /// <summary>A row of a list: the cell or view made from the item template.</summary>
        sealed class Row
        {
            public Element Owner;
            public object Item;
            public BindableObject Content;
            public int Group, Index;
            public List<(string Text, object Target)> Parts;
        }

        Dictionary<string, object> targets;   // what each number of the last render names
        StringBuilder text;
        int count;
        readonly ConditionalWeakTable<Element, Dictionary<object, BindableObject>> made = new ConditionalWeakTable<Element, Dictionary<object, BindableObject>>();

        string Draw()
        {
            targets = new Dictionary<string, object>();
            text = new StringBuilder();
            count = 0;
            var app = Application.Current;
            if (app?.MainPage == null) return "(nothing on the screen)\n";
            var modals = app.MainPage.Navigation.ModalStack;
            text.Append('/').AppendJoin('/', new[] { app.MainPage }.Concat(modals).SelectMany(Path)).AppendLine();
            var chain = VisibleChain().ToList();
            var page = chain[^1];
            text.AppendLine("title: " + page.Title);
            // The title bar is the one of the page its navigation page shows (a tab page's, not its tab's).
            if (NavigationPage.GetTitleView(chain.LastOrDefault(p => p.Parent is NavigationPage) ?? page) is View titleView) Walk(titleView, false);
            foreach (var item in chain.SelectMany(p => p.ToolbarItems))
                Add(item, "toolbar " + (string.IsNullOrEmpty(item.Text) ? Short(item.IconImageSource) : item.Text));
            if (chain.OfType<TabbedPage>().LastOrDefault() is TabbedPage tabs)
                text.AppendLine("tabs: " + string.Join(" | ", tabs.Children.Select((c, i) => $"{i} {c.Title}" + (c == tabs.CurrentPage ? "*" : ""))));
            if (page is ContentPage content && content.Content != null) Walk(content.Content, false);
            foreach (var dialog in dialogs)
            {
                if (dialog is AlertArguments alert)
                {
                    text.AppendLine("-- alert: " + alert.Title);
                    if (!string.IsNullOrEmpty(alert.Message)) text.AppendLine("   " + alert.Message.Replace("\n", "\n   "));
                }
                else text.AppendLine("-- action sheet: " + ((ActionSheetArguments)dialog).Title);
                text.AppendJoin("", Options(dialog).Select((o, i) => $"   {i + 1}. {o}\n"));
            }
            return text.ToString();
        }

        /// <summary>Type names from the page down: a navigation page's whole stack, a tabbed page's current child,
        /// a flyout's detail (or its menu when presented).</summary>
        static IEnumerable<string> Path(Page page)
        {
            for (; page != null; page = Next(page))
            {
                yield return page.GetType().Name;
                if (page is NavigationPage nav)
                    foreach (var below in nav.Navigation.NavigationStack.SkipLast(1)) yield return below.GetType().Name;
                if (page is FlyoutPage { IsPresented: true }) yield return "menu";
            }
        }

        int Add(object target, string line)
        {
            targets[(++count).ToString()] = target;
            text.AppendLine($"{count}. {line}".TrimEnd());
            return count;
        }

        /// <summary>Numbers the visible leaves in visual-tree order; a tappable layout is one line of its texts
        /// (with the inputs inside it numbered after it); lists are a line and their rows.</summary>
        void Walk(Element element, bool inputsOnly)
        {
            if (element is VisualElement { IsVisible: false }) return;
            if (List(element)) return;
            var leaf = Leaf(element);
            bool tappable = Tappable(element);
            if (leaf != null)
            {
                if ((leaf.Length > 0 || tappable) && (!inputsOnly || Interactive(element))) Add(element, Mark(element, leaf));
                return;
            }
            if (tappable) Add(element, "tap: " + string.Join(" | ", Parts(element, element).Select(p => p.Text)));
            foreach (var child in Children(element)) Walk(child, inputsOnly || tappable);
        }

        /// <summary>The leaves inside a row or tappable layout, each shown once, in order.</summary>
        static List<(string Text, object Target)> Parts(Element element, Element root)
        {
            var parts = new List<(string, object)>();
            void collect(Element e)
            {
                if (e is VisualElement { IsVisible: false }) return;
                if (e is ListView || e is ItemsView) { parts.Add(("list", e)); return; }
                var leaf = Leaf(e);
                bool tappable = e != root && Tappable(e);
                if (leaf != null) { if (leaf.Length > 0 || tappable) parts.Add((Mark(e, leaf), e)); }
                else if (tappable)
                {
                    var inner = Parts(e, e);
                    parts.Add(("tap: " + string.Join(" ", inner.Select(p => p.Text)), e));
                    // As on the page, the inputs and buttons inside a tappable layout can be named on their own.
                    parts.AddRange(inner.Where(p => p.Target is InputView || p.Target is Button || p.Target is ImageButton));
                }
                else foreach (var child in Children(e)) collect(child);
            }
            collect(element);
            return parts;
        }

        // A swipe view shows what a swipe would reveal too: its content, then its items' views.
        static IEnumerable<Element> Children(Element element) => element is Grid
            ? element.LogicalChildren.OrderBy(c => Grid.GetRow(c)).ThenBy(c => Grid.GetColumn(c))
            : element is SwipeView swipe
            ? new Element[] { swipe.Content }.Concat(swipe.LeftItems.Concat(swipe.RightItems).OfType<SwipeItemView>().Select(i => (Element)i.Content)).Where(e => e != null)
            : element.LogicalChildren;

        /// <summary>A list view, collection or carousel view, or a layout filled by BindableLayout: a line and its rows.</summary>
        bool List(Element element)
        {
            var rows = new List<object>();   // a header text, a group header (text, tappable things) or a Row
            var before = made.TryGetValue(element, out var kept) ? kept : null;
            var now = new Dictionary<object, BindableObject>(ReferenceEqualityComparer.Instance);
            IEnumerable<Row> Make(DataTemplate template, IEnumerable items, int group, Func<object, BindableObject> plain) =>
                Rows(element, template, items, group, plain, before, now);
            switch (element)
            {
                case ListView list when list.IsGroupingEnabled:
                    var groups = (ITemplatedItemsList<Cell>)list.TemplatedItems;
                    for (int g = 0; g < groups.Count; g++)
                    {
                        var group = groups.GetGroup(g);
                        var headerParts = Parts(group.HeaderContent);
                        rows.Add((string.Join(" ", headerParts.Select(p => p.Text)), headerParts.Where(p => Tappable(p.Target)).Select(p => p.Target).ToList()));
                        rows.AddRange(Make(list.ItemTemplate, group.ItemsSource, g, list.CreateDefaultCell));
                    }
                    break;
                case ListView list:
                    rows.AddRange(Make(list.ItemTemplate, list.ItemsSource, 0, list.CreateDefaultCell));
                    break;
                case ItemsView items:
                    rows.AddRange(Make(items.ItemTemplate, items.ItemsSource, 0, item => new Label { Text = item?.ToString() }));
                    break;
                case Layout<View> layout when BindableLayout.GetItemsSource(layout) != null:
                    rows.AddRange(layout.Children.Where(v => v.IsVisible).Select((v, i) => new Row { Owner = layout, Item = v.BindingContext, Content = v, Index = i }));
                    break;
                default:
                    return false;
            }
            made.AddOrUpdate(element, now);
            if ((element as ListView)?.Header is View header) Walk(header, false);
            int n = Add(element, $"list ({rows.OfType<Row>().Count()})");
            int r = 0, h = 0;
            foreach (var row in rows)
            {
                // A group header that takes taps is N.hG (N.hG.k when it holds several tappable things).
                if (row is (string title, List<object> taps))
                {
                    h++;
                    for (int k = 0; k < taps.Count; k++) targets[$"{n}.h{h}" + (taps.Count > 1 ? $".{k + 1}" : "")] = taps[k];
                    text.AppendLine("-- " + title + (taps.Count > 0 ? $" ({n}.h{h})" : ""));
                    continue;
                }
                if (row is not Row it) { text.AppendLine("-- " + row); continue; }
                it.Parts = Parts(it.Content);
                targets[$"{n}.{++r}"] = it;
                for (int k = 0; k < it.Parts.Count; k++) targets[$"{n}.{r}.{k + 1}"] = it.Parts[k].Target;
                text.AppendLine($"{n}.{r} " + string.Join(" | ", it.Parts.Select(p => p.Text)));
            }
            if ((element as ListView)?.Footer is View footer) Walk(footer, false);
            return true;
        }

        /// <summary>The rows of an item source, their cells or views made from the template (or selector) once per
        /// item and kept while the item stays, so a row is the same object from render to render.</summary>
        static List<Row> Rows(Element owner, DataTemplate template, IEnumerable items, int group, Func<object, BindableObject> plain,
            Dictionary<object, BindableObject> before, Dictionary<object, BindableObject> now)
        {
            var rows = new List<Row>();
            foreach (var item in items ?? Array.Empty<object>())
            {
                if (item == null || before == null || !before.TryGetValue(item, out var content))
                {
                    var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(item, owner) : template;
                    content = chosen != null ? (BindableObject)chosen.CreateContent() : plain(item);
                    content.BindingContext = item;
                    if (content is Element e) e.Parent = owner;
                }
                if (item != null) now[item] = content;
                rows.Add(new Row { Owner = owner, Item = item, Content = content, Group = group, Index = rows.Count });
            }
            return rows;
        }

        static List<(string Text, object Target)> Parts(BindableObject content) => content switch
        {
            ViewCell cell => cell.View == null ? new List<(string, object)>() : Parts(cell.View, cell.View),
            TextCell cell => new[] { cell.Text, cell.Detail }.Where(t => !string.IsNullOrEmpty(t)).Select(t => (t, (object)cell)).ToList(),
            Element e => Parts(e, e),
            _ => new List<(string, object)>(),
        };

        /// <summary>What a leaf shows; "" for a leaf with nothing to show; null for a layout.</summary>
        static string Leaf(Element e) => e switch
        {
            Label l => l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text ?? "",
            Entry x => $"entry [{x.Placeholder}] {(x.IsPassword && !string.IsNullOrEmpty(x.Text) ? "*****" : x.Text)}",
            Editor x => $"editor [{x.Placeholder}] {x.Text}",
            SearchBar x => $"search [{x.Placeholder}] {x.Text}",
            Button b => "button " + (string.IsNullOrEmpty(b.Text) ? "(button)" : b.Text),
            ImageButton b => "button " + (Short(b.Source) ?? "(button)"),
            Switch s => "switch " + (s.IsToggled ? "on" : "off"),
            CheckBox c => "checkbox " + (c.IsChecked ? "on" : "off"),
            Picker p => $"picker [{p.Title}] {(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] + " " : "")}("
                + string.Join(" | ", p.Items.Select((t, i) => $"{i} {t}")) + ")",
            DatePicker d => "date " + d.Date.ToString("yyyy-MM-dd"),
            TimePicker t => "time " + t.Time.ToString(@"hh\:mm"),
            WebView w => "web " + (w.Source switch { UrlWebViewSource u => u.Url, HtmlWebViewSource h => $"html {h.Html?.Length ?? 0} chars", _ => "" }),
            Layout => null,
            View v => v.GetType().GetProperties().FirstOrDefault(p => p.Name == "Source" && typeof(ImageSource).IsAssignableFrom(p.PropertyType)) is PropertyInfo source
                && source.GetValue(v) is ImageSource image ? "image " + Short(image) : "",
            _ => null,
        };

        static string Mark(Element e, string leaf) =>
            (leaf.Length > 0 ? leaf : e.GetType().Name)
            + (Tappable(e) && e is not Button && e is not ImageButton ? " (tap)" : "")
            + (e is VisualElement { IsEnabled: false } && Interactive(e) ? " (disabled)" : "");

        static string Short(ImageSource source)
        {
            var s = source switch
            {
                null => null,
                FileImageSource f => f.File,
                UriImageSource u => u.Uri?.ToString(),
                FontImageSource f => "icon " + f.Glyph,
                _ => source.GetType().Name,
            };
            return s?.Length > 60 ? s.Substring(0, 57) + "..." : s;
        }

        static bool Interactive(object e) => Tappable(e) || e is InputView || e is Switch || e is CheckBox || e is Picker || e is DatePicker || e is TimePicker;

        static bool Tappable(object e) => e is Button || e is ImageButton || e is ToolbarItem || e is Row
            || e is View v && (v.GestureRecognizers.OfType<TapGestureRecognizer>().Any() || EffectTap(v).Command != null);

        static readonly FieldInfo properties = typeof(BindableObject).GetField("_properties", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>A tap command attached by an effect: XamEffects' Commands.Tap (with TapParameter), or a
        /// NormalPressCommand (with CommandParameter) of a long-press effect.</summary>
        static (ICommand Command, object Parameter) EffectTap(BindableObject view)
        {
            var set = ((IDictionary)properties.GetValue(view)).Keys.Cast<BindableProperty>().ToList();
            var tap = set.FirstOrDefault(p => (p.PropertyName == "Tap" || p.PropertyName == "NormalPressCommand") && view.GetValue(p) is ICommand);
            if (tap == null) return default;
            var parameter = set.FirstOrDefault(p => p.DeclaringType == tap.DeclaringType && (p.PropertyName == "TapParameter" || p.PropertyName == "CommandParameter"));
            return ((ICommand)view.GetValue(tap), parameter == null ? null : view.GetValue(parameter));
        }
    }
}
