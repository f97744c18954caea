/*
 * A fixed-capacity first-in, first-out queue stored in an array. enqueuePosition and
 * dequeuePosition only grow; their difference is the queued count, and each is taken modulo the
 * array length to find a slot. The bulk methods split a copy in two when it runs past the end of
 * the array.
 */
using System;

public class RingBufferQueue<T>
{
    private T[] buffer;
    private int enqueuePosition;
    private int dequeuePosition;

    public RingBufferQueue(int size)
    {
        this.buffer = new T[size];
    }

    public int CountQueued
    {
        get { return this.enqueuePosition - this.dequeuePosition; }
    }

    public int CountFree
    {
        get { return this.buffer.Length - this.CountQueued; }
    }

    public void Enqueue(T inItem)
    {
        // When the queue is full this throws instead of overwriting the oldest item.
        if (this.CountFree < 1)
        {
            throw new Exception(String.Format("ringbufferqueue too small, free {0}", this.CountFree));
        }

        var index = this.enqueuePosition % this.buffer.Length;
        this.buffer[index] = inItem;
        this.enqueuePosition++;
    }

    public void Enqueue(T[] inBuffer, int inSize)
    {
        if (inSize > this.CountFree)
        {
            throw new Exception(String.Format("ringbufferqueue too small, free {0} in {1}", this.CountFree, inSize));
        }

        // Example: with length 8, enqueuePosition 14 and inSize 5, start is 6 and spaceToEnd is 2.
        // Two items go into slots 6 and 7, and three go into slots 0 to 2.
        var start = this.enqueuePosition % this.buffer.Length;
        var spaceToEnd = this.buffer.Length - start;

        if (spaceToEnd < inSize)
        {
            Array.Copy(inBuffer, 0, this.buffer, start, spaceToEnd);
            Array.Copy(inBuffer, spaceToEnd, this.buffer, 0, inSize - spaceToEnd);
        }
        else
        {
            Array.Copy(inBuffer, 0, this.buffer, start, inSize);
        }

        this.enqueuePosition += inSize;
    }

    public T Dequeue()
    {
        if (this.CountQueued < 1)
        {
            throw new Exception(String.Format("ringbufferqueue empty, queued {0}", this.CountQueued));
        }

        var index = this.dequeuePosition % this.buffer.Length;
        this.dequeuePosition++;
        return this.buffer[index];
    }

    public void Dequeue(T[] outBuffer, int outSize)
    {
        if (outSize > this.CountQueued)
        {
            throw new Exception(String.Format("ringbufferqueue empty, out {0} queued {1}", outSize, this.CountQueued));
        }

        // Works like the bulk Enqueue in reverse: the first spaceToEnd items come from the end of
        // the array and the rest from its start, filling outBuffer from index 0.
        var start = this.dequeuePosition % this.buffer.Length;
        var spaceToEnd = this.buffer.Length - start;

        if (spaceToEnd < outSize)
        {
            Array.Copy(this.buffer, start, outBuffer, 0, spaceToEnd);
            Array.Copy(this.buffer, 0, outBuffer, spaceToEnd, outSize - spaceToEnd);
        }
        else
        {
            Array.Copy(this.buffer, start, outBuffer, 0, outSize);
        }

        this.dequeuePosition += outSize;
    }

    public void Clear()
    {
        // Both counters return to zero, so the queue reads as empty; the array keeps its old items
        // until they are overwritten.
        this.enqueuePosition = 0;
        this.dequeuePosition = 0;
    }
}
