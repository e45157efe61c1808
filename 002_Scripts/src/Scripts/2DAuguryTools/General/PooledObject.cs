/*
 * Base class for reference-counted objects that recycle themselves through a small static pool,
 * one pool for each concrete type. Subclasses pass their data to AcquireInternal, which reuses the
 * most recently pooled instance or constructs a new one, sets the count to 1 and calls Initialize.
 * Retain and Release adjust the count. When the count reaches zero, Release runs Cleanup and
 * returns the object to the pool. AutoRelease hands the object to AutoReleaseManager.current.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalteNex
{
    public abstract class PooledObject<T, Data> : IRefCountObject where T : PooledObject<T, Data>, new() {
        private const int PoolSize = 5;

        private static List<T> Pool;

        protected PooledObject() {}

        private int _refCount;

        public T Retain() {
            if (_refCount == 0)
                throw new InvalidOperationException("Object is already released");
            _refCount += 1;
            return (T)this;
        }

        public void Release() {
            if (_refCount == 0)
                throw new InvalidOperationException("Object is already released");
            _refCount -= 1;
            if(_refCount == 0) {
                Cleanup();
                if (Pool == null) {
                    Pool = new List<T>(PoolSize);
                }
                // At most five objects are kept; any further released instance is simply dropped
                // from the pool.
                if (Pool.Count < PoolSize) {
                    Pool.Add((T)this);
                }
            }
        }

        public T AutoRelease() {
            AutoReleaseManager.current.Register(this);
            return (T)this;
        }

        protected static T AcquireInternal(Data data) {
            T value;
            if(Pool != null && Pool.Count > 0) { 
                value = Pool[Pool.Count - 1];
                Pool.RemoveAt(Pool.Count - 1);
            } else {
                value = new T();
            }
            value._refCount = 1;
            value.Initialize(data);
            return value;
        }

        protected virtual void Initialize(Data data) {}
        protected virtual void Cleanup() {}

        IRefCountObject IRefCountObject.Retain() {
            return Retain();
        }
    }
}
