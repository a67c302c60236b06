/*
 * UI tests of the keywords matrix sign in as the owner, open the Admins group's menu and pick
 * Keywords matrix. They then check the grid, bulk edits, sorting, filtering, statistics,
 * related-document picks, the change history with undo, math expressions and the relation chart.
 * OpenGroupMenu sets the plan and OpenMatrix first clears the stored expressions, so tests do not
 * carry state into one another. Saved edits are checked on the server after waiting past the save
 * delay, through Value, which reads under the state's lock; Cell and EditCell turn a row's text
 * into the number of one thing in that row.
 */
using System;
using System.IO;
using System.Linq;
using ConsoleScreen;
using SkiaSharp;
using Xamarin.Essentials;
using Xunit;
using ZXing;
using ZXing.Common;

namespace ChatPointX.Tests
{
    /// <summary>
    /// The keywords matrix, opened from the group menu of Admins (whose Budgets folder holds three
    /// documents with values of the Budget keys Amount, Tax, Status and Contract): the grid, its
    /// change history and undo, the math expressions and the relation chart. The feature needs the
    /// Pro plan, which each test sets on the server before signing in.
    /// </summary>
    public class KeywordsMatrixTests : ScreenTest
    {
        /// <summary>
        /// Q1, Q2 and Contract are the document ids of q1-budget.xlsx, q2-budget.xlsx and
        /// supplier-contract.pdf, passed as Value's file; Amount is the key id of the Amount
        /// column, as the edits of those rows and the asserts on Value show.
        /// </summary>
        const long Q1 = 3006, Q2 = 3007, Contract = 3008, Amount = 8101;

        /// <summary>Signs in as the owner (the plan set first, as the company's purchase would be) and opens the menu of Admins.</summary>
        string OpenGroupMenu(string plan)
        {
            // A null plan leaves the server's plan as it is, which TheFreePlanHasNoMatrix relies
            // on; otherwise the plan is set before Start, so sign-in already sees it.
            if (plan != null) server.State.SetPlan("ACMEX", plan);
            Start();
            Type("[Domain]", "ACMEX");
            Type("[Login name]", "olivia");
            Type("[Password]", "owner-pass");
            Tap("button Sign in");
            // Admins is on the first tab; the wait lets the group page load before its More
            // toolbar opens the action sheet.
            Do("tab 1");
            Tap("| Admins");
            Do("wait 1");
            return Tap("toolbar More");
        }

        string OpenMatrix()
        {
            // The math expressions are kept in Preferences; emptying them first keeps an
            // expression saved by one test out of another test's columns and picker indices.
            Preferences.Set("KeywordsMatrixMathExpressions", "");
            OpenGroupMenu("P");
            Do("answer Keywords matrix");
            return Do("wait 2");
        }

        string Value(long file, long key)
        {
            // The server's state is read under its own lock, the same lock the tests hold when
            // they write a value directly.
            lock (server.State.Lock) return server.State.SearchValue(file, key);
        }

        static string Line(string screen, string text) => screen.Split('\n').First(l => l.Contains(text));

        /// <summary>The number (N.i.k) of the thing that shows the text, in the list row that holds rowText.</summary>
        static string Cell(string rowText, string text)
        {
            // This is the same lookup as TapInRow in the contacts tests, but it returns the number
            // so it can feed type or tap commands; a row without the text yields N.0.
            var row = Number(rowText);
            var parts = Line(Screen.Current.Render(), rowText).Substring(row.Length + 1).Split(" | ");
            return $"{row}.{Array.FindIndex(parts, p => p.Contains(text)) + 1}";
        }

        /// <summary>
        /// Types into the row's entry cell, which holds the value of the current key.
        /// </summary>
        static string EditCell(string rowText, string text) => Do($"type {Cell(rowText, "entry")} {text}");

        static string OpenMathExpressions()
        {
            Tap("toolbar Mathematical expressions");
            Do("wait 1");
            // Add leaves a new, empty expression row on the page.
            return Tap("button Add");
        }

        static string AddExpression(string name, string expression)
        {
            OpenMathExpressions();
            // The new row is found by its placeholder name; its thing 1 takes the name and its
            // thing 5 the formula.
            var row = Number("entry [Name] Expression 1");
            Do($"type {row}.1 {name}");
            return Do($"type {row}.5 {expression}");
        }

        [Fact]
        public void TheFreePlanHasNoMatrix()
        {
            var menu = OpenGroupMenu(null);

            Assert.Contains("-- action sheet: Admins", menu);
            // With no plan set, the action sheet still opens but has no matrix entry.
            Assert.DoesNotContain("Keywords matrix", menu);
        }

