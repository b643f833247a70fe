// Stand-in for Plugin.SimpleAudioPlayer: keeps the loaded bytes and the playing state, makes no sound;
// the volume of each clip played is kept in Played.
using System;
using System.Collections.Concurrent;
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer : IDisposable
    {
        double Volume { get; set; }
        bool IsPlaying { get; }

        bool Load(Stream audioStream);
        void Play();
        void Stop();
    }

    public static class CrossSimpleAudioPlayer
    {
        public static readonly ConcurrentQueue<double> Played = new ConcurrentQueue<double>();

        public static ISimpleAudioPlayer CreateSimpleAudioPlayer()
        {
            return new SimpleAudioPlayerImplementation();
        }
    }

    class SimpleAudioPlayerImplementation : ISimpleAudioPlayer
    {
        byte[] m_data;

        public double Volume { get; set; } = 0.5;

        public bool IsPlaying { get; private set; }

        public bool Load(Stream audioStream)
        {
            if (audioStream == null)
            {
                return false;
            }
            MemoryStream copy = new MemoryStream();
            audioStream.CopyTo(copy);
            m_data = copy.ToArray();
            return m_data.Length > 0;
        }

        /// <summary>
        /// Nothing ever clears IsPlaying except Stop and Dispose, so it stays true after the clip
        /// would have ended, unlike the plugin.
        /// </summary>
        public void Play()
        {
            IsPlaying = m_data != null && m_data.Length > 0;
            if (IsPlaying)
            {
                CrossSimpleAudioPlayer.Played.Enqueue(Volume);
            }
        }

        public void Stop()
        {
            IsPlaying = false;
        }

        public void Dispose()
        {
            IsPlaying = false;
            m_data = null;
        }
    }
}
