/*
 * Tests two shared helpers: DataLogger with GlobalInstanceHelper, and IPCHelper over a real named
 * pipe. A recording IMessageOutput captures the lines flagged for display, so their text and
 * colour can be checked. The pipe test runs the server end on a worker task and the client on the
 * test thread, and passes one string each way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using CommonHelper;
using Xunit;

namespace SulsimConverter.Tests
{
    public class CommonHelperTests
    {
        /// <summary>
        /// Keeps each message with its colour in arrival order so assertions can index the list,
        /// and always returns true.
        /// </summary>
        private class RecordingOutput : IMessageOutput
        {
            public readonly List<Tuple<string, PermissibleColor>> Messages = new List<Tuple<string, PermissibleColor>>();

            public bool OutputMessage(string message, PermissibleColor permissibleColor = PermissibleColor.Black)
            {
                Messages.Add(Tuple.Create(message, permissibleColor));
                return true;
            }
        }

        /// <summary>
        /// Nothing implements or registers this interface, so resolving it checks that
        /// GlobalInstanceHelper gives null for an unknown type.
        /// </summary>
        private interface INeverRegistered
        {
        }

        [Fact]
        public void DataLogger_WritesTheLogAndShowsFlaggedLinesInTheirColour()
        {
            // Written before any log file exists; the file content check below expects this line
            // to be missing.
            DataLogger.WriteContentToLogFile("before the log exists");
            Assert.False(DataLogger.IsLogFileCreated);

            var output = new RecordingOutput();
            GlobalInstanceHelper.RegisterInstance(typeof(IMessageOutput), output);
            string logFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");

            DataLogger.CreateLogFile(logFile);
            DataLogger.WriteContentToLogFile("Application initialize");
            // The test expects Success to reach the output as Green, and this line to be the first
            // message recorded.
            DataLogger.WriteContentToLogFile("Start conversion of file 1", true, PermissibleColor.Success);
            DataLogger.WriteContentToLogFileWithoutNewLine("Unit R-1: converted." + Environment.NewLine);
            DataLogger.CloseLogFile();
            // This line is flagged for display, yet the test expects it to be missing from the
            // file once the log is closed.
            DataLogger.WriteContentToLogFile("after the log is closed", true);

            string log = File.ReadAllText(logFile);
            Assert.Contains("Application initialize", log);
            Assert.Contains("Start conversion of file 1", log);
            Assert.Contains("Unit R-1: converted.", log);
            Assert.DoesNotContain("before the log exists", log);
            Assert.DoesNotContain("after the log is closed", log);
            Assert.Equal(Tuple.Create("Start conversion of file 1", PermissibleColor.Green), output.Messages[0]);
            Assert.Equal(2, output.Messages.Count);
            Assert.Null(GlobalInstanceHelper.Resolve<INeverRegistered>());
        }

        [Fact]
        public async Task IPCHelper_CarriesASecondLaunchOverANamedPipe()
        {
            // A fresh GUID in the name keeps repeated or parallel runs from meeting an existing
            // pipe.
            string pipeName = "SCTest" + Guid.NewGuid().ToString("N");
            using (var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut))
            using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
            {
                // WaitForConnection blocks until the Connect call below succeeds, so the server
                // end has to wait on a worker task.
                Task<string> listener = Task.Run(() =>
                {
                    server.WaitForConnection();
                    var serverPipe = new IPCHelper(server);
                    string request = serverPipe.ReadString();
                    serverPipe.WriteString("4242");
                    return request;
                });

                client.Connect(10000);
                var clientPipe = new IPCHelper(client);
                // The non-ASCII letter checks that the text survives the round trip unchanged.
                clientPipe.WriteString(@"C:\cases\Claus plant ü.s71");

                Assert.Equal("4242", clientPipe.ReadString());
                Assert.Equal(@"C:\cases\Claus plant ü.s71", await listener);

                client.Dispose();
                // Once the client is gone, a read on the server end is expected to give null
                // rather than throw.
                Assert.Null(new IPCHelper(server).ReadString());
            }
        }
    }
}