        [Fact]
        public void TheMatrixShowsAKeyGroupsValuesKeyByKey()
        {
            var screen = OpenMatrix();
            Assert.EndsWith("/GroupMainPage/KeywordsMatrixPage", PathOf(screen));
            Assert.Contains("(5x4)", screen);
            Assert.Contains("entry [] 1200", Line(screen, "q1-budget.xlsx |"));

            // ▶ moves to the next key of the group, from Amount to Tax. Two ◀ from Tax go back to
            // Amount and then wrap round to the last key, Contract, whose cells show a related
            // document.
            screen = Tap("button ▶");
            Assert.Contains("picker [Search key] Tax", screen);
            Assert.Contains("entry [] 64", Line(screen, "q2-budget.xlsx |"));

            Tap("button ◀");
            screen = Tap("button ◀");
            Assert.Contains("picker [Search key] Contract", screen);
            Assert.Contains("📄 supplier-contract.pdf", Line(screen, "q2-budget.xlsx |"));

            // Picking index 1 of the key group picker switches to another group, whose first key
            // is Reviewer.
            Do($"pick {Number("picker [Search key group]")} 1");
            screen = Do("wait 1");
            Assert.Contains("picker [Search key] Reviewer", screen);
            Assert.Contains("entry [] Adam Admin", Line(screen, "q1-budget.xlsx |"));
        }

        [Fact]
        public void AnEditedCellIsSavedWithinFiveSeconds()
        {
            OpenMatrix();
            EditCell("supplier-contract.pdf |", "450");
            // Six seconds is past the five-second save delay; by then the server holds the value
            // and the screen shows a save time with a date.
            var screen = Do("wait 6");

            Assert.Equal("450", Value(Contract, Amount));
            Assert.Matches(@"💾 \d{4}-\d\d-\d\d", screen);
        }

        [Fact]
        public void SelectedRowsAreEditedTogetherAndCleared()
        {
            OpenMatrix();
            // Tapping two rows selects both; the ✎ of one opens an editor whose text is written to
            // every selected row, while the unselected supplier-contract.pdf stays empty.
            Tap("q1-budget.xlsx |");
            Tap("q2-budget.xlsx |");
            Do($"tap {Cell("q1-budget.xlsx |", "✎")}");
            Type("editor []", "1000");
            Tap("button Save");
            // The selection is kept after Close, which the second edit relies on.
            var screen = Tap("button Close");
            Assert.Contains("2 item(s) selected", screen);
            Assert.Contains("entry [] 1000", Line(screen, "q2-budget.xlsx |"));
            Do("wait 6");
            Assert.Equal(("1000", "1000", ""), (Value(Q1, Amount), Value(Q2, Amount), Value(Contract, Amount)));

            Do($"tap {Cell("q2-budget.xlsx |", "✎")}");
            // Clear empties the editor, so Save writes the empty value to both selected rows.
            Tap("button Clear");
            Tap("button Save");
            Tap("button Close");
            Do("wait 6");
            Assert.Equal(("", ""), (Value(Q1, Amount), Value(Q2, Amount)));
        }

        [Fact]
        public void RowsAreSortedFilteredAndAllSelected()
        {
            OpenMatrix();
            Tap("button cp_sort_w.png");
            // Amount (9-0) sorts by Amount from high to low: q1 with 1200, then q2 with 800 (see
            // the Calculate test), then supplier-contract.pdf with an empty Amount.
            var screen = Do("answer Amount (9-0)");
            Assert.True(screen.IndexOf("q1-budget.xlsx |") < screen.IndexOf("q2-budget.xlsx |")
                && screen.IndexOf("q2-budget.xlsx |") < screen.IndexOf("supplier-contract.pdf |"), screen);

            // Select all selects all five rows and swaps its own button for Unselect all.
            screen = Tap("button cp_select_all_w.png");
            Assert.Contains("5 item(s) selected", screen);
            Assert.Contains("button cp_unselect_all_w.png", screen);

            Tap("button cp_filter_w.png");
            Type("[Filter documents]", "q2");
            // The filter applies on done; only q2-budget.xlsx matches "q2", so the list has one
            // row.
            screen = Do($"done {Number("[Filter documents]")}");
            Assert.Contains("list (1)", screen);
            Assert.Contains("q2-budget.xlsx |", screen);
        }

        [Fact]
        public void CalculateGivesTheStatisticsOfTheSelectedRows()
        {
            OpenMatrix();
            Tap("q1-budget.xlsx |");
            Tap("q2-budget.xlsx |");
            // Only the selected rows count: a Sum of 2000 less q1's 1200 leaves 800 for q2, and
            // the Average is 2000 / 2 = 1000.
            var screen = Tap("button cp_calculate_w.png");

            Assert.Contains("Sum | 2000", screen);
            Assert.Contains("Average | 1000", screen);
            Assert.DoesNotContain("Sum |", Tap("button Close"));
        }

