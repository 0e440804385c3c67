/*
 * Runs the installer's connection check against a one-request TCP server on loopback port 15600
 * and returns the verdict it stores in TEXTURE_PACK_SERVER_IS_VALID. RunAgainst serves one request
 * on a background thread and stops the listener afterwards, so a later call can bind the port
 * again. WithMessageBoxesClosed keeps the action's dialogs from blocking.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Deployment.WindowsInstaller;
using ModelViewerCustomActions;
using NUnit.Framework;

namespace Tests.ModelViewerCustomActions
{
    [TestFixture]
    public class CustomActionsTests
    {
        // The action asks on the fixed port 15600 of the server its MSI property names; the test
        // names this machine (loopback) and answers there.
        private static string RunAgainst(string reply)
        {
            // Started before the action runs, so its connection attempt is accepted at once.
            var listener = new TcpListener(IPAddress.Loopback, 15600);
            listener.Start();
            string request = null;
            var server = new Thread(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    // One Read of up to 16 bytes is taken as the whole request; the expected
                    // STATS\0 is six bytes.
                    var buffer = new byte[16];
                    int n = client.GetStream().Read(buffer, 0, buffer.Length);
                    request = Encoding.ASCII.GetString(buffer, 0, n);
                    var bytes = Encoding.ASCII.GetBytes(reply);
                    client.GetStream().Write(bytes, 0, bytes.Length);
                }
            });
            server.Start();
            try
            {
                var session = new Session();
                session["TEXTURE_PACK_SERVER_NAME"] = "127.0.0.1";
                // Success is expected whether or not the server qualifies; the verdict is carried
                // only by the session property.
                Assert.AreEqual(ActionResult.Success, WithMessageBoxesClosed(() => CustomActions.CheckConnectionAction(session)));
                Assert.IsTrue(server.Join(5000));
                Assert.AreEqual("STATS\0", request);
                return session["TEXTURE_PACK_SERVER_IS_VALID"];
            }
            finally
            {
                listener.Stop();
            }
        }

        // The action reports through message boxes; a timer on this thread closes them.
        private static T WithMessageBoxesClosed<T>(Func<T> action)
        {
            // A Windows Forms timer ticks on this thread's message loop, so its handler can run
            // while the action's dialogs pump messages.
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        form.Close();
                        // Closes one form per tick and stops, so the loop does not go on over a
                        // collection the close may change.
                        break;
                    }
                };
                timer.Start();
                return action();
            }
        }

        [Test]
        public void CheckConnectionAction_KnowsTexturePackServerByItsReply()
        {
            // Both replies share the same 12-character lead and differ only in the text after it.
            Assert.AreEqual("yes", RunAgainst("HEADER012345TexturePackServer 1.0"));
            Assert.AreEqual("no", RunAgainst("HEADER012345SomeOtherServer"));
        }

        [Test]
        public void CheckConnectionAction_NoServerIsNotValid()
        {
            // No listener is started, so nothing answers on port 15600 and the check must report
            // no.
            var session = new Session();
            session["TEXTURE_PACK_SERVER_NAME"] = "127.0.0.1";
            Assert.AreEqual(ActionResult.Success, WithMessageBoxesClosed(() => CustomActions.CheckConnectionAction(session)));
            Assert.AreEqual("no", session["TEXTURE_PACK_SERVER_IS_VALID"]);
        }
    }
}
