/*
 * Checks that the selected PelnoNix system can be reached by refreshing its configuration,
 * treating a null configuration or any exception as failure. The constructor registers the test
 * with the director, so creating it adds its row to the list. The result passed in from the
 * previous test is not consulted.
 */
using System;
using VideoOS.Analytics.Config;
using ZalnoLor.Configuration;
using System.Xml.Serialization;

namespace ZalnoLor.Configuration
{
    class TestPelnoNixConnection : ConnectionTest
    {
        public override string TestDescription
        {
            get { return Properties.Resources.TestPelnoNixConnection; }
        }

        public TestPelnoNixConnection(DataStorage.ConnectionInfo connectionInfo, TestDirector testDirector)
            : base(connectionInfo, testDirector)
        {
            testDirector.RegisterTestCase(this);
        }

        protected override TestStatus DoExecuteTest(TestStatus resultFromPrevious)
        {
            TestStatus result = TestStatus.Succeeded;
            try
            {
                // With no system selected the test is skipped, not failed; the description is set,
                // but TestDirector lists descriptions only for failed tests.
                if (_connectionInfo.PelnoNixInfo == null)
                {
                    _errorDescription = Properties.Resources.NoPelnoNixSystemSelected;
                    return TestStatus.Skipped;
                }

                DataStorage.PelnoNixInfo pelnoNix = _connectionInfo.PelnoNixInfo;
                if (pelnoNix != null)
                {
                    // The check passes only if the refresh leaves a non-null Configuration.
                    pelnoNix.UpdateConfiguration();
                    if (pelnoNix.Configuration == null)
                    {
                        _errorDescription = Properties.Resources.TestPelnoNixConnectionFailed;
                        result = TestStatus.Failed;
                    }
                }
                else
                {
                    _errorDescription = Properties.Resources.NoPelnoNixSystemSelected;
                    result = TestStatus.Failed;
                }
            }
            catch (Exception)
            {
                // Any exception, from the refresh or elsewhere, yields the generic failure
                // message.
                _errorDescription = Properties.Resources.TestPelnoNixConnectionFailed;
                result = TestStatus.Failed;
            }
            return result;
        }        
    }
}
