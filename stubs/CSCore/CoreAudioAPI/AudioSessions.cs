// Stands in for CSCore's audio session classes, through which a process reads and sets its own volume on an endpoint.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CSCore.CoreAudioAPI
{
    public class AudioSessionManager2 : IDisposable
    {
        private readonly AudioEndpoint endpoint;

        private AudioSessionManager2(AudioEndpoint endpoint)
        {
            this.endpoint = endpoint;
        }

        public static AudioSessionManager2 FromMMDevice(MMDevice device)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            return new AudioSessionManager2(device.Endpoint);
        }

        /// <summary>
        /// The sessions on the endpoint at the time of the call.
        /// </summary>
        public AudioSessionEnumerator GetSessionEnumerator()
        {
            return new AudioSessionEnumerator(endpoint.Sessions.Select(s => new AudioSessionControl(s)).ToList());
        }

        /// <summary>
        /// The body is empty in this stub, so disposing releases nothing, unlike CSCore, whose
        /// AudioSessionManager2 is a COM object that releases its native interface on Dispose.
        /// </summary>
        public void Dispose() { }
    }

    public class AudioSessionEnumerator : IEnumerable<AudioSessionControl>, IDisposable
    {
        private readonly List<AudioSessionControl> sessions;

        internal AudioSessionEnumerator(List<AudioSessionControl> sessions)
        {
            this.sessions = sessions;
        }

        public IEnumerator<AudioSessionControl> GetEnumerator() => sessions.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// The body is empty in this stub, unlike CSCore's enumerator, a COM object that releases
        /// its native interface when disposed.
        /// </summary>
        public void Dispose() { }
    }

    public class AudioSessionControl
    {
        internal AudioSessionControl(AudioSession session)
        {
            Session = session;
        }

        internal AudioSession Session { get; }

        /// <summary>
        /// Another interface of the same session: AudioSessionControl2 or SimpleAudioVolume.
        /// </summary>
        public T QueryInterface<T>() where T : class
        {
            if (typeof(T) == typeof(AudioSessionControl2)) return new AudioSessionControl2(Session) as T;
            if (typeof(T) == typeof(SimpleAudioVolume)) return new SimpleAudioVolume(Session) as T;
            throw new InvalidCastException($"The audio session has no {typeof(T).Name} interface.");
        }
    }

    public class AudioSessionControl2 : AudioSessionControl
    {
        internal AudioSessionControl2(AudioSession session) : base(session) { }

        public int ProcessID => Session.ProcessID;
    }

    public class SimpleAudioVolume
    {
        private readonly AudioSession session;

        internal SimpleAudioVolume(AudioSession session)
        {
            this.session = session;
        }

        /// <summary>
        /// The session's volume, 0 to 1.
        /// </summary>
        public float MasterVolume
        {
            get { return session.MasterVolume; }
            set
            {
                if (value < 0 || value > 1) throw new ArgumentOutOfRangeException(nameof(value));
                session.MasterVolume = value;
            }
        }
    }
}
