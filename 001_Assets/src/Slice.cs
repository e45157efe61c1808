/*
 * Presents a window of length elements starting at start inside a shared array as a fixed-size
 * IList<T>. Reads, indexer writes and copies go straight to the backing array, so every slice over
 * that array sees the changes. Operations that would change the count throw NotSupportedException.
 * The public struct enumerator lets foreach avoid boxing when the static type is Slice<T>.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public struct Slice<T> : IList<T> where T : class
{
    public struct Enumerator : IEnumerator<T>
    {
        T[] storage;
        int pos;
        int stop;

        public Enumerator(ref Slice<T> slice)
        {
            storage = slice.storage;
            // Starts one before the window so the first MoveNext lands on start. stop is one past
            // the last element.
            pos = slice.start - 1;
            stop = slice.start + slice.length;
        }

        public T Current { get { return storage[pos]; } }

        object IEnumerator.Current { get { return storage[pos]; } }

        public bool MoveNext()
        {
            ++pos;
            return pos < stop;
        }

        public void Dispose() { }

        void IEnumerator.Reset()
        {
            throw new NotSupportedException("Reset is not supported");
        }
    }

    T[] storage;
    int start;
    int length;

    public Slice(T[] storage, int start, int length)
    {
        this.storage = storage;
        this.start = start;
        this.length = length;
    }

    public int IndexOf(T item)
    {
        for (int i = 0; i < this.length; i++)
        {
            // Compares references, which the class constraint allows, so an equal but distinct
            // object is not found. The result is relative to the slice, not the array.
            if ((object)this.storage[this.start + i] == (object)item)
                return i;
        }
        return -1;
    }

    public void Insert(int index, T item)
    {
        throw new NotSupportedException("Inserting into slices is not supported");
    }

    public void RemoveAt(int index)
    {
        throw new NotSupportedException("Removing from slices is not supported");
    }

    public T this[int index]
    {
        get
        {
            // The index is relative to start and is bounded only by the backing array's own range.
            return this.storage[this.start + index];
        }
        set
        {
            this.storage[this.start + index] = value;
        }
    }

    public Slice<T> Subslice(int start)
    {
        // start may equal Count, which gives an empty slice. For a slice at 2 of length 5,
        // Subslice(3) covers array positions 5 and 6.
        if (start < 0 || start > this.Count)
            throw new IndexOutOfRangeException();

        return new Slice<T>(this.storage, this.start + start, this.length - start);
    }

    public void Add(T item)
    {
        throw new NotSupportedException("Adding to slices is not supported");
    }

    public void Clear()
    {
        throw new NotSupportedException("Clearing slices is not supported");
    }

    public bool Contains(T item)
    {
        return this.IndexOf(item) >= 0;
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
        // Copies length elements beginning at the window's start in the backing array.
        Array.Copy(this.storage, this.start, array, arrayIndex, this.length);
    }

    public bool Remove(T item)
    {
        throw new NotSupportedException("Removing from slices is not supported");
    }

    public int Count
    {
        get
        {
            return this.length;
        }
    }

    public bool IsReadOnly
    {
        get
        {
            return true;
        }
    }

    IEnumerator<T> IEnumerable<T>.GetEnumerator()
    {
        return GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public Enumerator GetEnumerator()
    {
        return new Enumerator(ref this);
    }
}
