/*
 * An installer custom action checks whether the server named in the TEXTURE_PACK_SERVER_NAME
 * property answers as a texture pack server. It records the result as "yes" or "no" in
 * TEXTURE_PACK_SERVER_IS_VALID. The public action reads the property and hands the network
 * exchange to the private helper, which tells the user the result in a message box. Unexpected
 * exceptions become an installer failure.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Text;

namespace ModelViewerCustomActions
{
    public class CustomActions
    {
        /// <summary>
        /// Marks the method as an entry point the Windows Installer can invoke with its session.
        /// </summary>
        [CustomAction]
        public static ActionResult CheckConnectionAction(Session session)
        {
            try
            {
                // Action Start
                string servername = session["TEXTURE_PACK_SERVER_NAME"];
                session.Log("Starting Check Connection to TPS");

                if (CheckTexturePackServerConnection(servername))
                    session["TEXTURE_PACK_SERVER_IS_VALID"] = "yes";
                else
                    session["TEXTURE_PACK_SERVER_IS_VALID"] = "no";

                session.Log("Finishing Check Connection to TPS");
            }
            catch (Exception ex)
            {
                session.Log("ERROR in custom action CheckConnection {0}", ex.ToString());
                // If an exception is thrown before either branch above runs, the validity property
                // is not written in this call.
                return ActionResult.Failure;
            }

            return ActionResult.Success;
        }


        /// <summary>
        /// Open socket on TPS and send a "STATS" request then examine the response.
        /// </summary>
        private static bool CheckTexturePackServerConnection(string servername)
        {
            try
            {
                Socket sender = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                // If the connection fails, a SocketException is raised, and the handler below
                // shows the firewall hint and returns false.
                sender.Connect(servername, 15600);
                sender.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, true);
                

                // Encode the data string into a byte array.
                byte[] msg = Encoding.ASCII.GetBytes("STATS\0");

                sender.Send(msg);

                // When Receive waits longer than this, it throws a SocketException, which is
                // handled the same way as a failed connection.
                sender.ReceiveTimeout = 5000; // 5 seconds
                byte[] buffer = new byte[1024];
                int bytesReceived = sender.Receive(buffer);
                sender.Close();

                // Skips the first 12 bytes of the reply and decodes the rest of the 1024-byte
                // buffer as ASCII.
                string response = Encoding.ASCII.GetString(buffer, 12, buffer.Length - 12);

                // Only a reply whose text begins with this marker counts as valid; any other reply
                // returns false without throwing.
                if (response.StartsWith("TexturePackServer"))
                {
                    string msg2 = "Connection Successful:\n\n"+ response;
                    MessageBox.Show(msg2, "Connection Successful");
                    return true;
                }
                else
                {
                    string msg2 = "Connection failed:\n\nThe target server is not a Texture Pack Server";
                    MessageBox.Show(msg2, "Connection failed.");
                    return false;
                }
            }
            catch (SocketException e)
            {
                string msg = "Connection Failed. Please check that the server name is correct\nand the server is accessible. Port "+15600+" needs to open in your firewall.\nThe reported error was:\n\n" + e.Message;
                MessageBox.Show(msg, "Connection failed.");
            }
            
            // Reached only after a SocketException has been caught and reported.
            return false;
        }
    }
}
