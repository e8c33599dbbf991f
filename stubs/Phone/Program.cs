// Stands in for the phone: starts ShoppingApp.App on the phone stand-in (Phone.cs) from the command line.
//   dotnet run --project stubs/Phone -- <config server host, e.g. 127.0.0.1> [installation id]
// Prints each page shown and each dialog with its answer, and runs until killed or until its standard
// input closes (standard input from /dev/null does not count). Lines typed play the touch screen:
//   show              the page shown as text, each view one can act on numbered [1], [2], ...
//   tap N             taps view N (button, image button, view with a tap, check box, toolbar item, suggestion)
//   type N TEXT       deletes the text of entry, editor or search box N and types TEXT key by key
//                     (in the search box it then lists the suggestions, numbered)
//   choose N VALUE    picks index VALUE in picker or combo box N, or the date VALUE (yyyy-MM-dd) in date picker N
//   menu [TITLE]      lists the Shell's menu entries, or opens the one titled TITLE
//   scan CODE         the camera reads CODE on the barcode scanner page
//   drag N M          in the list that allows drag and drop, drops row N at row M
//   answer TEXT       the button to tap on the next dialog (else alerts are accepted, action sheets cancelled)
//   back              presses the back button;  page  prints the page shown
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPdfViewer.XForms;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace PhoneStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length is < 1 or > 2)
            {
                Console.Error.WriteLine("usage: Phone <config server host> [installation id]");
                return 2;
            }
            Phone.Start(args[0], args.Length > 1 ? args[1] : null);
            if (new FileInfo("/proc/self/fd/0").LinkTarget == "/dev/null") Thread.Sleep(Timeout.Infinite);
            for (string line; (line = Console.ReadLine()?.Trim()) != null;)
            {
                try
                {
                    var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0) continue;
                    string rest = line.Substring(words[0].Length).Trim();
                    switch (words[0])
                    {
                        case "back": Phone.Back(); break;
                        case "page": Console.WriteLine("SHOWN " + Phone.CurrentPage?.GetType().FullName); break;
                        case "answer": Phone.Answers.Enqueue(rest); break;
                        case "show": Console.Write(Phone.Run(() => Show(out _))); break;
                        case "tap": Tap(Target(words)); break;
                        case "type": Type(Target(words), words.Length > 2 ? words[2] : ""); break;
                        case "choose": Choose(Target(words), words.Length > 2 ? words[2] : ""); break;
                        case "menu": Menu(rest); break;
                        case "scan":
                            if (Phone.CurrentPage is ZXingScannerPage camera) Phone.Run(() => camera.Scan(rest, rest.Length == 13 && rest.All(char.IsDigit) ? BarcodeFormat.EAN_13 : BarcodeFormat.QR_CODE));
                            else Console.WriteLine("no barcode scanner is shown");
                            break;
                        case "drag": Drag(words); break;
                        default: Console.WriteLine("unknown command: " + words[0]); break;
                    }
                }
                catch (Exception e) { Console.WriteLine("ERROR " + e.Message); }
            }
            Phone.Stop();
            return 0;
        }

        /// <summary>The page shown as text; targets are the numbered views, [1] first.</summary>
        static string Show(out List<object> targets)
        {
            var text = new System.Text.StringBuilder();
            var found = targets = new List<object>();
            void Add(object target, string indent, string what)
            {
                found.Add(target);
                text.AppendLine($"{indent}[{found.Count}] {what}");
            }
            var page = Phone.CurrentPage;
            if (page == null) return "no page is shown\n";
            text.AppendLine($"{page.GetType().Name}: {page.Title}");
            foreach (var item in page.ToolbarItems) Add(item, "", "toolbar " + item.Text);
            if (Shell.GetSearchHandler(page) is SearchHandler search && search.SearchBoxVisibility != SearchBoxVisibility.Hidden)
            {
                Add(search, "", "search: " + search.Query);
                if (!string.IsNullOrEmpty(search.Query) && search.ItemsSource != null)
                    foreach (var item in search.ItemsSource)
                        Add(item, "  ", "suggestion " + Display(item, search.DisplayMemberName));
            }
            void Walk(Element element, string indent)
            {
                if (element is VisualElement { IsVisible: false }) return;
                switch (element)
                {
                    case SfListView list:
                        Rows(list.ItemViews.Cast<Element>(), indent); break;
                    case ListView list:
                        Rows(Phone.Rows(list).Select(c => c is ViewCell cell ? (Element)cell.View : c), indent); break;
                    case Label label when label.GestureRecognizers.Count > 0:
                        Add(label, indent, "tap: " + label.Text); break;
                    case Label label:
                        text.AppendLine(indent + label.Text?.Replace("\n", "\n" + indent)); break;
                    case Entry entry:
                        Add(entry, indent, $"entry: {entry.Text}" + (string.IsNullOrEmpty(entry.Text) ? $" ({entry.Placeholder})" : "")); break;
                    case Editor editor:
                        Add(editor, indent, "editor: " + editor.Text); break;
                    case Button button:
                        Add(button, indent, "button " + button.Text); break;
                    case ImageButton image:
                        Add(image, indent, "image button " + (image.Source as FileImageSource)?.File); break;
                    case CheckBox check:
                        Add(check, indent, "check box " + (check.IsChecked ? "(checked)" : "(not checked)")); break;
                    case Picker picker:
                        Choices(picker, indent, "picker", picker.SelectedIndex, picker.Items.ToList<object>()); break;
                    case SfComboBox combo:
                        Choices(combo, indent, "combo box", combo.SelectedIndex, combo.DataSource?.Cast<object>().Select(x => Display(x, combo.DisplayMemberPath)).ToList() ?? new List<object>()); break;
                    case DatePicker date:
                        Add(date, indent, $"date: {date.Date:yyyy-MM-dd}"); break;
                    case SfPdfViewer pdf:
                        text.AppendLine($"{indent}PDF: {pdf.InputFileStream?.Length ?? 0} bytes"); break;
                    case ContentView view: Walk(view.Content, indent); break;
                    case ScrollView scroll: Walk(scroll.Content, indent); break;
                    case Layout<View> layout:
                        foreach (var child in layout.Children) Walk(child, indent);
                        break;
                }
            }
            void Choices(View view, string indent, string kind, int index, List<object> items)
                => Add(view, indent, $"{kind}: {(index >= 0 ? items[index] : "")}  ({string.Join(", ", items.Select((x, i) => i + " " + x))})");
            void Rows(IEnumerable<Element> rows, string indent)
            {
                int n = 0;
                foreach (var row in rows)
                {
                    text.AppendLine($"{indent}row {++n}:");
                    Walk(row, indent + "  ");
                }
            }
            if (page is ContentPage content) Walk(content.Content, "");
            return text.ToString();
        }

        /// <summary>The item's text: its property named member, or the item itself.</summary>
        static object Display(object item, string member) => member == null ? item : item.GetType().GetProperty(member)?.GetValue(item);

        /// <summary>The view numbered words[1] on the page shown, or null (having said so).</summary>
        static object Target(string[] words)
        {
            var all = Phone.Run(() => { Show(out var targets); return targets; });
            if (words.Length > 1 && int.TryParse(words[1], out int n) && n >= 1 && n <= all.Count) return all[n - 1];
            Console.WriteLine($"no view {(words.Length > 1 ? words[1] : "")} on this page");
            return null;
        }

        static void Tap(object target)
        {
            switch (target)
            {
                case null: break;
                case CheckBox check: Phone.Run(() => check.IsChecked = !check.IsChecked); break;
                case Button _: case ImageButton _: case ToolbarItem _: case Label _: Phone.Click((Element)target); break;
                case Element _: case SearchHandler _: Console.WriteLine("that view is typed into or chosen from, not tapped"); break;
                default: Phone.Run(() => ((ISearchHandlerController)Shell.GetSearchHandler(Phone.CurrentPage)).ItemSelected(target)); break;
            }
        }

        static void Type(object target, string text)
        {
            Action<string> key = target switch
            {
                InputView input => s => input.Text = s,
                SearchHandler search => s => search.Query = s,
                _ => null
            };
            if (target != null && key == null) Console.WriteLine("that view cannot be typed into");
            if (key == null) return;
            for (int i = 0; i <= text.Length; i++) Phone.Run(() => key(text.Substring(0, i)));
            if (target is SearchHandler) Console.Write(string.Concat(Phone.Run(() => Show(out _)).Split('\n').Where(l => l.Contains("] suggestion ")).Select(l => l.Trim() + "\n")));
        }

        static void Choose(object target, string value)
        {
            int.TryParse(value, out int index);
            switch (target)
            {
                case Picker picker: Phone.Run(() => picker.SelectedIndex = index); break;
                case SfComboBox combo: Phone.Run(() => combo.SelectedIndex = index); break;
                case DatePicker date: Phone.Run(() => date.Date = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture)); break;
                case null: break;
                default: Console.WriteLine("that view has nothing to choose"); break;
            }
        }

        static void Menu(string title) => Phone.Run(() =>
        {
            if (!(Application.Current?.MainPage is Shell shell)) Console.WriteLine("no Shell menu is shown");
            else if (title.Length == 0) foreach (var item in shell.Items) Console.WriteLine((item == shell.CurrentItem ? "* " : "  ") + item.Title);
            else if (shell.Items.FirstOrDefault(i => i.Title == title) is ShellItem chosen) shell.CurrentItem = chosen;
            else Console.WriteLine("no menu entry " + title);
        });

        static void Drag(string[] words)
        {
            var list = Phone.Run(() => FindList(Phone.CurrentPage));
            int count = list == null ? 0 : Phone.Run(() => list.ItemViews.Count);
            if (list == null) Console.WriteLine("no list here allows drag and drop");
            else if (words.Length == 3 && int.TryParse(words[1], out int from) && int.TryParse(words[2], out int to) && from >= 1 && to >= 1 && from <= count && to <= count)
                Phone.Run(() => list.Drop(from - 1, to - 1));
            else Console.WriteLine($"no rows {string.Join(" ", words.Skip(1))} in a list of {count}");
        }

        static SfListView FindList(Element element) => element == null ? null : element is SfListView { AllowDragAndDrop: true } list ? list
            : ((IElementController)element).LogicalChildren.Select(FindList).FirstOrDefault(x => x != null);
    }
}
