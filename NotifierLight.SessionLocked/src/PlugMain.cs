/*
 * Drives two lights from Windows session switches, one for a locked session and one for a remote
 * session. StartPlugin subscribes to SystemEvents.SessionSwitch and StopPlugin unsubscribes. The
 * handler maps each switch reason onto the IsOn flags of the two Event objects. The properties
 * expose each event's LightSequence under the "Session" category.
 */
using System.Collections.Generic;
using System.Diagnostics;

using Microsoft.Win32;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace NotifierLight
{
  public class PlugMain : IEventPlugin
  {
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(PlugMain));

    private Event SessionLockedEvent = new Event("SessionLocked");
    private Event RemoteSessionEvent = new Event("RemoteSession");
    #region IEventPlugin Member

    [Category("Session")]
    public LightSequence SessionLocked
    {
      get
      {
        return SessionLockedEvent.Sequence;
      }
      set
      {
        SessionLockedEvent.Sequence = value;
      }
    }

    [Category("Session")]
    public LightSequence RemoteSession
    {
      get
      {
        return RemoteSessionEvent.Sequence;
      }
      set
      {
        RemoteSessionEvent.Sequence = value;
      }
    }

    /// <summary>
    /// Yields the locked event first, then the remote event.
    /// </summary>
    public IEnumerable<Event> GetEvents()
    {
      yield return SessionLockedEvent;
      yield return RemoteSessionEvent;
    }

    public void StartPlugin()
    {
      SystemEvents.SessionSwitch += new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
      // A session that is already remote when the plugin starts raises no RemoteConnect, so the
      // flag is set here.
      if (SystemInformation.TerminalServerSession)
      {
        RemoteSessionEvent.IsOn = true;
      }
    }

    public void StopPlugin()
    {
      // A fresh delegate instance still removes the earlier subscription, because delegates
      // compare equal by target and method.
      SystemEvents.SessionSwitch -= new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
    }

    public void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
    {
      // Every switch blocks the thread raising the event for two seconds before any flag changes.
      Thread.Sleep(2000);

      Debug.WriteLine(e.Reason);
      log.Debug(e.Reason);


      switch (e.Reason)
      {
        case SessionSwitchReason.RemoteConnect:
          RemoteSessionEvent.IsOn = true;
          break;
        // A remote disconnect turns the remote light off and also counts the session as locked.
        case SessionSwitchReason.RemoteDisconnect:
          RemoteSessionEvent.IsOn = false;
          SessionLockedEvent.IsOn = true;
          break;
        case SessionSwitchReason.SessionLock:
          SessionLockedEvent.IsOn = true;
          break;
        case SessionSwitchReason.SessionUnlock:
          SessionLockedEvent.IsOn = false;
          break;
        // Any other reason, such as a logon or console connect, clears the locked flag and leaves
        // the remote flag unchanged.
        default:
          SessionLockedEvent.IsOn = false;
          break;
      }

    }



    #endregion
  }
}