        [Fact]
        public void ARelatedDocumentIsPicked()
        {
            OpenMatrix();
            // Index 3 is Contract, the key whose cells hold a related document; its 📄 opens the
            // document picker.
            Do($"pick {Number("picker [Search key]")} 3");
            Do($"tap {Cell("q1-budget.xlsx |", "📄")}");
            var screen = Do("wait 1");
            Assert.EndsWith("/DocumentSelectionPage", PathOf(screen));

            Tap("| q2-budget.xlsx |");
            // A pick stays when another folder is opened before Apply.
            Tap(".. | [Current folder: Budgets]");
            // Apply saves the pick: q1's Contract value becomes Q2's document id, which the cell
            // shows as q2-budget.xlsx.
            Tap("button Apply");
            screen = Do("wait 6");
            Assert.Contains("📄 q2-budget.xlsx", Line(screen, "q1-budget.xlsx |"));
            Assert.Equal(Q2.ToString(), Value(Q1, 8104));
        }

        [Fact]
        public void TheSelectedChangesAreUndoneFromTheHistory()
        {
            OpenMatrix();
            EditCell("supplier-contract.pdf |", "450");
            Do("wait 6");
            // Two saved edits make two history entries; the row shows the newest as old value →
            // new value, here 450 → 500.
            EditCell("supplier-contract.pdf |", "500");
            Do("wait 6");

            var screen = Tap("toolbar Recent change history");
            Assert.EndsWith("/KeywordsMatrixHistoryPage", PathOf(screen));
            Assert.EndsWith("Budget | - | Amount | ✏ | 450 | → 500", Line(screen, "supplier-contract.pdf |"));

            Tap("supplier-contract.pdf |");
            // Undo asks for confirmation; after OK the value goes back to 450, and the history row
            // shows the undo as a change to 450.
            Tap("button Undo");
            screen = Do("answer OK");
            Assert.EndsWith("Amount | ✏ | → 450", Line(screen, "supplier-contract.pdf |"));
            Assert.Equal("450", Value(Contract, Amount));

            // Cancel leaves the history, and the matrix shows the restored value.
            Tap("button Cancel");
            screen = Do("wait 1");
            Assert.Contains("entry [] 450", Line(screen, "supplier-contract.pdf |"));
        }

        /// <summary>An undo of a change someone has overwritten since is refused; a value the key cannot take is not saved.</summary>
        [Fact]
        public void OverwrittenChangesAndWrongValuesAreRefused()
        {
            OpenMatrix();
            EditCell("q1-budget.xlsx |", "1300");
            Do("wait 6");
            // A change to 1250 is written straight into the server state after the saved 1300, so
            // the entry 1200 → 1300 no longer holds the current value.
            lock (server.State.Lock) server.State.SetSearchValue(102, Q1, Amount, "1250", "");
            Tap("toolbar Recent change history");
            Tap("q1-budget.xlsx |");
            Tap("button Undo");
            var screen = Do("answer OK");
            // The undo is refused: the entry stays as it was, and the server keeps 1250 rather
            // than going back to 1200.
            Assert.EndsWith("1200 | → 1300", Line(screen, "q1-budget.xlsx |"));
            Assert.Equal("1250", Value(Q1, Amount));
            Tap("button Cancel");
            Do("wait 1");

            // "a lot" is a value Amount cannot take, so nothing is saved and no history entry is
            // made for supplier-contract.pdf.
            EditCell("supplier-contract.pdf |", "a lot");
            Do("wait 6");
            Assert.Equal("", Value(Contract, Amount));
            Assert.DoesNotContain("supplier-contract.pdf |", Tap("toolbar Recent change history"));
        }

        [Fact]
        public void AnExpressionBecomesAComputedColumn()
        {
            OpenMatrix();
            // The results fit x1 as Amount and x2 as Tax: q2 gives 800 + 64 = 864, and q1's 1296
            // less its Amount of 1200 leaves 96 for its Tax.
            AddExpression("Gross", "x1 + x2");
            Tap("toolbar Save");
            Tap("toolbar Cancel");
            Do("wait 1");

            // The computed column follows the four keys, so the first expression sits at picker
            // index 4.
            Do($"pick {Number("picker [Search key]")} 4");
            var screen = WaitFor("= 1296");
            Assert.Contains("picker [Search key] Gross", screen);
            Assert.Contains("= 1296", Line(screen, "q1-budget.xlsx |"));
            Assert.Contains("= 864", Line(screen, "q2-budget.xlsx |"));
            // Saving stores the expression list in Preferences under the key that OpenMatrix
            // empties.
            Assert.Contains("\"Gross\"", Preferences.Get("KeywordsMatrixMathExpressions", ""));
        }

