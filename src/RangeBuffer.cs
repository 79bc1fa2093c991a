/*
 * Reassembles a fixed-length byte block from fragments that may arrive out of order or overlap.
 * The still-missing spans are kept as an ordered list of half-open ranges. FillFrom copies only
 * bytes that fall inside a missing span, then trims, removes or splits that span. GetData returns
 * the block only once no span remains. Reset makes the whole block missing again so the buffer can
 * be reused.
 */
using System;
using System.Collections;

internal sealed class RangeBuffer
{
    private readonly byte tag;
    private readonly byte[] data;
    //未收到的数据范围
    private readonly IList holes = ListFactory.whm();

    //注意，每个Tcp Hole类型与其他Hole无重叠数据

    internal RangeBuffer(byte tag, int length)
    {
        this.tag = tag;
        data = new byte[length];
        holes.Add(new ByteRange(0, length));
    }

    internal byte GetTag()
    {
        return tag;
    }

    internal byte[] GetData()
    {
        // Until every hole is filled, callers get null instead of a partly filled array.
        if (holes.Count != 0)
        {
            return null;
        }
        return data;
    }

    //TryFill
    internal void FillFrom(byte tag, int length, byte[] buffer, int offset, int position, int count)
    {        
        // A fragment with a different tag or block length, or one that runs past the end, is
        // ignored as a whole.
        if (this.tag != tag || data.Length != length || position + count > length)
        {
            return;//这里不fill的原因是地址未对应。
        }
        if (count == 0)
        {
            // An empty fragment matters only for a zero-length block, whose single hole is [0,0);
            // removing it lets GetData return the empty array.
            if (position == 0 && holes.Count > 0 && (((ByteRange)holes[0]).GetEnd() == 0))
            {
                holes.RemoveAt(0);
            }
            return;
        }

        var fillEnd = position + count;

        for (int index = 0; index < holes.Count; index++)
        {
            var hole = (ByteRange)holes[index];
            var rangeStart = hole.GetStart();                
            if (rangeStart >= fillEnd)//后面的range都在填充区域之后，结束遍历。
            {
                break;
            }

            if (hole.GetEnd() > position)//未收到的范围与当前填充的数据有重叠。
            {
                // Example: hole [10,50) and a fill at position 20 with count 10 give overlap
                // [20,30). That hole is then split into [10,20) and [30,50).
                var overlapStart = Math.Max(hole.GetStart(), position);
                var overlapEnd = Math.Min(hole.GetEnd(), fillEnd);
                //overlapStart和overlapEnd是重叠部分的起点和终点
                var overlapLength = overlapEnd - overlapStart;
                // offset + overlapStart - position maps the block position back into the caller's
                // buffer.
                Array.Copy(buffer, offset + overlapStart - position, data, overlapStart, overlapLength);//这里就是复制数据

                if (overlapStart == hole.GetStart())//重叠部分从这个range的起点开始
                {
                    if (overlapEnd == hole.GetEnd())
                    {
                        // Post-decrement keeps index pointing at the next hole after the loop's
                        // increment, since removal shifts later holes down by one.
                        holes.RemoveAt(index--);//发现是完全匹配，删除，index--是后面的index++抵消
                    }
                    else
                    {
                        hole.SetStart(overlapEnd);//剩余部分的起始值
                    }
                }
                else//重叠部分从range中间开始
                {
                    if (overlapEnd != hole.GetEnd())
                    {
                        var remainder = new ByteRange(overlapEnd, hole.GetEnd());
                        
                        // The new hole is placed right after the current one and index is advanced
                        // past it, so the loop never revisits the piece that lies wholly beyond
                        // the fill.
                        holes.Insert(index = index + 1, remainder);
                    }

                    hole.SetEnd(overlapStart);
                }
            }
        }
    }

    /// <summary>
    /// The old bytes stay in data, but every byte is missing again, so later fills overwrite them.
    /// </summary>
    internal void Reset()
    {
        holes.Clear();
        holes.Add(new ByteRange(0, data.Length));
    }

    /// <summary>
    /// Covers positions start up to, but not including, end.
    /// </summary>
    private sealed class ByteRange
    {
        private int start;
        private int end;

        internal ByteRange(int start, int end)
        {
            this.start = start;
            this.end = end;
        }

        public int GetStart()
        {
            return start;
        }

        public void SetStart(int value)
        {
            start = value;
        }

        public int GetEnd()
        {
            return end;
        }

        public void SetEnd(int value)
        {
            end = value;
        }
    }
}
