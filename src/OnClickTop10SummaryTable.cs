/*
 * Declares a delegate type taking two unsigned 32-bit values, tid and seqid, returning nothing.
 */
using System;

namespace LorbeVan.CLProfiler
{
    public delegate void OnTop10SummaryTableItemClicked(UInt32 tid, UInt32 seqid);
}
