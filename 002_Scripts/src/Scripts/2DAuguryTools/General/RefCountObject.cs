/*
 * Declares the retain and release pair that PooledObject implements for reference counting.
 */
namespace RalteNex
{
    public interface IRefCountObject {
        IRefCountObject Retain();
        void Release();
    }
}
