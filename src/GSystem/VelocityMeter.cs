/*
 * Keeps the last 30 origin-and-time samples in a ring buffer and estimates scroll speed from the
 * samples in a recent time window.
 */
namespace GSystem
{
    internal class VelocityMeter
    {
        private int m_nSamples;
        private VelocitySample[] m_samples = new VelocitySample[30];

        public VelocityMeter()
        {
            Reset();
        }

        public void Reset()
        {
            m_nSamples = 0;
        }

        public void AddSample(GPoint org, float time)
        {
            int idx = m_nSamples % m_samples.Length;
            m_samples[idx].m_org = org;
            m_samples[idx].m_time = time;
            m_nSamples ++;
        }

        public GSizeF GetVelocity(float time)
        {
            GSizeFMutable pRet = new GSizeFMutable();
            if (m_nSamples >= 2)
            {
                int i;
                int idx1 = 0;
                int idx2 = (m_nSamples - 1) % m_samples.Length;
                float dt;
                // Walks back from the newest sample until one is older than the window or the ring
                // wraps; the sample after that one is the start. Example: with times 0, 0.1, 0.2,
                // 0.3 and a window of 0.2, the walk stops at 0, so the velocity spans 0.1 to 0.3.
                for (i = m_nSamples - 2; i >= 0; i--)
                {
                    idx1 = i % m_samples.Length;
                    if (idx1 == idx2)
                        break;
                    dt = m_samples[idx2].m_time - m_samples[idx1].m_time;
                    if (dt > time)
                        break;
                }
                idx1 = (i + 1) % m_samples.Length;
                if (idx1 != idx2)
                {
                    dt = m_samples[idx2].m_time - m_samples[idx1].m_time;
                    // Fewer than two usable samples or no elapsed time leave the velocity at zero.
                    if (dt > 0)
                    {
                        pRet.m_cx = (m_samples[idx2].m_org.m_x - m_samples[idx1].m_org.m_x) / dt;
                        pRet.m_cy = (m_samples[idx2].m_org.m_y - m_samples[idx1].m_org.m_y) / dt;
                    }
                }
            }
            return pRet;
        }
    }
}
