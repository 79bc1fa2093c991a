/*
 * Keeps recent HTTP headers in a circular array bounded by the sum of their Size values, not by
 * item count. Enqueue writes at head and evicts from tail, oldest first, until the new header
 * fits; PeekAt counts back from the newest; Resize changes the budget and reallocates one slot per
 * 32 units of capacity, keeping order.
 */
using System;

internal sealed class RingBuffer
{
    private int head;
    private int tail;
    private HttpHeader?[] buffer = Array.Empty<HttpHeader?>();
    /// <summary>
    /// Starts at -1 so the constructor's Resize never takes the unchanged-capacity shortcut.
    /// </summary>
    private int capacity = -1;

    public RingBuffer(int capacity)
    {
        Resize(capacity);
    }

    public int Size { get; private set; }

    public int GetCapacity()
    {
        return capacity;
    }

    private void SetCapacity(int value)
    {
        capacity = value;
    }

    public int GetCount()
    {
        if (head < tail)
        {
            // Wrapped case: with 4 slots, tail 3 and head 1, the count is 4 - 3 + 1 = 2.
            return buffer.Length - tail + head;
        }
        return head - tail;
    }

    public HttpHeader PeekAt(int index)
    {
        if (index <= 0 || index > GetCount())
        {
            throw new IndexOutOfRangeException();
        }

        // Index 1 is the newest header, stored just before head.
        int position = head - index;
        if (position < 0)
        {
            return buffer[position + buffer.Length]!;
        }
        return buffer[position]!;
    }

    public void Enqueue(HttpHeader item)
    {
        int itemSize = item.Size;
        // A header larger than the whole budget empties the buffer and is not stored.
        if (itemSize > GetCapacity())
        {
            Clear();
            return;
        }

        while (Size + itemSize > GetCapacity())
        {
            Dequeue();
        }

        buffer[head++] = item;
        Size += item.Size;
        if (head == buffer.Length)
        {
            head = 0;
        }
    }

    public HttpHeader? Dequeue()
    {
        // An empty slot at tail means nothing is queued, so null is returned.
        HttpHeader? item = buffer[tail];
        if (item == null)
        {
            return null;
        }

        Size -= item.Size;
        buffer[tail++] = null;
        if (tail == buffer.Length)
        {
            tail = 0;
        }
        return item;
    }

    public void Clear()
    {
        while (tail != head)
        {
            buffer[tail++] = null;
            if (tail == buffer.Length)
            {
                tail = 0;
            }
        }

        head = 0;
        tail = 0;
        Size = 0;
    }

    public void Resize(int newCapacity)
    {
        if (newCapacity < 0)
        {
            throw new ArgumentException(StringTable.las(928630807) + newCapacity.ToString());
        }

        if (GetCapacity() == newCapacity)
        {
            return;
        }

        SetCapacity(newCapacity);
        if (newCapacity == 0)
        {
            Clear();
        }
        else
        {
            while (Size > newCapacity)
            {
                Dequeue();
            }
        }

        // Slot count rounds up: capacity 100 gives 100 / 32 = 3, plus 1 for the remainder, so 4
        // slots.
        int length = newCapacity / 32;
        if (newCapacity % 32 != 0)
        {
            length++;
        }

        if (buffer != null && buffer.Length == length)
        {
            return;
        }

        // Live headers are copied oldest first to index 0, so tail becomes 0 and head equals the
        // count.
        var newBuffer = new HttpHeader?[length];
        int count = GetCount();
        int source = tail;
        for (int i = 0; i < count; i++)
        {
            newBuffer[i] = buffer![source++];
            if (source == buffer.Length)
            {
                source = 0;
            }
        }

        tail = 0;
        head = tail + count;
        buffer = newBuffer;
    }
}
