/*
 * Holds log entries in a fixed-size ring buffer that several threads can add to without locks
 * while Flush copies them out in batches. A writer first reserves a slot by advancing
 * m_dirtyWriteIndex with a compare-exchange, then fills the slot, then publishes it by advancing
 * m_writeIndex. Flush copies the published range from m_readIndex up to m_writeIndex into a list
 * and then moves m_readIndex forward. One slot always stays empty so that full and empty can be
 * told apart. m_flushed wakes writers that are blocked on a full buffer, and m_entriesAvailable
 * wakes the flushing side.
 */
using System.Collections.Generic;
using System.Threading;

namespace MineNix.Internal
{
    public class DevelopmentBufferedLog
    {
        public readonly int SizeLog2;
        public readonly int Size;

        /// <summary>
        /// Size is a power of two, so masking wraps indices: with sizeLog2 = 3, Size is 8, the mask
        /// is 7, and (7 + 1) &amp; 7 = 0.
        /// </summary>
        private readonly int m_sizeMask;
        private readonly Entry[] m_buffer;
        private readonly ManualResetEvent m_flushed = new ManualResetEvent(false);
        private readonly AutoResetEvent m_entriesAvailable = new AutoResetEvent(false);

        /// <summary>
        /// m_dirtyWriteIndex is the next slot to reserve and m_writeIndex is the end of the
        /// published entries; m_writeIndex trails m_dirtyWriteIndex while writers are still filling
        /// their slots.
        /// </summary>
        private int m_dirtyWriteIndex;
        private int m_writeIndex;
        private int m_readIndex;

        public int Capacity { get { return Size - 1; } }

        public struct Entry
        {
            public UnityEngine.LogType severity;
            public long ticks;
            public int threadId;
            public string channel;
            public string message;
            public string stackTrace;
            public string color;
        }

        public DevelopmentBufferedLog(int sizeLog2)
        {
            SizeLog2 = sizeLog2;
            Size = 1 << sizeLog2;
            m_sizeMask = Size - 1;
            m_buffer = new Entry[Size];
        }

        public void Add(UnityEngine.LogType severity, long ticks, string message, string stackTrace, string channel,
            int waitTime = 0, int threadId = 0, string color = null)
        {
            Entry entry = new Entry()
            {
                severity = severity,
                ticks = ticks,
                message = message,
                stackTrace = stackTrace,
                channel = channel,
                threadId = threadId,
                color = color
            };
            Add(entry, waitTime);
        }

        public bool Add(Entry entry, int waitTime = 0)
        {
            int cachedDirtyWriteIndex;
            int nextDirtyWriteIndex;
            while (true)
            {
                cachedDirtyWriteIndex = m_dirtyWriteIndex;
                nextDirtyWriteIndex = (cachedDirtyWriteIndex + 1) & m_sizeMask;
                // Full when the next reservation would land on the read index; for example, with
                // Size 8, read 0 and dirty 7, the buffer already holds 7 entries.
                if (nextDirtyWriteIndex == m_readIndex)
                {
                    // Waits up to waitTime milliseconds for a Flush, and 0 only polls. On timeout
                    // the entry is dropped, and the void overload above discards that false.
                    if (m_flushed.WaitOne(waitTime))
                    {
                        continue;
                    }
                    return false;
                }
                if (Interlocked.CompareExchange(ref m_dirtyWriteIndex, nextDirtyWriteIndex, cachedDirtyWriteIndex) ==
                    cachedDirtyWriteIndex)
                {
                    break;
                }
            }
            // The reset makes later writers that find the buffer full wait for the next Flush, not
            // for an older one.
            m_flushed.Reset();
            m_buffer[cachedDirtyWriteIndex] = entry;
            // Spins until every earlier reservation has been published, so m_writeIndex advances
            // in slot order and Flush never reads a slot that has not been filled.
            while (Interlocked.CompareExchange(ref m_writeIndex, nextDirtyWriteIndex, cachedDirtyWriteIndex) !=
                   cachedDirtyWriteIndex)
            {
            }
            m_entriesAvailable.Set();
            return true;
        }

        public bool Flush(List<Entry> entries, int waitTime = 0)
        {
            // A single Set can cover several Adds; this does no harm because Flush takes
            // everything that has been published.
            if (!m_entriesAvailable.WaitOne(waitTime))
            {
                return false;
            }
            int cachedReadIndex = m_readIndex;
            int cachedWriteIndex = m_writeIndex;
            if (cachedWriteIndex != cachedReadIndex)
            {
                if (cachedWriteIndex > cachedReadIndex)
                {
                    for (int i = cachedReadIndex; i < cachedWriteIndex; i++)
                    {
                        entries.Add(m_buffer[i]);
                    }
                }
                else
                {
                    // Wrapped case: with Size 8, read 6 and write 2, this copies slots 6 and 7 and
                    // then slots 0 and 1.
                    for (int i = cachedReadIndex; i < Size; i++)
                    {
                        entries.Add(m_buffer[i]);
                    }
                    for (int i = 0; i < cachedWriteIndex; i++)
                    {
                        entries.Add(m_buffer[i]);
                    }
                }
                // The read index moves only after copying, because writers test fullness against
                // it and must not reuse slots that are still being read.
                m_readIndex = cachedWriteIndex;
                m_flushed.Set();
            }
            // Returns true even when nothing new was copied, which happens if an earlier Flush
            // already took the entries that raised the signal.
            return true;
        }
    }
}
