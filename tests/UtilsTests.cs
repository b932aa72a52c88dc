/*
 * Rules of Utils.Common and Utils.Math that the chat commands and the control panel's lists rest on.
 */
using System.Collections.Generic;
using AllaVia.Utils;
using Xunit;

namespace AllaVia.Tests
{
    /// <summary>
    /// Calls the static helpers directly, without the server. The random helpers are checked by
    /// sampling them many times and comparing the set of distinct results they produce.
    /// </summary>
    public class UtilsTests
    {
        [Fact]
        public void BucketFactsPicksSelfLinesWithoutTargetAndTargetLinesWithOne()
        {
            // Collects the distinct lines from 400 draws of each kind. With that many draws every
            // line of each pool is expected to turn up, so the set sizes stand for the pool sizes:
            // 16 lines without a target and 6 with one.
            var self = new HashSet<string>();
            var targeted = new HashSet<string>();
            for (int i = 0; i < 400; i++)
            {
                // The sentinel shows whether BucketFacts wrote to the ref string at all. The same
                // sentinel is reset before the targeted call.
                string output = "unset";
                Common.BucketFacts(ref output);
                self.Add(output);
                output = "unset";
                Common.BucketFacts(ref output, "bob");
                targeted.Add(output);
            }
            Assert.Equal(16, self.Count);
            Assert.DoesNotContain("unset", self);
            Assert.DoesNotContain(self, line => line.Contains("%target%"));
            Assert.Equal(6, targeted.Count);
            Assert.All(targeted, line => Assert.Contains("%target%", line));
        }

        [Fact]
        public void GetPageNumberGivesTheFirstItemOfAPageOrZero()
        {
            // Worked cases with ten items per page: page 2 of 25 items starts at 20, and page 3 of
            // 35 starts at 30. Page 3 of 25 would start at 30, past the end, so the result is 0,
            // as it is for a negative page.
            Assert.Equal(20, Common.GetPageNumber(25, 2));
            Assert.Equal(0, Common.GetPageNumber(25, 3));
            Assert.Equal(0, Common.GetPageNumber(25, -1));
            Assert.Equal(30, Common.GetPageNumber(35, 3));
        }

        [Fact]
        public void DisplayListBuildsPrevPagesAndNextForms()
        {
            string page = "<div>%nav%</div>";
            // The marker is replaced by forms that post to list.shtml. With 35 items at 2 there
            // are Prev and Next forms, the active page button reads 2, and one form carries id 30.
            Common.DisplayList(ref page, "list.shtml", "%nav%", 2, 35);
            Assert.Contains("value=\"Prev\"", page);
            Assert.Contains("value=\"Next\"", page);
            Assert.Contains("class=\"page active\" value=\"2\"", page);
            Assert.Contains("name=\"id\" value=\"30\"", page);
            Assert.DoesNotContain("%nav%", page);

            string first = "%nav%";
            // With five items at 0 there is a single page, so neither Prev nor Next is written,
            // and the active button reads 1.
            Common.DisplayList(ref first, "list.shtml", "%nav%", 0, 5);
            Assert.DoesNotContain("Prev", first);
            Assert.DoesNotContain("Next", first);
            Assert.Contains("class=\"page active\" value=\"1\"", first);
        }

        [Fact]
        public void GetSplitArgumentFallsBackToTheDefault()
        {
            // The default's type chooses the overload and the result type. The default comes back
            // when the index is out of range, when the item does not parse as that type ("x" as an
            // int gives 7), or when the array is null.
            var args = new[] { "give", "12", "x" };
            Assert.Equal("12", Common.GetSplitArgument(args, 1, "none"));
            Assert.Equal("none", Common.GetSplitArgument(args, 5, "none"));
            Assert.Equal(12, Common.GetSplitArgument(args, 1, 0));
            Assert.Equal(7, Common.GetSplitArgument(args, 2, 7));
            Assert.Equal(1.5f, Common.GetSplitArgument(args, 9, 1.5f));
            Assert.Equal("none", Common.GetSplitArgument(null, 0, "none"));
        }

        [Fact]
        public void MathRandomIncludesBothEndsAndPercentagesHoldAtTheirBounds()
        {
            var seen = new HashSet<int>();
            for (int i = 0; i < 500; i++)
                seen.Add(Math.Random(1, 3));
            Assert.Equal(new HashSet<int> { 1, 2, 3 }, seen);
            Assert.Equal(0, Math.Clamp(-4, 0, 9));
            Assert.Equal(9, Math.Clamp(12, 0, 9));
            Assert.Equal(5, Math.Clamp(5, 0, 9));
            for (int i = 0; i < 200; i++)
            {
                // Each bound is tried 200 times: 0 percent never succeeds and 100 percent always
                // does.
                Assert.False(Math.HasRandomPercentage(0f));
                Assert.True(Math.HasRandomPercentage(100f));
            }
        }
    }
}
