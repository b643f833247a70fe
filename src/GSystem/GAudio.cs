/*
 * Plays one audio file at a time through the SimpleAudioPlayer plugin. Load must come first: it
 * stops and disposes any earlier player, creates a fresh one, opens the file as a GStream and
 * gives its stream to the player. Play, Stop, SetVolume and IsPlaying then act on that player, and
 * report Fail or false while there is none.
 */
using System;
using System.IO;
using Plugin.SimpleAudioPlayer;
using Stream = System.IO.Stream;

namespace GSystem
{
    class GAudio : IDisposable
    {
        Plugin.SimpleAudioPlayer.ISimpleAudioPlayer m_player;

        public GResult Load(string pPath)
        {
            GResult res = GResult.Fail;

            // Errors while stopping or disposing the old player are swallowed, so teardown of the
            // previous file cannot stop the new load.
            if (m_player!=null)
            {
                try
                {
                    m_player.Stop();
                    m_player.Dispose();
                }
                catch
                {
                }
            }

            /* Create a new player */
            m_player = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            // m_player is replaced before the file is opened, so a file that fails to open still
            // leaves a non-null player with nothing loaded.
            if ((res = GStream.CreateStreamFromFile(pPath, "r", out GStream pStream)) == GResult.Ok)
            {
                res = m_player.Load(pStream.GetStream()) ? GResult.Ok : GResult.Fail;
            }
            return (res);
        }

        public GResult Play(int loops)
        {
            if (m_player != null)
            {
                m_player.Play();
                return GResult.Ok;
            }
            return GResult.Fail;
        }
        public GResult Stop()
        {
            try
            {
                if (m_player != null)
                {
                    m_player.Stop();
                    return GResult.Ok;
                }
            }
            catch (Exception)
            {
                return GResult.Fail;
            }
            return GResult.Fail;
        }

        public GResult SetVolume(float volume)
        {
            if (m_player != null)
            {
                m_player.Volume = volume;
                return GResult.Ok;
            }
            return (GResult.Fail);
        }

        public bool IsPlaying()
        {
            return (m_player != null && m_player.IsPlaying);
        }

        public void Dispose()
        {
            if (m_player == null)
                return;
            m_player.Stop();
            m_player.Dispose();
        }
    }
}