        [Fact]
        public void ExpressionsAreSharedAndImportedAsAQRCode()
        {
            OpenMatrix();
            AddExpression("Gross", "x1 + x2");
            Tap("toolbar Share");
            // Share writes a PNG into ChatPoint/QR under the app's external files folder;
            // comparing file counts before and after checks that exactly one file was added, and
            // the newest one is read.
            var folder = Path.Combine(Android.App.Application.Context.GetExternalFilesDir("").AbsolutePath, "ChatPoint", "QR");
            var before = Directory.Exists(folder) ? Directory.GetFiles(folder).Length : 0;
            Tap("button Share");
            var png = Directory.GetFiles(folder).OrderBy(File.GetLastWriteTimeUtc).Last();
            Assert.Equal(before + 1, Directory.GetFiles(folder).Length);
            using (var bitmap = SKBitmap.Decode(png))
            {
                // Each pixel's red channel is used as its grey level to build a Gray8 luminance
                // source, which ZXing decodes back into the JSON list of name and formula pairs.
                var grey = bitmap.Pixels.Select(p => p.Red).ToArray();
                var text = new MultiFormatReader().decode(new BinaryBitmap(new HybridBinarizer(new RGBLuminanceSource(grey, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.Gray8)))).Text;
                Assert.Equal("[{\"Key\":\"Gross\",\"Value\":\"x1 + x2\"}]", text);
            }
            Tap("button Close");

            Tap("toolbar Scan QR code");
            // Scanning a list in the same JSON form adds its expression, here Net, as a row on the
            // page.
            Do("scan [{\"Key\":\"Net\",\"Value\":\"x1 - x2\"}]");
            var screen = Do("wait 1");
            Assert.Contains("entry [Name] Net |", screen);
            Assert.EndsWith("x1 - x2", Line(screen, "entry [Name] Net |"));
        }

        /// <summary>An expression needs a name and a formula; one that does not parse computes to NaN; a QR code that is no expression list adds nothing.</summary>
        [Fact]
        public void ExpressionRules()
        {
            OpenMatrix();
            OpenMathExpressions();
            // Saving the new row with both name and formula empty shows the message, which OK
            // dismisses.
            var screen = Tap("toolbar Save");
            Assert.Contains("Please enter both a name and a mathematical expression.", screen);
            Do("answer OK");

            Tap("toolbar Scan QR code");
            // Text that is no JSON expression list opens no dialog with Close and adds no row: the
            // list after the Add button still counts one row.
            Do("scan Gross: x1 + x2");
            screen = Do("wait 1");
            Assert.DoesNotContain("button Close", screen);
            Assert.Contains("list (1)", Line(screen.Substring(screen.IndexOf("button Add")), "list ("));

            // Thing 5 of the row is its formula; this one does not parse, so its column computes
            // to NaN.
            Do($"type {Number("entry [Name] Expression 1")}.5 x1 +* x2");
            Tap("toolbar Save");
            Tap("toolbar Cancel");
            Do("wait 1");
            screen = Do($"pick {Number("picker [Search key]")} 4");
            Assert.Contains("= NaN", Line(screen, "q1-budget.xlsx |"));
        }

        [Fact]
        public void RelationsOfAKeyAreCountedAndCharted()
        {
            OpenMatrix();
            // With Contract picked, the calculate button opens the relation page rather than the
            // statistics; its row ".1 3008 | 2" lists the related document id 3008 with the count
            // 2.
            Do($"pick {Number("picker [Search key]")} 3");
            Tap("button cp_calculate_w.png");
            var screen = Do("wait 1");
            Assert.EndsWith("/KeywordsMatrixRelationPage", PathOf(screen));
            Assert.Contains("picker [Search key] Contract", screen);
            Assert.Matches(@"\.1 3008 \| 2\n", screen);

            // The statistics button charts the same counts as a bar chart, and back closes it.
            screen = Tap("button cp_statistics_w.png");
            Assert.Contains("BarChart: 3008 2", screen);
            screen = Do("back");
            Assert.DoesNotContain("BarChart", screen);

            // ➡️ moves the relation page on to the next key, Total; Cancel goes back to the
            // matrix.
            screen = Tap("➡️");
            Assert.Contains("picker [Search key] Total", screen);
            Tap("button Cancel");
            Assert.EndsWith("/KeywordsMatrixPage", PathOf(Do("wait 1")));
        }
    }
}
