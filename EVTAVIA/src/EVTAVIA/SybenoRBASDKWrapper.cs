/*
 * Wraps the static RBA_SDK API behind one shared instance and turns non-NONE error codes from
 * SetParam and ProcessMessage into TerminalCommunicationException. ProcessMessage runs the SDK
 * call on a thread-pool task so it can stop waiting after a timeout in seconds. GetParam returns
 * the SDK value unchecked.
 */
using System;
using System.Threading.Tasks;
using RBA_SDK;

namespace EVTAVIA
{
    /// <summary>
    /// The one instance through which the SDK talks to the terminal. Every failed call throws
    /// TerminalCommunicationException.
    /// </summary>
    public class SybenoRBASDKWrapper
    {
        public const int DefaultTimeout = 30;

        /// <summary>
        /// The private constructor makes this the only instance getWrapperInstance hands out.
        /// </summary>
        private static readonly SybenoRBASDKWrapper instance = new SybenoRBASDKWrapper();

        private SybenoRBASDKWrapper()
        {
        }

        public static SybenoRBASDKWrapper getWrapperInstance()
        {
            return instance;
        }

        //  Every caller passes false as the third argument; nothing here depends on it
        public void SetParam(PARAMETER_ID parameterId, string value, bool flag)
        {
            ERROR_ID result = RBA_API.SetParam(parameterId, value);
            if (result != ERROR_ID.NONE)
            {
                throw new TerminalCommunicationException("SetParam " + parameterId + " failed: " + result);
            }
        }

        public string GetParam(PARAMETER_ID parameterId)
        {
            return RBA_API.GetParam(parameterId);
        }

        public void ProcessMessage(MESSAGE_ID messageId, int timeoutSec)
        {
            Task<ERROR_ID> message = Task.Run(() => RBA_API.ProcessMessage(messageId));
            // Wait returns false when time runs out, e.g. timeoutSec 30 waits 30 seconds; the SDK
            // call is not cancelled and keeps running on its task.
            if (!message.Wait(TimeSpan.FromSeconds(timeoutSec)))
            {
                throw new TerminalCommunicationException("No answer to " + messageId + " within " + timeoutSec + " s");
            }
            if (message.Result != ERROR_ID.NONE)
            {
                throw new TerminalCommunicationException(messageId + " failed: " + message.Result);
            }
        }
    }
}
