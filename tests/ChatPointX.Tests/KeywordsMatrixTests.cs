using System;
using System.IO;
using System.Linq;
using System.Threading;
using ConsoleScreen;
using ValnoDorServer;
using Xunit;

namespace ChatPointX.Tests
{
    /// <summary>
    /// The keywords matrix, opened from the group menu of Admins (whose Budgets folder has the
    /// seeded values of the Budget keys): the grid, its history and undo, the math expressions and
    /// the relation chart. The feature needs the Pro plan, which each test sets on the server.
    /// </summary>
    public class KeywordsMatrixTests : ScreenTest
    {
        /// <summary>Signs in as the owner (plan set first, as the company's purchase would be) and opens the menu of Admins.</summary>
        string OpenGroupMenu(string plan = "P")
        {
            if (plan != null) server.State.SetPlan("ACMEX", plan);
            Start();
            Type("[Domain]", "ACMEX");
            Type("[Login name]", "olivia");
            Type("[Password]", "owner-pass");
            Tap("button Sign in");
            Do("tab 1");
            Tap("| Admins");
            Do("wait 1");
            return Tap("toolbar More");
        }

        string OpenMatrix()
        {
            OpenGroupMenu();
            Do("answer Keywords matrix");
            return Do("wait 2");
        }

        static void Log(string text) => File.AppendAllText("/tmp/i10-explore.txt", text + "\n=====\n");

        [Fact]
        public void Explore()
        {
            Log(OpenMatrix());
            Log(Tap("toolbar Mathematical expressions"));
            Log(Do("wait 1"));
            Log(Tap("button Add"));
        }
    }
}
