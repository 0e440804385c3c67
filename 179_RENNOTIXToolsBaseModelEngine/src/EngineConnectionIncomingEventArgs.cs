/*
 * Carries an accepted socket to event handlers, and disposing it closes that socket unless a
 * handler has called Handle to take ownership.
 */
using System.Net.Sockets;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.Engine {
  internal sealed class EngineConnectionIncomingEventArgs : DisposableUtil.ManagedStrictDisposable {
    private bool handled;
    private Socket socket;

    internal EngineConnectionIncomingEventArgs(Socket socket) {
      this.socket = socket;
    }

    internal void Handle() {
      handled = true;
      // Clearing the field keeps DisposeManagedResources from closing a socket the handler now
      // owns.
      socket = null;
    }

    internal bool Handled {
      get { return handled; }
    }

    internal Socket Socket {
      get { return socket; }
    }

    protected override void DisposeManagedResources() {
      DisposableUtil.DisposeAndNull(ref socket);
    }
  }
}
