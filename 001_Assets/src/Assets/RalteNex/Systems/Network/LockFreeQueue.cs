/*
 * Implements a linked first-in-first-out queue with compare-and-swap instead of locks. A dummy
 * node sits at _head, the real first item is _head.next, and _tail may lag one node behind; both
 * Enqueue and Dequeue push a lagging tail forward before retrying.
 */
using System.Threading;

namespace BravelandOnline {
  public sealed class LockFreeQueue<T> {
    private sealed class Node {
      public T value;
      public Node next;
    }

    private Node _head;
    private Node _tail;

    public LockFreeQueue() {
      // The shared dummy node keeps head and tail non-null, so neither loop needs an empty-list
      // special case.
      _head = _tail = new Node();
    }

    public bool IsEmpty { get { return Volatile.Read(ref Volatile.Read(ref _head).next) == null; } }

    public void Enqueue(T value) {
      var node = new Node() { value = value };
      for (;;) {
        var tail = Volatile.Read(ref _tail);
        var next = Volatile.Read(ref tail.next);
        if (tail != Volatile.Read(ref _tail))
          continue;
        if (next != null) {
          // Another append finished but has not moved the tail yet, so advance it and retry.
          Interlocked.CompareExchange(ref _tail, next, tail);
          continue;
        }
        if (Interlocked.CompareExchange(ref tail.next, node, null) == null) {
          Interlocked.CompareExchange(ref _tail, node, tail);
          return;
        }
      }
    }

    public bool Dequeue(out T value) {
      for (;;) {
        var head = Volatile.Read(ref _head);
        var tail = Volatile.Read(ref _tail);
        var next = Volatile.Read(ref head.next);
        if (head != Volatile.Read(ref _head))
          continue;
        if (next == null) {
          value = default(T);
          return false;
        }
        if (head == tail) {
          Interlocked.CompareExchange(ref _tail, next, tail);
          continue;
        }
        value = next.value;
        if (Interlocked.CompareExchange(ref _head, next, head) == head)
          return true;
      }
    }
  }
}
