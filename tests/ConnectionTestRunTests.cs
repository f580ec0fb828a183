/*
 * Each test runs a connection test against a real test list, error list and director, and then
 * checks what they show afterwards. FakeTest stands in for a real test: its run step is a lambda,
 * so a case can pick the result, throw an exception, or look at the list while the test is
 * running. When FakeTest gets a director it registers itself, which makes its row the first in the
 * list. Tests given no director are only used as children of the composite. xUnit creates a new
 * class instance for each case, so every case starts with an empty list and a new director.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;
using ZalnoLor.AppControls;
using ZalnoLor.Configuration;
using ZalnoLor.Configuration.Properties;

namespace Tests
{
    public class ConnectionTestRunTests
    {
        /// <summary>
        /// The first base argument is null, so these tests depend only on the director and on the
        /// lambda passed in.
        /// </summary>
        class FakeTest : ConnectionTest
        {
            private readonly string _name;
            private readonly Func<TestStatus, TestStatus> _run;
            /// <summary>
            /// Set only by FinalizeTest, so the composite case can check that finalizing reached
            /// each child.
            /// </summary>
            public bool Finalized;

            public FakeTest(string name, TestDirector testDirector, Func<TestStatus, TestStatus> run)
                : base(null, testDirector)
            {
                _name = name;
                _run = run;
                // Only tests given a director are registered; the single registered test per case
                // owns row 0, which the assertions read.
                if (testDirector != null)
                    testDirector.RegisterTestCase(this);
            }

            public override string TestDescription
            {
                get { return _name; }
            }

            /// <summary>
            /// Hands the lambda the status passed into ExecuteTest, or, inside the composite, the
            /// result of the child before it.
            /// </summary>
            protected override TestStatus DoExecuteTest(TestStatus resultFromPrevious)
            {
                return _run(resultFromPrevious);
            }

            public override void FinalizeTest()
            {
                Finalized = true;
            }
        }

        /// <summary>
        /// A composite with null arguments and no director, so children can be added and run
        /// without any list rows.
        /// </summary>
        class Composite : ConnectionTestComposite
        {
            public Composite() : base(null, null)
            {
            }
        }

        private readonly TestListView _testList = new TestListView();
        private readonly ErrorListBox _errorList = new ErrorListBox();
        private readonly TestDirector _director;

        public ConnectionTestRunTests()
        {
            // The director starts at Succeeded, so a Failed status read later must have come from
            // the test that ran.
            _director = new TestDirector(_testList, _errorList) { TestStatus = TestStatus.Succeeded };
        }

        [Fact]
        public void RunTellsTheDirectorItStartedAndHowItEnded()
        {
            string statusWhileRunning = null;
            FakeTest test = new FakeTest("fake", _director, previous =>
            {
                // Reads the status column, sub-item 1, from inside the run, so it captures what
                // the row shows mid-run; the case expects the in-progress text there.
                statusWhileRunning = _testList.Items[0].SubItems[1].Text;
                return TestStatus.Succeeded;
            });

            Assert.Equal(TestStatus.Succeeded, test.ExecuteTest(TestStatus.Succeeded));
            Assert.Equal(Resources.TestStatusInProgress, statusWhileRunning);
            Assert.Equal(Resources.TestStatusCompleted, _testList.Items[0].SubItems[1].Text);
            Assert.Empty(_errorList.Items);
            Assert.Equal(TestStatus.Succeeded, _director.TestStatus);
        }

        [Fact]
        public void AnExceptionOutOfTheTestEndsItAsFailedWithItsMessage()
        {
            // The exception leaves DoExecuteTest; the case expects ExecuteTest to catch it and
            // return Failed. It also expects the row to be marked failed and "broken" to be the
            // first error entry.
            FakeTest test = new FakeTest("fake", _director, previous => { throw new InvalidOperationException("broken"); });

            Assert.Equal(TestStatus.Failed, test.ExecuteTest(TestStatus.Succeeded));
            Assert.Equal(Resources.TestStatusFailed, _testList.Items[0].SubItems[1].Text);
            // Error entries are expected to be ListViewItems whose Text is the exception message.
            Assert.Equal("broken", ((ListViewItem)_errorList.Items[0]).Text);
            Assert.Equal(TestStatus.Failed, _director.TestStatus);
        }

        [Fact]
        public void CompositeRunsItsTestsInOrderEachGivenTheResultBefore()
        {
            List<string> calls = new List<string>();
            Composite composite = new Composite();
            FakeTest first = new FakeTest("first", null, previous => { calls.Add("first " + previous); return TestStatus.Failed; });
            FakeTest second = new FakeTest("second", null, previous => { calls.Add("second " + previous); return TestStatus.Skipped; });
            composite.AddTest(first);
            composite.AddTest(second);

            // Trace: the composite gets Succeeded, and first logs "first Succeeded" and returns
            // Failed. Second then gets Failed, logs "second Failed" and returns Skipped, which
            // becomes the composite's result.
            Assert.Equal(TestStatus.Skipped, composite.ExecuteTest(TestStatus.Succeeded));
            Assert.Equal(new[] { "first Succeeded", "second Failed" }, calls);
            // Finalizing the composite is expected to finalize every child it holds.
            composite.FinalizeTest();
            Assert.True(first.Finalized && second.Finalized);
        }
    }
}
