// Stands in for the machine's audio output: one active render endpoint holding the audio sessions of the processes that opened it.
using System.Collections.Generic;

namespace CSCore.CoreAudioAPI
{
    /// <summary>
    /// The one output endpoint. MMDevice objects are views of it, so every enumeration returns
    /// new objects for the same endpoint.
    /// </summary>
    internal class AudioEndpoint
    {
        public static readonly AudioEndpoint Default = new AudioEndpoint("{0.0.0.00000000}.{silent-output}", "Speakers (silent output)");

        private readonly List<AudioSession> sessions = new List<AudioSession>();

        private AudioEndpoint(string id, string friendlyName)
        {
            ID = id;
            FriendlyName = friendlyName;
        }

        public string ID { get; }

        public string FriendlyName { get; }

        public DeviceState State => DeviceState.Active;

        /// <summary>
        /// A process's session appears when it first opens a stream on the endpoint and stays
        /// (with its volume) after the stream closes.
        /// </summary>
        public AudioSession OpenSession(int processID)
        {
            lock (sessions)
            {
                var session = sessions.Find(s => s.ProcessID == processID);
                if (session == null)
                {
                    session = new AudioSession(processID);
                    sessions.Add(session);
                }
                return session;
            }
        }

        public List<AudioSession> Sessions
        {
            get { lock (sessions) return new List<AudioSession>(sessions); }
        }
    }

    internal class AudioSession
    {
        public AudioSession(int processID)
        {
            ProcessID = processID;
        }

        public int ProcessID { get; }

        public float MasterVolume { get; set; } = 1;
    }
}
